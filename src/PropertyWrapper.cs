using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

/// <summary>
/// Reports the changes of one element's property to the native action, except those that the host
/// makes itself through SetProperty.
/// </summary>
public class PropertyWrapper : Wrapper
{
  private unsafe IManagedWPFAction* m_pAction;

  private FrameworkElement m_pElement;

  private PropertyDescriptor m_pProp;

  private bool m_bSettingPropValue;

  public unsafe PropertyWrapper(IManagedWPFAction* pAction, MarshalableWPFWrapper pWrapper, FrameworkElement pElement, PropertyDescriptor pProp)
  {
    m_pAction = pAction;
    m_pElement = pElement;
    m_pProp = pProp;
    m_bSettingPropValue = false;
  }

  public PropertyDescriptor GetPropDescriptor()
  {
    return m_pProp;
  }

  /// <summary>
  /// Raised by SetProperty around its own write, so that the change is not echoed to the host.
  /// </summary>
  public void SetSettingPropValue([MarshalAs(UnmanagedType.U1)] bool bSettingPropValue)
  {
    m_bSettingPropValue = bSettingPropValue;
  }

  public unsafe void EventHandler(object sender, EventArgs args)
  {
    if (!m_bSettingPropValue)
    {
      m_pAction->Action(m_pElement.Name, m_pProp.Name, m_pProp.GetValue(m_pElement));
    }
  }

  public override void Release()
  {
    m_pProp.RemoveValueChanged(m_pElement, (System.EventHandler)GetDelegate());
  }
}
