/*
 * On first use of the class, this makes sure a proxy assembly exists beside this assembly, then
 * loads it and binds four of its methods by reflection. The proxy is compiled from a template
 * found next to the host executable when the proxy is missing or older than that template. The
 * static constructor decides whether to compile, CompileCodes builds the dll, and
 * InitializeMethods fills the shared static fields. The four public instance methods forward to
 * those fields, so every instance drives the same proxy object.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;

namespace Subassembly
{
	class 小段付盛土4
	{
		/// <summary>
		/// Shared target of every forwarded call; it stays null if loading or type lookup fails.
		/// </summary>
		static object _subassemblyProxy = null;

		private static System.Reflection.MethodInfo _DrawMethod = null ;
		private static System.Reflection.MethodInfo _GetLogicalNamesMethod = null ;
		private static System.Reflection.MethodInfo _GetInputParametersMethod = null ;
		private static System.Reflection.MethodInfo _GetOutputParametersMethod = null;

		
		//static class constructor to initialize the _subassemblyProxy object
		static 小段付盛土4()
		{
			//Get the paths of the proxy dll
			string currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The proxy is kept beside this assembly, while the template is looked up beside the
            // host executable.
            string dllPath_Proxy = System.IO.Path.Combine(currentDirectory, "232676788d3149ec9f11fe48e5fdbce5_Proxy.dll");

            string executableDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string tplPath = System.IO.Path.Combine(executableDirectory, "ProxyDllTemplate.tpl");

            bool compile = false;

            // If the proxy is missing, the template must exist, because it is read below without a
            // check.
            if (!System.IO.File.Exists(dllPath_Proxy))
            {
                compile = true;
            }
            else
            {
                if (System.IO.File.Exists(tplPath))
				{
					DateTime dllModifiedTime = System.IO.File.GetLastWriteTime(dllPath_Proxy);
					DateTime scriptModifiedTime = System.IO.File.GetLastWriteTime(tplPath);

					// For example, a proxy written before the template's last edit is rebuilt; an
					// equal or newer proxy is reused.
					if (dllModifiedTime < scriptModifiedTime)
						compile = true;
				}
				else
				{
					// When the proxy exists but no template is found beside the host, the existing
					// proxy is loaded as it is.
					InitializeMethods(dllPath_Proxy);
					return;
				}
            }
			
			if (compile)
			{
				//Get this dll compile instructions
				string scriptTemplateText = System.IO.File.ReadAllText(tplPath);

				//setup proxy dll
				string scriptText = scriptTemplateText.Replace("%SubassemblyClassName_Proxy%", "小段付盛土4");
				// Placeholders are filled by plain text replacement, so every occurrence in the
				// template is substituted.
				scriptText = scriptText.Replace("%XamlFileName_Proxy%", "232676788d3149ec9f11fe48e5fdbce5");
				scriptText = scriptText.Replace("%Version_Proxy%", "10.3.525.0");

				string[] references = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

				if (File.Exists(dllPath_Proxy))
				{
					// The stale proxy is removed before the compiler writes a new one to the same
					// path.
					File.Delete(dllPath_Proxy);
				}

				CompileCodes(scriptText, references, dllPath_Proxy);
			}

			InitializeMethods(dllPath_Proxy);
		}
			
		private static void InitializeMethods(string dllFile)
		{
			// Any exception is swallowed, so the method fields keep their previous values and
			// later forwarded calls fail at invoke time.
			try
			{
				System.Reflection.Assembly assem = System.Reflection.Assembly.LoadFrom(dllFile);

				// Passing true makes a missing type throw instead of returning null, which the
				// catch then absorbs.
				Type classType = assem.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土4", true);

				_DrawMethod = classType.GetMethod("Draw");
				_GetLogicalNamesMethod = classType.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = classType.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = classType.GetMethod("GetOutputParameters");

				_subassemblyProxy = System.Activator.CreateInstance(classType);
			}
			catch(Exception)
			{
			}
		}
		
		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument asks for debug information.
			System.CodeDom.Compiler.CompilerParameters parameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
			parameters.GenerateExecutable = false;

			using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
			{

				System.CodeDom.Compiler.CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceCodes);

				if (results.Errors.HasErrors)
				{
					// This exception escapes the static constructor, so the class becomes unusable
					// for the rest of the process.
					throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
				}
			}
		}

		/// <summary>
		/// No arguments are passed, and any return value from the proxy is discarded.
		/// </summary>
		public void Draw(){_DrawMethod.Invoke(_subassemblyProxy, null);}

		public void GetLogicalNames(){_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);}

        public void GetOutputParameters(){_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);}

		public void GetInputParameters(){_GetInputParametersMethod.Invoke(_subassemblyProxy, null);}
    }
}
