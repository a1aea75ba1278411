/*
 * Builds a proxy DLL from a text template in the host executable's folder the first time the class
 * is used, then loads it by reflection and forwards calls to it. The static constructor decides
 * whether the DLL must be regenerated. CompileCodes writes the DLL, and InitializeMethods loads
 * it, caches four MethodInfo objects and creates one shared proxy instance. Every instance method
 * invokes its cached method on that shared proxy with no arguments and discards any result.
 */
using System;
using System.IO;
using System.Reflection;

namespace Subassembly
{
    internal class 小段付盛土7d
    {
        /// <summary>
        /// Shared by all instances of this class; stays null if loading fails.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        static 小段付盛土7d()
        {
            // prepare source codes and assemblies referenced to generate proxy dll
            string currDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string proxyDllPath = System.IO.Path.Combine(currDir, "1680dbee8c68439bbb6b7bf0b480b79c_Proxy.dll");

            string civilInstallDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string proxyDllTemplatePath = System.IO.Path.Combine(civilInstallDir, "ProxyDllTemplate.tpl");

            // Rebuild when the DLL is missing, or when both files exist and the DLL is older, e.g.
            // a DLL written before the template was last saved. With the DLL present and no
            // template, the existing DLL is loaded as is. If both are missing, reading the
            // template throws during type initialization.
            bool recompile = false;
            if (!System.IO.File.Exists(proxyDllPath))
            {
                recompile = true;
            }
            else
            {
                if (System.IO.File.Exists(proxyDllTemplatePath))
                {
                    DateTime proxyDllLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllPath);
                    DateTime proxyDllTemplateLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllTemplatePath);
                    if (proxyDllLastWriteTime < proxyDllTemplateLastWriteTime)
                        recompile = true;
                }
                else
                {
                    InitializeMethods(proxyDllPath);
                    return;
                }
            }

            if (recompile)
            {
                // generate source codes for proxy dll
                string sourceCodes = System.IO.File.ReadAllText(proxyDllTemplatePath);
                // The class name inserted here must match the type name that InitializeMethods
                // looks up.
                sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "小段付盛土7d");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "1680dbee8c68439bbb6b7bf0b480b79c");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "10.3.525.0");

                string[] assembliesReferenced = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // Removes the outdated DLL before the compiler writes a new one to the same path.
                if (System.IO.File.Exists(proxyDllPath))
                    System.IO.File.Delete(proxyDllPath);

                CompileCodes(sourceCodes, assembliesReferenced, proxyDllPath);
            }

            // initialize methods
            InitializeMethods(proxyDllPath);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any exception is swallowed, so fields assigned before the failure keep their values
            // and the rest stay null.
            try
            {
                Assembly a = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw rather than return null when the type is
                // absent, which lands in the catch below.
                Type t = a.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土7d", true);
                _DrawMethod = t.GetMethod("Draw");
                _GetLogicalNamesMethod = t.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = t.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = t.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(t);
            }
            catch (Exception) { }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument turns on debug information, and GenerateExecutable set to false
            // makes the output a class library.
            System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParameters.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider csharpCodeProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults compilerResults = csharpCodeProvider.CompileAssemblyFromSource(compilerParameters, sourceCodes);

                // On compile errors this throws, which aborts the static constructor before
                // InitializeMethods runs.
                if (compilerResults.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + compilerResults.Errors.ToString());
                }
            }
        }

        public void Draw()
        {
            // Throws NullReferenceException if loading failed, because the cached MethodInfo is
            // then null.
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
    }
}
