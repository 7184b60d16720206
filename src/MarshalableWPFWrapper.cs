/*
 * Loads a XAML file into a WPF element tree, hosts it in a child HwndSource of a native parent
 * window, and lets native callers read, write and watch that tree through VARIANT pointers.
 * ShowXaml must run first: it sets the root element that name lookups search, and most methods
 * treat an empty name as the root. Handlers attached by HookMouseMessages, CaptureChangedEvent,
 * HookToEvent and ReferencePath are kept as wrappers in one list, so ReleaseEventWrappers and
 * FreeSource can detach them together. Some failures are reported as a return value of 1 plus a
 * last-error string that GetLastErrorText hands out once.
 */
using System;
using System.Windows.Interop;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime;

public class MarshalableWPFWrapper : MarshalByRefObject
{
  /// <summary>
  /// Hosting source created by ShowXaml. It is null before that call and after FreeSource, and
  /// WindowEventWrapper.Release reads it to remove its hook.
  /// </summary>
  private HwndSource m_pWndSource;

  /// <summary>
  /// Root of the loaded XAML; named elements are searched for in its logical tree.
  /// </summary>
  private FrameworkElement m_pElement;

  private unsafe IManagedWPFAction* m_pAction;

  /// <summary>
  /// Message of the last recorded failure, cleared when GetLastErrorText reads it.
  /// </summary>
  private string m_pstrLastError;

  private ResolveEventWrapper m_pResolveWrapper;

  /// <summary>
  /// Every handler wrapper this object attached, including the assembly-resolve one, so all of them
  /// can be released together.
  /// </summary>
  private readonly List<Wrapper> m_Wrappers;

  private readonly XamlReader m_Reader;

  /// <summary>
  /// Handle of the current HwndSource as returned by ShowXaml; it keeps its previous value when
  /// loading fails.
  /// </summary>
  private unsafe void* m_pCurrentHandle;

  /// <summary>
  /// Flags in caller-owned native memory, read and written from OnContentRendered, so that memory
  /// must stay valid while the source can render.
  /// </summary>
  private unsafe bool* m_pbSichtbarWPF;

  private unsafe bool* m_pbWPFFirstEventContentRendered;

  /// <summary>
  /// Converts pValue to the property type and writes it, returning 0 on success or 1 with the
  /// exception message kept in m_pstrLastError. Cases are tried in order: object properties take
  /// the value as is, a double written to a bool is true when nonzero (2.5 gives true, 0.0 gives
  /// false), then Visibility, then the type converter, then a direct write, then the value's string
  /// form. A null value reaches GetType for non-object properties, throws, and gives 1.
  /// </summary>
  private int SetPropValue(PropertyDescriptor pProp, object pElement, object pValue)
  {
    try
    {
      if (pProp.PropertyType.FullName == "System.Object")
      {
        pProp.SetValue(pElement, pValue);
        return 0;
      }
      if (pProp.PropertyType.FullName == "System.Boolean" && pValue.GetType().FullName == "System.Double")
      {
        pProp.SetValue(pElement, 0.0 != Convert.ToDouble(pValue));
        return 0;
      }
      if (pProp.PropertyType.FullName == "System.Windows.Visibility")
      {
        // The unbox needs a boxed double, so an int variant throws here and the method returns 1;
        // 2.0 gives Collapsed.
        pProp.SetValue(pElement, (Visibility)Convert.ToInt32((double)pValue));
        return 0;
      }
      if (pProp.Converter.CanConvertFrom(pValue.GetType()))
      {
        object pConvertedValue = pProp.Converter.ConvertFrom(pValue);
        pProp.SetValue(pElement, pConvertedValue);
      }
      else
      {
        try
        {
          pProp.SetValue(pElement, pValue);
        }
        catch (Exception)
        {
          pProp.SetValue(pElement, pValue.ToString());
        }
      }
      return 0;
    }
    catch (Exception ex)
    {
      m_pstrLastError = ex.Message;
    }
    return 1;
  }

