/*
 * Checks that ResolveEventWrapper's handler finds an assembly file in the path folder or the
 * global path folder, and returns null when neither holds it. Two real assemblies are copied into
 * two fresh temporary folders, one each, and the handler is called directly with a
 * ResolveEventArgs. The folders are removed even when an assertion fails.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

/// <summary>
/// The ReferencePath resolve rule. Only ResolveEventWrapper loads under Mono, which has no WPF.
/// </summary>
public class ResolveEventWrapperTest
{
  [Fact]
  public void LooksInPathThenInGlobalPath()
  {
    string strPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    string strGlobalPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    try
    {
      Assembly pLocal = typeof(Wrapper).Assembly;
      Assembly pGlobal = typeof(Assert).Assembly;
      File.Copy(pLocal.Location, Path.Combine(strPath, Path.GetFileName(pLocal.Location)));
      File.Copy(pGlobal.Location, Path.Combine(strGlobalPath, Path.GetFileName(pGlobal.Location)));
      // The event descriptor can be null because only Release uses it, and the test never calls
      // Release.
      ResolveEventWrapper pWrapper = new ResolveEventWrapper(strPath, strGlobalPath, AppDomain.CurrentDomain, null);

      // The full name is cut to its simple name plus ".dll", which is the name of the copied file.
      Assert.Equal(pLocal.GetName().Name, pWrapper.EventHandler(null, new ResolveEventArgs(pLocal.FullName)).GetName().Name);
      Assert.Equal(pGlobal.GetName().Name, pWrapper.EventHandler(null, new ResolveEventArgs(pGlobal.FullName)).GetName().Name);
      // Neither folder holds "Missing.dll".
      Assert.Null(pWrapper.EventHandler(null, new ResolveEventArgs("Missing, Version=1.0.0.0")));
    }
    finally
    {
      Directory.Delete(strPath, true);
      Directory.Delete(strGlobalPath, true);
    }
  }
}
