// Stand-in for the host CAD program's own libraries, which no registry serves: it declares, empty,
// the two namespaces that 001_Subassembly imports, so that the library builds. Nothing in them is
// called.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
}

namespace Autodesk.AutoCAD.Geometry
{
}
