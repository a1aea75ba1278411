/*
 * Builds a proxy assembly from a text template beside the host executable when needed, loads it by
 * reflection, and forwards four parameterless calls to one shared proxy instance. The static
 * constructor chooses what to do. A missing DLL, or one older than the template, is recompiled,
 * while an existing DLL with no template is loaded as is. Before compiling, the template's
 * placeholders are filled with this class's name, a file stem and a version string.
 */
using System;
using System.IO;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
  internal class 小段付盛土3a
  {
    /// <summary>
    /// Shared by every instance and set once during type initialization; it stays null if loading
    /// the proxy fails.
    /// </summary>
    private static object _subassemblyProxy;
    private static MethodInfo _DrawMethod;
    private static MethodInfo _GetLogicalNamesMethod;
    private static MethodInfo _GetInputParametersMethod;
    private static MethodInfo _GetOutputParametersMethod;

    static 小段付盛土3a()
    {
      _subassemblyProxy = null;
      _DrawMethod = null;
      _GetLogicalNamesMethod = null;
      _GetInputParametersMethod = null;
      _GetOutputParametersMethod = null;

      string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string proxyDllPath = Path.Combine(assemblyDir, "70cd7340c4024b8abc1ce7c306dd512b_Proxy.dll");
      string executableDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
      string templatePath = Path.Combine(executableDir, "ProxyDllTemplate.tpl");

      // Only a missing DLL, or a template written after the DLL, forces a rebuild. For example, a
      // DLL last written before the template's last edit is recompiled.
      bool needsCompile = false;
      if (!File.Exists(proxyDllPath))
      {
        needsCompile = true;
      }
      else
      {
        if (File.Exists(templatePath))
        {
          DateTime proxyTime = File.GetLastWriteTime(proxyDllPath);
          DateTime templateTime = File.GetLastWriteTime(templatePath);
          if (proxyTime < templateTime) needsCompile = true;
        }
        else
        {
          // With a DLL but no template there is nothing to rebuild from, so the existing DLL is
          // loaded directly.
          InitializeMethods(proxyDllPath);
          return;
        }
      }

      if (needsCompile)
      {
        // If neither the DLL nor the template exists, this read throws and type initialization
        // fails.
        string template = File.ReadAllText(templatePath);
        string sourceCodes = template.Replace("%SubassemblyClassName_Proxy%", "小段付盛土3a");
        sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "70cd7340c4024b8abc1ce7c306dd512b");
        sourceCodes = sourceCodes.Replace("%Version_Proxy%", "10.4.524.0");
        string[] references = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
        // The old DLL is removed first so the compiler writes a fresh file at the same path.
        if (File.Exists(proxyDllPath)) File.Delete(proxyDllPath);
        CompileCodes(sourceCodes, references, proxyDllPath);
      }

      InitializeMethods(proxyDllPath);
    }

    private static void InitializeMethods(string dllFile)
    {
      // Any exception is swallowed, so the fields not yet assigned stay null.
      try
      {
        Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
        Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土3a", true);
        _DrawMethod = proxyType.GetMethod("Draw");
        _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
        _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
        _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
        _subassemblyProxy = Activator.CreateInstance(proxyType);
      }
      catch (Exception)
      {
      }
    }

    private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
    {
      // The third argument turns on debug information, and the output is a library rather than an
      // executable.
      CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
      parameters.GenerateExecutable = false;
      using (CSharpCodeProvider provider = new CSharpCodeProvider())
      {
        CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceCodes);
        if (results.Errors.HasErrors)
        {
          throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
        }
      }
    }

    public void Draw()
    {
      // Invokes the method with no arguments on the shared proxy; any return value is discarded.
      _DrawMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetLogicalNames()
    {
      _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetOutputParameters()
    {
      _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetInputParameters()
    {
      _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
    }

    public 小段付盛土3a()
    {
    }
  }
}
