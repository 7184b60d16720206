using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

/// <summary>
/// Resolves the assemblies that the markup needs from the host's folders: the assembly's simple
/// name with ".dll" is looked for in the path first, then in the global path.
/// </summary>
public class ResolveEventWrapper : Wrapper
{
  private string m_pstrPath;

  private string m_pstrGlobalPath;

  private AppDomain m_pDomain;

  private EventDescriptor m_pEvent;

  public ResolveEventWrapper(string strPath, string strGlobalPath, AppDomain pDomain, EventDescriptor pEvent)
  {
    m_pstrPath = strPath;
    m_pstrGlobalPath = strGlobalPath;
    m_pDomain = pDomain;
    m_pEvent = pEvent;
  }

  /// <summary>
  /// Returns null when neither folder holds the file, so that the load fails as it would without
  /// this handler.
  /// </summary>
  public Assembly EventHandler(object sender, ResolveEventArgs args)
  {
    string strFileName = new AssemblyName(args.Name).Name + ".dll";
    foreach (string strFolder in new string[] { m_pstrPath, m_pstrGlobalPath })
    {
      string strFile = Path.Combine(strFolder, strFileName);
      if (File.Exists(strFile))
      {
        return Assembly.LoadFrom(strFile);
      }
    }
    return null;
  }

  public override void Release()
  {
    m_pEvent.RemoveEventHandler(m_pDomain, GetDelegate());
  }
}