  private EventDescriptor GetEventDescriptor(FrameworkElement pElement, string strEventName)
  {
    if (pElement != null)
    {
      EventDescriptor eventDescriptor = TypeDescriptor.GetEvents(pElement)[strEventName];
      if (eventDescriptor != null)
      {
        return eventDescriptor;
      }
    }
    return null;
  }

  private PropertyDescriptor GetPropDescriptor(FrameworkElement pElement, string strPropName)
  {
    if (pElement != null)
    {
      PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(pElement)[strPropName];
      if (propertyDescriptor != null)
      {
        return propertyDescriptor;
      }
    }
    return null;
  }

  /// <summary>
  /// Returns the root for an empty name, otherwise the named node of the root's logical tree if it
  /// is a FrameworkElement, and null when there is no root or no such element.
  /// </summary>
  private FrameworkElement GetElement(string strElementName)
  {
    FrameworkElement result = null;
    if (strElementName.Length > 0)
    {
      if (m_pElement != null)
      {
        result = LogicalTreeHelper.FindLogicalNode(m_pElement, strElementName) as FrameworkElement;
      }
    }
    else
    {
      result = m_pElement;
    }
    return result;
  }

  /// <summary>
  /// Prefers the LayoutTransform when it is a TransformGroup and falls back to the RenderTransform;
  /// a single transform that is not in a group gives null.
  /// </summary>
  private TransformGroup GetTransformGroup(FrameworkElement pElement)
  {
    TransformGroup transformGroup = null;
    if (pElement != null)
    {
      if (pElement.LayoutTransform != null)
      {
        transformGroup = (pElement.LayoutTransform as TransformGroup);
      }
      if (transformGroup == null)
      {
        transformGroup = (pElement.RenderTransform as TransformGroup);
      }
    }
    return transformGroup;
  }

