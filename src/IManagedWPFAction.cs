using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Native C++ interface that the host implements and hands to CaptureChangedEvent and HookToEvent.
/// The object starts with its vtable pointer; slot 0 is
/// void Action(VARIANT* pElementName, VARIANT* pName, VARIANT* pValue), called as thiscall.
/// </summary>
[StructLayout(LayoutKind.Sequential), UnsafeValueType, NativeCppClass]
public struct IManagedWPFAction
{
  private unsafe void** m_pVtable;

  /// <summary>
  /// Hands the three values to the host as VARIANTs and clears them after the call.
  /// </summary>
  public unsafe void Action(string strElementName, string strName, object pValue)
  {
    // A VARIANT takes 24 bytes on 64-bit and 16 on 32-bit.
    byte* pVariants = stackalloc byte[3 * 24];
    IntPtr pElementNameVariant = (IntPtr)pVariants;
    IntPtr pNameVariant = (IntPtr)(pVariants + 24);
    IntPtr pValueVariant = (IntPtr)(pVariants + 48);
    Marshal.GetNativeVariantForObject(strElementName, pElementNameVariant);
    Marshal.GetNativeVariantForObject(strName, pNameVariant);
    Marshal.GetNativeVariantForObject(pValue, pValueVariant);
    fixed (IManagedWPFAction* pThis = &this)
    {
      ((delegate* unmanaged[Thiscall]<IManagedWPFAction*, IntPtr, IntPtr, IntPtr, void>)m_pVtable[0])(pThis, pElementNameVariant, pNameVariant, pValueVariant);
    }
    NativeMethods.VariantClear(pElementNameVariant);
    NativeMethods.VariantClear(pNameVariant);
    NativeMethods.VariantClear(pValueVariant);
  }
}
