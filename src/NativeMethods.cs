using System;
using System.Runtime.InteropServices;

/// <summary>
/// The Win32 and OLE functions that the wrappers call directly.
/// </summary>
internal static class NativeMethods
{
  [DllImport("user32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool IsWindow(IntPtr hWnd);

  [DllImport("user32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

  [DllImport("oleaut32.dll")]
  public static extern int VariantClear(IntPtr pVariant);
}
