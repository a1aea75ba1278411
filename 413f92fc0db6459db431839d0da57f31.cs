/*
 * Keeps a proxy DLL beside the executing assembly, loads it, and forwards four calls to one
 * instance of a type inside it. The static constructor first rebuilds the DLL from a text template
 * in the application's executable folder when the DLL is missing or older than the template. It
 * then loads the DLL, looks up the four methods by name and creates the shared instance. All state
 * is static, so this runs once per app domain before any instance method can run.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
namespace Subassembly
{
    class 小段付盛土7
    {
        /// <summary>
        /// Receiver of every Invoke below; stays null if loading or creation fails.
        /// </summary>
        static object _subassemblyProxy;
        /// <summary>
        /// Found by name on the proxy type; stays null if loading fails before this lookup.
        /// </summary>
        static MethodInfo _DrawMethod;
        static MethodInfo _GetLogicalNamesMethod;
        static MethodInfo _GetInputParametersMethod;
        static MethodInfo _GetOutputParametersMethod;

        static 小段付盛土7()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            string executingAssemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllFile = System.IO.Path.Combine(executingAssemblyPath, "413f92fc0db6459db431839d0da57f31_Proxy.dll");

            //also check CodeTemplate
            string proxyDllTemplateDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string proxyDllTemplateFile = System.IO.Path.Combine(proxyDllTemplateDirectory, "ProxyDllTemplate.tpl");

            bool recompile = false;

            // Rebuild when the DLL is missing or older than the template. If the DLL exists but
            // there is no template, load the existing DLL and return.
            if (!System.IO.File.Exists(proxyDllFile))
                recompile = true;
            else if (System.IO.File.Exists(proxyDllTemplateFile))
            {
                // The DLL is rebuilt only when it is strictly older than the template; equal write
                // times keep it.
                DateTime proxyDllWrittenTime = System.IO.File.GetLastWriteTime(proxyDllFile);
                DateTime templateFileWrittenTime = System.IO.File.GetLastWriteTime(proxyDllTemplateFile);
                if (proxyDllWrittenTime < templateFileWrittenTime)
                    recompile = true;
            }
            else
            {
                // Without a template nothing can be rebuilt, so the existing DLL is loaded as is.
                InitializeMethods(proxyDllFile);
                return;
            }

            if (recompile)
            {
                // Reached only when recompiling, which includes a missing DLL, so the template
                // must exist here or this read throws.
                string str = System.IO.File.ReadAllText(proxyDllTemplateFile);
                str = str.Replace("%SubassemblyClassName_Proxy%", @"小段付盛土7");
                str = str.Replace("%XamlFileName_Proxy%", @"413f92fc0db6459db431839d0da57f31");
                str = str.Replace("%Version_Proxy%", "10.3.525.0");
                string[] assemblies = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // The stale DLL is removed before compiling so the output path is free for the new
                // build.
                if (System.IO.File.Exists(proxyDllFile))
                    System.IO.File.Delete(proxyDllFile);
                CompileCodes(str, assemblies, proxyDllFile);
            }
            InitializeMethods(proxyDllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                // Any exception in this block is swallowed, leaving the remaining cached fields
                // null.
                Assembly assemblyProxy = Assembly.LoadFrom(dllFile);
                // With throwOnError true, a missing type raises an exception into the catch rather
                // than returning null.
                Type typeProxy = assemblyProxy.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土7",true);
                _DrawMethod = typeProxy.GetMethod("Draw");
                _GetLogicalNamesMethod = typeProxy.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = typeProxy.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = typeProxy.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(typeProxy);

            }
            catch (Exception)
            {

            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument turns on debug information; with GenerateExecutable false the
            // output is a class library.
            CompilerParameters compilerParams = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;
            using (CSharpCodeProvider compiler = new CSharpCodeProvider())
            {
                CompilerResults results = compiler.CompileAssemblyFromSource(compilerParams, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    // This exception is not caught in the static constructor, so it escapes type
                    // initialization.
                    throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }
        }

        /// <summary>
        /// Calls the proxy's Draw with no arguments; this and the three methods below discard any
        /// return value.
        /// </summary>
        public void Draw()
        {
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
