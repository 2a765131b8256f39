// Stand-in for RhinoCommon: namespaces that the project imports, each with one type of the real library.
namespace Rhino.UI
{
    public static class Dialogs { }
}

namespace Rhino.UI.Gumball
{
    public class GumballObject { }
}

namespace Rhino.Geometry.Intersect
{
    public class MeshClash { }
}
