using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Native C++ interface that the host implements and hands to HookMouseMessages. The object starts
/// with its vtable pointer; slot 0 is void WindowProc(HWND hwnd, UINT msg, WPARAM wParam,
/// LPARAM lParam), called as thiscall.
/// </summary>
[StructLayout(LayoutKind.Sequential), UnsafeValueType, NativeCppClass]
public struct IManagedWPFWindowAction
{
  private unsafe void** m_pVtable;

  public unsafe void WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
  {
    fixed (IManagedWPFWindowAction* pThis = &this)
    {
      ((delegate* unmanaged[Thiscall]<IManagedWPFWindowAction*, IntPtr, uint, IntPtr, IntPtr, void>)m_pVtable[0])(pThis, hwnd, (uint)msg, wParam, lParam);
    }
  }
}
