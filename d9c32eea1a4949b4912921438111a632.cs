/*
 * Builds a proxy library at run time from a text template found beside the host executable, then
 * loads it and forwards four parameterless calls to an instance of a type inside it through
 * reflection. The static constructor decides whether to compile, fills the template's
 * placeholders, compiles the source and then resolves the methods and creates the instance. All
 * forwarded calls share that one instance and the cached MethodInfo fields, so every object of
 * this class uses the same proxy.
 */
using System;
using System.IO;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Reflection;

namespace Subassembly
{
	internal class 小段付盛土9
	{
        /// <summary>
        /// Created once by InitializeMethods and used as the target of every forwarded call.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        static 小段付盛土9()
        {
            // The output library is kept next to this assembly, while the template is looked for
            // next to the running executable, so the two folders can differ.
            string executingAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string outputDLLFile = Path.Combine(executingAssemblyFolder, @"d9c32eea1a4949b4912921438111a632_Proxy.dll");
            string executableFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFile = Path.Combine(executableFolder, @"ProxyDllTemplate.tpl");

            bool needCompile = false;

            // An existing library is rebuilt only when the template is newer. Without the template
            // there is nothing to compare against, so the existing library is loaded as it is.
            if (File.Exists(outputDLLFile)) {
                if (File.Exists (templateFile)) {
                    DateTime lastModifyTimeOutputDLL = File.GetLastWriteTime (outputDLLFile);
                    DateTime lastModifyTimeTemplateFile = File.GetLastWriteTime (templateFile);
                    if (lastModifyTimeOutputDLL < lastModifyTimeTemplateFile)
                        needCompile = true;
                } else {
                    InitializeMethods (outputDLLFile);
                    return;
                }
            } else
                needCompile = true;

            if (needCompile) {
                // This point is reached either because no library exists or because the template
                // is newer; each Replace swaps every occurrence of its placeholder as literal
                // text.
                string templateText = File.ReadAllText (templateFile);
                string proxyClassText = templateText.Replace(@"%SubassemblyClassName_Proxy%", "小段付盛土9");
                proxyClassText = proxyClassText.Replace(@"%XamlFileName_Proxy%", @"d9c32eea1a4949b4912921438111a632");
                proxyClassText = proxyClassText.Replace(@"%Version_Proxy%", @"10.3.525.0");

                string[] assembliesReferenced = new string[3];
                assembliesReferenced[0] = "System.Windows.Forms.dll";
                assembliesReferenced[1] = "Microsoft.CSharp.dll";
                assembliesReferenced[2] = "System.dll";

                // When the template is newer, the old library is still present and is removed here
                // before the compiler writes the new one to the same path.
                if (File.Exists(outputDLLFile))
                    File.Delete(outputDLLFile);

                CompileCodes (proxyClassText, assembliesReferenced, outputDLLFile);
            }

            InitializeMethods (outputDLLFile);
        }
		
		private static void InitializeMethods (string dllFile)
		{
			try {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type raise an exception instead of returning null.
                Type proxyType = assembly.GetType(@"Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土9", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                // The instance is created only after all four methods have been looked up.
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            } catch (Exception) {
            }
		}
		private static void CompileCodes (string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information, and GenerateExecutable set to false
            // produces a library rather than an executable.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;

            using (CSharpCodeProvider provider = new CSharpCodeProvider()) {
                CompilerResults compile = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                if (compile.Errors.HasErrors) {
                    // Because this runs inside the static constructor, the exception stops type
                    // initialization, and the class cannot be used.
                    throw new ApplicationException ("Failed to compile assembly from source!" + compile.Errors.ToString ());
                }
            }
        }

        /// <summary>
        /// Each forwarding method passes no arguments and discards whatever the proxy method
        /// returns.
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
