using System;
using System.IO;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Diagnostics;

namespace Subassembly
{
    class 小段付盛土2R
    {
        static private object _subassemblyProxy = null;
        static private MethodInfo _DrawMethod = null;
        static private MethodInfo _GetLogicalNamesMethod = null;
        static private MethodInfo _GetInputParametersMethod = null;
        static private MethodInfo _GetOutputParametersMethod = null;

        static 小段付盛土2R()
        {
            //initialization for release in public
            string myFile = Assembly.GetExecutingAssembly().Location;
            string myFolder = Path.GetDirectoryName(myFile);
            string dllFilePath = Path.Combine(myFolder, "8e24cc050fcb48afa5d433ae3e6620a2_Proxy.dll");
            string processFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string tplFile = Path.Combine(processFolder, @"ProxyDllTemplate.tpl");

            bool shouldRebuild = false;
            if (File.Exists(dllFilePath))
            {
                if (File.Exists(tplFile))
                {
                    //Whether to rebuild the proxy dll if the template file has been updated:
                    //Compare the writing time of the Proxy DLL and the template file.
                    DateTime dllDate = File.GetLastWriteTime(dllFilePath);
                    DateTime tplDate = File.GetLastWriteTime(tplFile);
                    if (dllDate < tplDate)
                        shouldRebuild = true;
                }
                else
                {
                    InitializeMethods(dllFilePath);
                    return;
                }
            }
            else
                shouldRebuild = true;

            if (shouldRebuild)
            {
                //Create code
                string template = File.ReadAllText(tplFile);
                string srcCode = template.Replace("%SubassemblyClassName_Proxy%", "小段付盛土2R")
                    .Replace("%XamlFileName_Proxy%", "8e24cc050fcb48afa5d433ae3e6620a2")
                    .Replace("%Version_Proxy%", "10.4.524.0");
                string[] assembliesReferenced = new string[] { "System.Windows.Forms.dll" , "Microsoft.CSharp.dll" , "System.dll" };

                //Compile dll
                if (File.Exists(dllFilePath))
                    File.Delete(dllFilePath);
                CompileCodes(srcCode, assembliesReferenced, dllFilePath);
            }

            InitializeMethods(dllFilePath);
        }


        static void InitializeMethods(string dllFile)
        {
            try
            {
                //Instantiate the subassembly implementation class
                Assembly asm = Assembly.LoadFrom(dllFile);
                Type proxyClass = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土2R", true);

                _DrawMethod = proxyClass.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyClass.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyClass.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyClass.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyClass);
            }
            catch(Exception ex)
            {
#if DEBUG
                Debug.WriteLine(ex.ToString());
#endif
            }
        }

        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            //Compile the assembly
            CompilerParameters options = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            options.GenerateExecutable = false;

            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(options, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    throw new System.ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }
        }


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
