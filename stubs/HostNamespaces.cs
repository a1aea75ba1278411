// Stand-in for the host CAD program's own libraries, which no registry serves: it declares, empty,
// the two namespaces that a717796a169b4861be4eecaf5b0839d1.cs imports, so that the library builds.
// Nothing in them is called.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
}

namespace Autodesk.AutoCAD.Geometry
{
}
