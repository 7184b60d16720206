using System;
using System.Runtime.InteropServices;

/// <summary>
/// Base of every wrapper that MarshalableWPFWrapper attaches. It keeps the attached delegate so
/// that Release can detach that same instance.
/// </summary>
public abstract class Wrapper
{
  private Delegate m_pDelegate;

  public Delegate GetDelegate()
  {
    return m_pDelegate;
  }

  public void SetDelegate(Delegate pDelegate)
  {
    m_pDelegate = pDelegate;
  }

  /// <summary>
  /// Detaches the delegate from the source it was attached to.
  /// </summary>
  public abstract void Release();

  /// <summary>
  /// Holds nothing to free itself; derived wrappers chain to it.
  /// </summary>
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
  }
}
