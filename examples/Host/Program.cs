using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;

/// <summary>
/// Example host: does what the native program that loads the wrapper does. It makes a top-level
/// window, shows the markup file in it and prints what the native actions receive.
/// </summary>
internal static class Program
{
  /// <summary>
  /// Slot 0 of the host's IManagedWPFAction.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  private delegate void ActionProc(IntPtr pThis, IntPtr pElementName, IntPtr pName, IntPtr pValue);

  /// <summary>
  /// Slot 0 of the host's IManagedWPFWindowAction.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  private delegate void WindowProc(IntPtr pThis, IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

  // Kept in fields so that the native side's function pointers stay valid.
  private static readonly ActionProc m_pActionProc = OnAction;

  private static readonly WindowProc m_pWindowProc = OnWindowMessage;

  [STAThread]
  private static unsafe int Main(string[] args)
  {
    string strXamlFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.xaml");
    HwndSourceParameters parameters = new HwndSourceParameters("Host", 800, 600);
    // WS_OVERLAPPEDWINDOW | WS_VISIBLE, no parent.
    parameters.WindowStyle = 0x10CF0000;
    HwndSource pHostWindow = new HwndSource(parameters);
    MarshalableWPFWrapper pWrapper = new MarshalableWPFWrapper();
    // The COLORREF 0x00BBGGRR of a light grey. Null flag pointers show the child at once.
    void* pHandle = pWrapper.ShowXaml((void*)pHostWindow.Handle, 0, 0, 560, 780, Variant(strXamlFile), Variant(0x00F0F0F0u), null, null);
    if (pHandle == null)
    {
      void* pError = Variant(null);
      pWrapper.GetLastErrorText(pError);
      Console.WriteLine(Marshal.GetObjectForNativeVariant((IntPtr)pError));
      return 1;
    }
    void* pAction = NativeObject(m_pActionProc);
    pWrapper.HookToEvent(Variant("Apply"), Variant("Click"), pAction);
    pWrapper.CaptureChangedEvent(Variant("Input"), Variant("Text"), pAction);
    pWrapper.HookMouseMessages(NativeObject(m_pWindowProc));
    pHostWindow.Disposed += (sender, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
    Dispatcher.Run();
    pWrapper.FreeSource();
    return 0;
  }

  /// <summary>
  /// A VARIANT in native memory, as the host passes every value. The memory lasts until the
  /// process ends.
  /// </summary>
  private static unsafe void* Variant(object pValue)
  {
    // 24 bytes hold a VARIANT on 64-bit and on 32-bit.
    IntPtr pVariant = Marshal.AllocCoTaskMem(24);
    Marshal.GetNativeVariantForObject(pValue, pVariant);
    return (void*)pVariant;
  }

  /// <summary>
  /// A native object whose one-slot vtable points to the delegate, as a C++ interface would.
  /// </summary>
  private static unsafe void* NativeObject(Delegate pSlot0)
  {
    IntPtr pVtable = Marshal.AllocCoTaskMem(IntPtr.Size);
    Marshal.WriteIntPtr(pVtable, Marshal.GetFunctionPointerForDelegate(pSlot0));
    IntPtr pObject = Marshal.AllocCoTaskMem(IntPtr.Size);
    Marshal.WriteIntPtr(pObject, pVtable);
    return (void*)pObject;
  }

  private static void OnAction(IntPtr pThis, IntPtr pElementName, IntPtr pName, IntPtr pValue)
  {
    Console.WriteLine("{0}.{1}: {2}", Marshal.GetObjectForNativeVariant(pElementName), Marshal.GetObjectForNativeVariant(pName), Marshal.GetObjectForNativeVariant(pValue));
  }

  /// <summary>
  /// Prints only the mouse messages, WM_MOUSEFIRST to WM_MOUSELAST.
  /// </summary>
  private static void OnWindowMessage(IntPtr pThis, IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
  {
    if (msg >= 0x0200 && msg <= 0x020E)
    {
      Console.WriteLine("Mouse message 0x{0:X4} at x {1}, y {2}", msg, (short)lParam.ToInt64(), (short)(lParam.ToInt64() >> 16));
    }
  }
}
