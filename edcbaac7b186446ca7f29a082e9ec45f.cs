/*
 * Loads a helper library that sits beside this assembly, building it first when needed, and
 * forwards four parameterless calls to one instance of a type inside it through reflection. The
 * static constructor compiles the library when it is missing or older than a template in the
 * application's executable folder. It fills the template's placeholders with fixed values and
 * compiles the result with the C# code provider. InitializeMethods then looks up the four methods
 * and creates the instance, and every wrapper method calls into that shared object.
 */
namespace Subassembly
{
    using System;
    using System.Reflection;
    using System.CodeDom.Compiler;
    using Microsoft.CSharp;
    internal class 小段付盛土7b
    {
        static 小段付盛土7b() // static constructor
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            string currentExecutingDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllFilePath = System.IO.Path.Combine(currentExecutingDir, "edcbaac7b186446ca7f29a082e9ec45f_Proxy.dll");
            string appExecutableDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string proxyDllFileTemplatePath = System.IO.Path.Combine(appExecutableDir, "ProxyDllTemplate.tpl");
            bool compile;
            if (!System.IO.File.Exists(proxyDllFilePath))
            {
                compile = true;
            }
            else if (System.IO.File.Exists(proxyDllFileTemplatePath))
            {
                System.DateTime proxyDllWriteTime = System.IO.File.GetLastWriteTime(proxyDllFilePath);
                System.DateTime templateWriteTime = System.IO.File.GetLastWriteTime(proxyDllFileTemplatePath);
                // Only a strictly older library is rebuilt, so a library written at the same
                // moment as the template is reused as it is.
                if (proxyDllWriteTime < templateWriteTime)
                {
                    compile = true;
                }
                else
                {
                    compile = false;
                }
            }
            else
            {
                // The library exists but there is no template to compare with, so the existing
                // library is loaded as it is.
                小段付盛土7b.InitializeMethods(proxyDllFilePath);
                return ;
            }
            if (compile)
            {
                string tpl = System.IO.File.ReadAllText(proxyDllFileTemplatePath);
                // string.Replace substitutes every match, so each placeholder is filled wherever
                // it occurs in the template.
                string src = tpl.Replace("%SubassemblyClassName_Proxy%", "小段付盛土7b");
                src = src.Replace("%XamlFileName_Proxy%", "edcbaac7b186446ca7f29a082e9ec45f");
                src = src.Replace("%Version_Proxy%", "10.3.525.0");
                string[] assemblyReferenced = new string[]
                {
                    "System.Windows.Forms.dll",
                    "Microsoft.CSharp.dll",
                    "System.dll"
                };
                // The old library is removed before compiling, so the compiler writes a new file
                // at the same path.
                if (System.IO.File.Exists(proxyDllFilePath))
                {
                    System.IO.File.Delete(proxyDllFilePath);
                }
                // A compile error is thrown from CompileCodes, outside the try block in
                // InitializeMethods, so it leaves the static constructor as an exception.
                小段付盛土7b.CompileCodes(src, assemblyReferenced, proxyDllFilePath);
            }
            小段付盛土7b.InitializeMethods(proxyDllFilePath);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, so a missing type ends
                // in the catch block below.
                Type subType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土7b", true);

                _DrawMethod = subType.GetMethod("Draw");
                _GetLogicalNamesMethod = subType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subType.GetMethod("GetOutputParameters");
                // GetMethod returns null for a name it does not find rather than throwing, and the
                // instance is created only after all four lookups.
                _subassemblyProxy = Activator.CreateInstance(subType);
            }
            catch (Exception)
            {
//This means something wrong when compiling proxy dll code or initializing dll methods. 
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information, and the compiled library is written
            // to outputDLLPath on disk.
            CompilerParameters cplist = new CompilerParameters(assembliesReferenced, outputDLLPath, true);

            cplist.GenerateExecutable = false;

            CompilerResults results;
            using(CSharpCodeProvider cs = new CSharpCodeProvider())
            {
                results = cs.CompileAssemblyFromSource(cplist, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    throw new System.ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }
        }

        //method wrapper
        public void Draw ()
        {
            // The null argument array matches the proxy's parameterless Draw, and any return value
            // is discarded, as in the other three wrappers.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        //method wrapper
        public void GetLogicalNames ()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        //method wrapper
        public void GetOutputParameters ()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        //method wrapper
        public void GetInputParameters ()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// Static, so all instances of this class share the one proxy object and its method
        /// handles, which are set once per load.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
    }
}
