/*
 * Builds a proxy assembly from a text template, loads it by reflection, and forwards four
 * parameterless calls to one shared instance of the proxy type. The static constructor runs once,
 * before first use. It compiles the proxy DLL when the DLL is missing or older than the template,
 * then caches the proxy's methods and an instance in static fields. Each public method then
 * invokes the matching cached method on that instance.
 */
using System;
using System.Linq;
using Autodesk.SubassemblyComposer.CivilRuntime;
using Autodesk.AutoCAD.Geometry;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Subassembly
{
    class 小段付盛土3
    {
        /// <summary>
        /// Static, so every 小段付盛土3 object forwards to this one proxy instance; it stays null if
        /// loading fails.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        static 小段付盛土3()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The proxy DLL sits beside the executing assembly, while the template is looked up
            // beside the host executable, so the two may be in different folders.
            string dllFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "a717796a169b4861be4eecaf5b0839d1_Proxy.dll");
            string templateFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ProxyDllTemplate.tpl");

            // construct the proxy .dll file with the template if it's not there or out dated
            bool compile = false;
            // If the DLL is missing, compilation is chosen even when the template is also absent;
            // ReadAllText then throws, and the static constructor fails with
            // TypeInitializationException.
            if (!File.Exists(dllFile))
                compile = true;
            else if (File.Exists(templateFile))
            {
                DateTime dllDt = File.GetLastWriteTime(dllFile);
                DateTime templateDt = File.GetLastWriteTime(templateFile);
                // For example, a DLL written before the template was last edited is rebuilt so it
                // picks up the template's changes.
                if( dllDt < templateDt )
                    compile = true;
            }
            else
            {
                // If the proxy dll exists but the template can not be found,
                // the proxy dll can not be compiled and therefore the proxy is ready to use.
                InitializeMethods(dllFile);
                return;
            }

            if (compile)
            {
                // Replace the field in the template with the custom value
                string projectFileContent = File.ReadAllText(templateFile);
                // String.Replace substitutes every occurrence of each placeholder in the template
                // text.
                projectFileContent = projectFileContent.Replace("%SubassemblyClassName_Proxy%", "小段付盛土3");
                projectFileContent = projectFileContent.Replace("%XamlFileName_Proxy%", "a717796a169b4861be4eecaf5b0839d1");
                projectFileContent = projectFileContent.Replace("%Version_Proxy%", "10.4.524.0");
                // Construct the assemblies references
                string[] assembliesReferenced = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // compile the proxy dll builder and build it immediately
                if (File.Exists(dllFile))
                    File.Delete(dllFile);
                // A compile error throws here before InitializeMethods runs, so the type fails to
                // initialize instead of holding half-set fields.
                CompileCodes(projectFileContent, assembliesReferenced, dllFile);
            }

            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                // Any failure while loading, finding the type or creating the instance is
                // swallowed, leaving the fields that were not yet set null, so a later forwarding
                // call throws NullReferenceException.
                Assembly assem = Assembly.LoadFrom(dllFile);
                // find the proxy type
                Type type = assem.GetType("Autodesk.SubassemblyComposer.CivilRuntime.小段付盛土3", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (System.Exception)
            {

            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; with GenerateExecutable false the
            // output is a class library at outputDLLPath.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                if (results.Errors.HasErrors)
                    throw new System.ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
            }

        }

        public void Draw()
        {
            // Passing null as the argument list only matches a parameterless Draw, and any return
            // value is discarded.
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