  /// <summary>
  /// Matches on the part of the transform's type name after the last dot, so
  /// "System.Windows.Media.ScaleTransform" gives "ScaleTransform". Only the first child of that type
  /// is returned.
  /// </summary>
  private Transform GetTransform(TransformGroup pGroup, string strName)
  {
    if (pGroup != null)
    {
      foreach (Transform transform in pGroup.Children)
      {
        string text = transform.ToString();
        text = text.Substring(text.LastIndexOf(".") + 1);
        if (text == strName)
        {
          return transform;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Finds the first wrapper registered by CaptureChangedEvent for this exact descriptor instance;
  /// other wrapper kinds are skipped.
  /// </summary>
  private PropertyWrapper GetPropertyWrapper(PropertyDescriptor pProp)
  {
    foreach (Wrapper wrapper in m_Wrappers)
    {
      PropertyWrapper propertyWrapper = wrapper as PropertyWrapper;
      if (propertyWrapper != null && propertyWrapper.GetPropDescriptor() == pProp)
      {
        return propertyWrapper;
      }
    }
    return null;
  }

  /// <summary>
  /// When the caller's visibility flag is true, shows the window without activating it and
  /// unsubscribes, so this happens once; while the flag is false the handler stays attached and
  /// runs on later renders. The first-render flag is set on every call.
  /// </summary>
  private unsafe void OnContentRendered(object sender, EventArgs args)
  {
    if (m_pbSichtbarWPF != null && *m_pbSichtbarWPF)
    {
      if (m_pWndSource != null && NativeMethods.IsWindow(m_pWndSource.Handle))
      {
        NativeMethods.ShowWindow(m_pWndSource.Handle, ShowWindowCommands.SW_SHOWNOACTIVATE);
        m_pWndSource.ContentRendered -= OnContentRendered;
      }
    }
    if (m_pbWPFFirstEventContentRendered != null)
    {
      *m_pbWPFFirstEventContentRendered = true;
    }
  }

  public unsafe MarshalableWPFWrapper()
  {
    m_Wrappers = new List<Wrapper>();
    m_Reader = new XamlReader();
    m_pbWPFFirstEventContentRendered = null;
    m_pbSichtbarWPF = null;
    m_pWndSource = null;
    m_pElement = null;
    m_pAction = null;
    m_pstrLastError = "";
    m_pResolveWrapper = null;
    m_pCurrentHandle = null;
  }

  public HwndSource GetHwndSource()
  {
    return m_pWndSource;
  }

  /// <summary>
  /// Each wrapper detaches itself in Release, and null entries are skipped. FreeSource calls this
  /// while m_pWndSource is still set, because WindowEventWrapper.Release needs the source to remove
  /// its hook.
  /// </summary>
  public void ReleaseEventWrappers()
  {
    foreach (Wrapper wrapper in m_Wrappers)
    {
      wrapper?.Release();
    }
    m_Wrappers.Clear();
  }

  [STAThread]
  public unsafe void* ShowXaml(void* phWnd, int nleft, int nRight, int nHeight, int nWidth, void* pXamlFileName, void* pColor, bool* pbSichtbarWPF, bool* pbWPFFirstEventContentRendered)
  {
    // nStep records how far loading got and prefixes the error text, so a failure while creating
    // the HwndSource is reported as "3: " followed by the message.
    int nStep = 0;
    FileStream fileStream = null;
    try
    {
      string strXamlFileName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pXamlFileName);
      // FileShare.None keeps the file locked against other openers until it is closed after
      // loading.
      fileStream = new FileStream(strXamlFileName, FileMode.Open, FileAccess.Read, FileShare.None);
      nStep = 1;
      Debug.WriteLine("ShowXaml:");
      object pRoot = XamlReader.Load(fileStream);
      Debug.WriteLine("Loaded");
      nStep = 2;
      if (pRoot != null)
      {
        UIElement pUIElement = pRoot as UIElement;
        if (pUIElement != null)
        {
          FrameworkElement pElement = pUIElement as FrameworkElement;
          // m_pElement changes only when the root is a UIElement; a UIElement that is not a
          // FrameworkElement sets it to null, and no source is created.
          m_pElement = pElement;
          if (pElement != null)
          {
            nStep = 3;
            m_pbSichtbarWPF = pbSichtbarWPF;
            m_pbWPFFirstEventContentRendered = pbWPFFirstEventContentRendered;
            // The style is WS_CHILD. Without both flag pointers, WS_VISIBLE is added because no
            // render callback will show the window.
            int nStyle = 1073741824;
            if (pbSichtbarWPF == null || pbWPFFirstEventContentRendered == null)
            {
              nStyle = 1342177280;
            }
            IntPtr phwndParent = new IntPtr(phWnd);
            // The window name is the XAML file path, and the parent is the caller's window.
            m_pWndSource = new HwndSource(0, nStyle, 0, nleft, nRight, nWidth, nHeight, strXamlFileName, phwndParent);
            nStep = 4;
            SetBackColor(pColor);
            nStep = 5;
            // Subscribing before RootVisual is assigned means the first render, which follows that
            // assignment, is not missed.
            if (m_pbWPFFirstEventContentRendered != null)
            {
              m_pWndSource.ContentRendered += OnContentRendered;
            }
            nStep = 6;
            m_pWndSource.RootVisual = m_pElement;
            nStep = 7;
            // The handle is set only after every earlier step has succeeded.
            m_pCurrentHandle = (void*)m_pWndSource.Handle;
          }
        }
      }
    }
    catch (Exception ex)
    {
      // The exception is kept, not thrown. The caller gets the previous handle (null on a first
      // call) and reads the message with GetLastErrorText.
      m_pstrLastError = string.Format("{0}: ", nStep) + ex.Message;
    }
    // The stream is closed on both the success path and the error path.
    fileStream?.Close();
    return m_pCurrentHandle;
  }

  [STAThread]
  public unsafe void SetBackColor(void* pColor)
  {
    if (m_pWndSource != null)
    {
      // The variant must hold a boxed uint. The low byte is red, the next green and the third
      // blue, so 0x00FF8000 gives red 0x00, green 0x80 and blue 0xFF; the high byte is ignored.
      uint nColor = (uint)Marshal.GetObjectForNativeVariant((IntPtr)pColor);
      Color color = Color.FromRgb((byte)nColor, (byte)(nColor >> 8), (byte)(nColor >> 16));
      if (color != m_pWndSource.CompositionTarget.BackgroundColor)
      {
        m_pWndSource.CompositionTarget.BackgroundColor = color;
      }
    }
  }

  /// <summary>
  /// Adds a hook that forwards the source's window messages to the native action in pHook. The
  /// delegate is bound by method name and kept on the wrapper, so Release can remove the same
  /// instance. Nothing happens before ShowXaml has created a source.
  /// </summary>
  public unsafe void HookMouseMessages(void* pHook)
  {
    if (pHook != null && m_pWndSource != null)
    {
      WindowEventWrapper windowEventWrapper = new WindowEventWrapper((IManagedWPFWindowAction*)pHook, this);
      Delegate pDelegate = Delegate.CreateDelegate(typeof(HwndSourceHook), windowEventWrapper, "ChildHwndSourceHook");
      m_pWndSource.AddHook((HwndSourceHook)pDelegate);
      windowEventWrapper.SetDelegate(pDelegate);
      m_Wrappers.Add(windowEventWrapper);
    }
  }

  /// <summary>
  /// Lists the names of properties whose type is not a class (value types, enums, interfaces), is
  /// string, or is object; these cases exclude each other, so no name is added twice. Unlike
  /// GetElement, an empty name is not mapped to the root, and the explicit cast throws if the named
  /// node is not a FrameworkElement. The output always receives an array, empty when nothing
  /// matched.
  /// </summary>
  public unsafe void GetProperties(void* pVariant, void* pElementName)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    List<string> list = new List<string>();
    if (m_pElement != null)
    {
      FrameworkElement element = (FrameworkElement)LogicalTreeHelper.FindLogicalNode(m_pElement, strElementName);
      if (element != null)
      {
        foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(element))
        {
          if (propertyDescriptor != null)
          {
            if (!propertyDescriptor.PropertyType.IsClass)
            {
              list.Add(propertyDescriptor.Name);
            }
            if (propertyDescriptor.PropertyType.FullName == "System.String")
            {
              list.Add(propertyDescriptor.Name);
            }
            if (propertyDescriptor.PropertyType.FullName == "System.Object")
            {
              list.Add(propertyDescriptor.Name);
            }
          }
        }
      }
    }
    string[] array = new string[list.Count];
    list.CopyTo(array, 0);
    Marshal.GetNativeVariantForObject(array, (IntPtr)pVariant);
  }

  /// <summary>
  /// Lists every event name of the named element; lookup and empty results behave as in
  /// GetProperties.
  /// </summary>
  public unsafe void GetEvents(void* pVariant, void* pElementName)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    List<string> list = new List<string>();
    if (m_pElement != null)
    {
      FrameworkElement element = (FrameworkElement)LogicalTreeHelper.FindLogicalNode(m_pElement, strElementName);
      if (element != null)
      {
        foreach (EventDescriptor eventDescriptor in TypeDescriptor.GetEvents(element))
        {
          if (eventDescriptor != null)
          {
            list.Add(eventDescriptor.Name);
          }
        }
      }
    }
    string[] array = new string[list.Count];
    list.CopyTo(array, 0);
    Marshal.GetNativeVariantForObject(array, (IntPtr)pVariant);
  }

