// Stand-in for the host CAD program, which is not rebuilt here. It does the host's part only:
// loads the subassembly library from the path given first, creates each named class by name and
// calls its four methods. Errors are not caught, so they end the run with the runtime's report.
using System;
using System.Reflection;

namespace Host
{
    static class Program
    {
        static void Main(string[] args)
        {
            Assembly library = Assembly.LoadFrom(args[0]);
            for (int i = 1; i < args.Length; i++)
            {
                object subassembly = library.CreateInstance("Subassembly." + args[i]);
                foreach (string method in new[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" })
                    subassembly.GetType().GetMethod(method).Invoke(subassembly, null);
            }
        }
    }
}
