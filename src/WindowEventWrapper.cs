/*
 * Forwards the window messages of a wrapper's HwndSource to a native window action.
 * HookMouseMessages creates it, binds ChildHwndSourceHook as the hook delegate and stores it.
 * Release later gets the current source from the owning wrapper and removes that same delegate, so
 * it must run before FreeSource clears the source.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Interop;

public class WindowEventWrapper : Wrapper
{
  private unsafe IManagedWPFWindowAction* m_pAction;

  private MarshalableWPFWrapper m_pWrapper;

  public unsafe WindowEventWrapper(IManagedWPFWindowAction* pAction, MarshalableWPFWrapper pWrapper)
  {
    m_pAction = pAction;
    m_pWrapper = pWrapper;
  }

  /// <summary>
  /// HwndSourceHook that passes every message to the window action and leaves it unhandled.
  /// </summary>
  public unsafe IntPtr ChildHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
  {
    m_pAction->WindowProc(hwnd, msg, wParam, lParam);
    return IntPtr.Zero;
  }

  public override void Release()
  {
    HwndSource hwndSource = m_pWrapper.GetHwndSource();
    if (null != hwndSource)
    {
      hwndSource.RemoveHook((HwndSourceHook)GetDelegate());
    }
  }

  [HandleProcessCorruptedStateExceptions]
  protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
    base.Dispose(disposing);
  }
}