  /// <summary>
  /// nVisible is cast straight to Visibility: 0 is Visible, 1 is Hidden and 2 is Collapsed.
  /// </summary>
  public unsafe void SetVisibility(void* pElementName, int nVisible)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      element.Visibility = (Visibility)nVisible;
    }
  }

  public unsafe void* GetCurrentSource()
  {
    return m_pCurrentHandle;
  }

  /// <summary>
  /// Wrappers are released first, while the source is still set, because removing a window hook
  /// looks the source up. The resolve wrapper is released through the list, and GetCurrentSource
  /// returns null afterwards.
  /// </summary>
  public unsafe void FreeSource()
  {
    ReleaseEventWrappers();
    if (m_pWndSource != null)
    {
      m_pElement = null;
      m_pWndSource = null;
      m_pbSichtbarWPF = null;
      m_pbWPFFirstEventContentRendered = null;
      m_pCurrentHandle = null;
    }
    m_pResolveWrapper = null;
  }

  /// <summary>
  /// Writes the raw property value into the output variant; when the element or property is
  /// missing, the output is left unchanged.
  /// </summary>
  public unsafe void GetProperty(void* pElementName, void* pPropName, void* pPropValue)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    string strPropName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPropName);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      PropertyDescriptor propDescriptor = GetPropDescriptor(element, strPropName);
      if (propDescriptor != null)
      {
        object value = propDescriptor.GetValue(element);
        Marshal.GetNativeVariantForObject(value, (IntPtr)pPropValue);
      }
    }
  }

  /// <summary>
  /// Does the same lookup as GetProperty but writes the value's ToString text; a null value leaves
  /// the output unchanged.
  /// </summary>
  public unsafe void GetPropertyAsString(void* pElementName, void* pPropName, void* pPropValue)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    string strPropName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPropName);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      PropertyDescriptor propDescriptor = GetPropDescriptor(element, strPropName);
      if (propDescriptor != null)
      {
        object value = propDescriptor.GetValue(element);
        if (value != null)
        {
          string text = value.ToString();
          if (text != null)
          {
            Marshal.GetNativeVariantForObject(text, (IntPtr)pPropValue);
          }
        }
      }
    }
  }

  /// <summary>
  /// Writes the full name of the event's delegate type, such as
  /// "System.Windows.RoutedEventHandler".
  /// </summary>
  public unsafe void GetEventTypeAsString(void* pElementName, void* pPropName, void* pValue)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    string strEventName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPropName);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      EventDescriptor eventDescriptor = GetEventDescriptor(element, strEventName);
      if (eventDescriptor != null && eventDescriptor.EventType != null)
      {
        string text = eventDescriptor.EventType.ToString();
        if (text != null)
        {
          Marshal.GetNativeVariantForObject(text, (IntPtr)pValue);
        }
      }
    }
  }

  /// <summary>
  /// Returns 0 on success and 1 when a variant cannot be read, the element or property is missing,
  /// the property is read-only, or the value fails to convert. Only SetPropValue failures fill
  /// m_pstrLastError; other failures go only to debug output.
  /// </summary>
  public unsafe int SetProperty(void* pElementName, void* pPropName, void* pPropValue)
  {
    try
    {
      string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
      string strPropName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPropName);
      object pValue = Marshal.GetObjectForNativeVariant((IntPtr)pPropValue);
      FrameworkElement element = GetElement(strElementName);
      if (element != null)
      {
        PropertyDescriptor propDescriptor = GetPropDescriptor(element, strPropName);
        if (propDescriptor != null && !propDescriptor.IsReadOnly)
        {
          PropertyWrapper propertyWrapper = GetPropertyWrapper(propDescriptor);
          if (propertyWrapper != null)
          {
            // A change-watching wrapper for this property has its flag raised around the write.
            // SetPropValue catches all of its exceptions, so the flag is always lowered again.
            propertyWrapper.SetSettingPropValue(true);
          }
          int nResult = SetPropValue(propDescriptor, element, pValue);
          if (propertyWrapper != null)
          {
            propertyWrapper.SetSettingPropValue(false);
          }
          return nResult;
        }
      }
    }
    catch (Exception ex)
    {
      Debug.WriteLine(ex.Message);
    }
    return 1;
  }

  /// <summary>
  /// Lists the names of direct logical children that are FrameworkElements with a non-empty Name;
  /// unnamed children and non-element content are skipped.
  /// </summary>
  public unsafe void GetSubElements(void* pVariant, void* pElementName)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    List<string> list = new List<string>();
    FrameworkElement frameworkElement;
    if (strElementName.Length == 0)
    {
      frameworkElement = m_pElement;
    }
    else
    {
      frameworkElement = GetElement(strElementName);
    }
    if (frameworkElement != null)
    {
      foreach (object current in LogicalTreeHelper.GetChildren(frameworkElement))
      {
        FrameworkElement pChild = current as FrameworkElement;
        if (pChild != null && pChild.Name.Length > 0)
        {
          list.Add(pChild.Name);
        }
      }
    }
    string[] array = new string[list.Count];
    list.CopyTo(array, 0);
    Marshal.GetNativeVariantForObject(array, (IntPtr)pVariant);
  }

  /// <summary>
  /// Registers a value-changed handler that calls the native action in pHook. The wrapper is listed
  /// so SetProperty can find it by descriptor and ReleaseEventWrappers can detach it. A second call
  /// adds a second wrapper, and SetProperty flags only the first.
  /// </summary>
  public unsafe void CaptureChangedEvent(void* pElementName, void* pPropName, void* pHook)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    string strPropName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPropName);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      PropertyDescriptor propDescriptor = GetPropDescriptor(element, strPropName);
      if (propDescriptor != null)
      {
        PropertyWrapper propertyWrapper = new PropertyWrapper((IManagedWPFAction*)pHook, this, element, propDescriptor);
        Delegate pDelegate = Delegate.CreateDelegate(typeof(EventHandler), propertyWrapper, "EventHandler");
        propertyWrapper.SetDelegate(pDelegate);
        propDescriptor.AddValueChanged(element, (EventHandler)propertyWrapper.GetDelegate());
        m_Wrappers.Add(propertyWrapper);
      }
    }
  }

  /// <summary>
  /// The delegate type is taken from the event itself, so EventWrapper.EventHandler must match that
  /// signature; a mismatch makes CreateDelegate throw out of this method.
  /// </summary>
  public unsafe void HookToEvent(void* pElementName, void* pEventName, void* pHook)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    string strEventName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pEventName);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      EventDescriptor eventDescriptor = GetEventDescriptor(element, strEventName);
      if (eventDescriptor != null)
      {
        Type eventType = eventDescriptor.EventType;
        EventWrapper eventWrapper = new EventWrapper((IManagedWPFAction*)pHook, this, element, eventDescriptor);
        MethodInfo method = eventWrapper.GetType().GetMethod("EventHandler");
        Delegate pDelegate = Delegate.CreateDelegate(eventType, eventWrapper, method);
        eventWrapper.SetDelegate(pDelegate);
        eventDescriptor.AddEventHandler(element, eventWrapper.GetDelegate());
        m_Wrappers.Add(eventWrapper);
      }
    }
  }

  /// <summary>
  /// Hands out the last error once and then resets it, so a later call with no new failure returns
  /// an empty string.
  /// </summary>
  public unsafe void GetLastErrorText(void* pErrorText)
  {
    Marshal.GetNativeVariantForObject(m_pstrLastError, (IntPtr)pErrorText);
    m_pstrLastError = "";
  }

  /// <summary>
  /// Lists each writable property of every transform in the element's group as "TypeName.Property",
  /// for example "ScaleTransform.ScaleX", which is the format SetTransformProperty expects. Names
  /// that already contain a dot are skipped so that the split there stays unambiguous.
  /// </summary>
  public unsafe void GetTransformations(void* pVariant, void* pElementName)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    FrameworkElement element = GetElement(strElementName);
    List<string> list = new List<string>();
    if (element != null)
    {
      TransformGroup transformGroup = GetTransformGroup(element);
      if (transformGroup != null)
      {
        if (transformGroup.Children.Count > 0)
        {
          foreach (Transform transform in transformGroup.Children)
          {
            string text = transform.ToString();
            text = text.Substring(text.LastIndexOf(".") + 1);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(transform);
            if (properties != null && properties.Count > 0)
            {
              for (int i = 0; i < properties.Count; i++)
              {
                if (!properties[i].IsReadOnly && properties[i].Name.IndexOf(".") < 0)
                {
                  list.Add(text + "." + properties[i].Name);
                }
              }
            }
          }
        }
      }
    }
    string[] array = new string[list.Count];
    list.CopyTo(array, 0);
    Marshal.GetNativeVariantForObject(array, (IntPtr)pVariant);
  }

  /// <summary>
  /// Splits the name at its first dot, so "ScaleTransform.ScaleX" gives the transform
  /// "ScaleTransform" and the property "ScaleX"; the name must contain a dot. Only the first
  /// transform of that type in the group is changed. Returns SetPropValue's result, or 1 when
  /// anything is missing.
  /// </summary>
  public unsafe int SetTransformProperty(void* pElementName, void* pPropName, void* pPropValue)
  {
    string strElementName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pElementName);
    string strPropName = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPropName);
    object pValue = Marshal.GetObjectForNativeVariant((IntPtr)pPropValue);
    FrameworkElement element = GetElement(strElementName);
    if (element != null)
    {
      TransformGroup transformGroup = GetTransformGroup(element);
      if (transformGroup != null)
      {
        string strTransformName = strPropName.Substring(0, strPropName.IndexOf("."));
        string strName = strPropName.Substring(strTransformName.Length + 1);
        Transform transform = GetTransform(transformGroup, strTransformName);
        if (transform != null)
        {
          PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(transform.GetType())[strName];
          if (propertyDescriptor != null)
          {
            return SetPropValue(propertyDescriptor, transform, pValue);
          }
        }
      }
    }
    return 1;
  }

  /// <summary>
  /// Attaches an AssemblyResolve handler built from the two paths to the current AppDomain. A
  /// handler from an earlier call is first removed from the list and released, so at most one from
  /// this object is attached at a time.
  /// </summary>
  public unsafe void ReferencePath(void* pPath, void* pGlobalPath)
  {
    string strPath = (string)Marshal.GetObjectForNativeVariant((IntPtr)pPath);
    string strGlobalPath = (string)Marshal.GetObjectForNativeVariant((IntPtr)pGlobalPath);
    if (m_pResolveWrapper != null)
    {
      m_Wrappers.Remove(m_pResolveWrapper);
      m_pResolveWrapper.Release();
      m_pResolveWrapper = null;
    }
    EventDescriptor eventDescriptor = TypeDescriptor.GetEvents(AppDomain.CurrentDomain)["AssemblyResolve"];
    ResolveEventWrapper resolveEventWrapper = new ResolveEventWrapper(strPath, strGlobalPath, AppDomain.CurrentDomain, eventDescriptor);
    m_pResolveWrapper = resolveEventWrapper;
    MethodInfo method = resolveEventWrapper.GetType().GetMethod("EventHandler");
    Delegate pDelegate = Delegate.CreateDelegate(typeof(ResolveEventHandler), m_pResolveWrapper, method);
    m_pResolveWrapper.SetDelegate(pDelegate);
    eventDescriptor.AddEventHandler(AppDomain.CurrentDomain, m_pResolveWrapper.GetDelegate());
    m_Wrappers.Add(m_pResolveWrapper);
  }
}
