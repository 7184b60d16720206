using System;
using System.ComponentModel;
using System.Windows;

/// <summary>
/// Reports each time one element's event is raised to the native action, with an empty value.
/// </summary>
public class EventWrapper : Wrapper
{
  private unsafe IManagedWPFAction* m_pAction;

  private FrameworkElement m_pElement;

  private EventDescriptor m_pEvent;

  public unsafe EventWrapper(IManagedWPFAction* pAction, MarshalableWPFWrapper pWrapper, FrameworkElement pElement, EventDescriptor pEvent)
  {
    m_pAction = pAction;
    m_pElement = pElement;
    m_pEvent = pEvent;
  }

  /// <summary>
  /// HookToEvent binds this method to the event's own delegate type through parameter variance.
  /// </summary>
  public unsafe void EventHandler(object sender, EventArgs args)
  {
    m_pAction->Action(m_pElement.Name, m_pEvent.Name, null);
  }

  public override void Release()
  {
    m_pEvent.RemoveEventHandler(m_pElement, GetDelegate());
  }
}
