/*
 * Builds or reuses a proxy DLL compiled from a text template, then calls into it through
 * reflection. The static constructor runs once per process and decides whether the proxy must be
 * regenerated: it does so when the DLL is missing, or when the template exists and is newer than
 * the DLL. Regeneration fills placeholders in the template, compiles it with CodeDom and writes
 * the DLL. InitializeMethods then loads that DLL, caches four MethodInfo objects and one proxy
 * instance in static fields, and the public instance methods forward to them.
 */
using System;
using System.IO;
using System.Reflection;
namespace Subassembly
{
    class 小段付盛土
    {
        static 小段付盛土()
        {
            // initialize proxy class

            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // load proxy dll if necessary
			string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The proxy DLL sits beside this assembly, while the template is looked up beside the
            // host executable, so the two can live in different folders.
            string proxyDllFile = Path.Combine(currentFolder, "3f68229cc0cc44ec857ed49ee4edff6c_Proxy.dll");
            string executableFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFile = Path.Combine(executableFolder, "ProxyDllTemplate.tpl");

            bool toRecompile = false; 

			// proxy dll and template file exist, then decide if recompile is required
            if (!File.Exists(proxyDllFile))
                toRecompile = true;
            else
            {
                // A template strictly newer than the proxy forces a rebuild; for example, a DLL
                // written at 10:00 and a template saved at 10:05 gives proxyDLLUpdateTime <
                // templateUpdateTime and so triggers recompilation.
                if(File.Exists(templateFile))
                {
                    // if template is newer, then recompile
                    DateTime proxyDLLUpdateTime = File.GetLastWriteTime(proxyDllFile);
                    DateTime templateUpdateTime = File.GetLastWriteTime(templateFile);
                    if(proxyDLLUpdateTime < templateUpdateTime)
                        toRecompile = true;
                }
                else
                {
                    // Without a template the existing proxy cannot be rebuilt, so it is loaded as
                    // is and the recompile step is skipped.
                    InitializeMethods(proxyDllFile);
                    return;             // cannot find template, keep existing proxy dll
                }
            }

			// to generate new code and recompile dll
            if(toRecompile)
            {
                string sourceCode = File.ReadAllText(templateFile);
                // Each placeholder is replaced by exact text match, so the template must spell the
                // tokens with the surrounding percent signs.
                sourceCode = sourceCode.Replace("%SubassemblyClassName_Proxy%", "小段付盛土");
                sourceCode = sourceCode.Replace("%XamlFileName_Proxy%", "3f68229cc0cc44ec857ed49ee4edff6c");
                sourceCode = sourceCode.Replace("%Version_Proxy%", "10.3.525.0");

                string[] assemblies = new string[] 
                {
                    "System.Windows.Forms.dll",
                    "Microsoft.CSharp.dll", 		// for C# subassembly
                    "System.dll"               	    
                };

                if(File.Exists(proxyDllFile))
                    File.Delete(proxyDllFile);

                // A compile error escapes as ApplicationException from this static constructor,
                // which the runtime surfaces as a TypeInitializationException when the class is
                // first used.
                CompileCodes(sourceCode, assemblies, proxyDllFile);
            }

            // call methods in proxy dll
            InitializeMethods(proxyDllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly assem = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw if the type is absent, so the catch below also
                // covers a DLL that lacks the expected class. Any failure leaves the cached fields
                // null.
                Type type = assem.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土", true);

                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                _subassemblyProxy = System.Activator.CreateInstance(type);
            }
            catch(System.Exception)
            {

            }
        }

        /// <summary> 
        /// Compile assembly from source codes; 
        /// </summary>
        /// <param name="sourceCodes"> source codes; </param>
        /// <param name="assembliesReferenced"> dlls referenced; </param>
        /// <param name="outputDLLPath"> output dll file path; </param>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
	        // The final argument asks for debug information, and the referenced assemblies are
	        // given by file name only.
	        System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // Setting GenerateExecutable to false makes the output a library, which LoadFrom can
            // then load.
            cp.GenerateExecutable = false; 

	        Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider();

	        try
	        {
		        System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);

		        if (cr.Errors.HasErrors)
            	{
                	throw new System.ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
            	}
            }
            finally
            {
		        if (provider != null)
                	provider.Dispose(); 
            }
        }

    public void Draw()
    {
	    // This invokes the proxy with no arguments and discards any return value; the call depends
	    // on the static constructor having filled both fields.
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

        /// <summary>
        /// These static fields are shared by every instance and are set only during type
        /// initialization.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
    }
}
