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

namespace Rhino.PlugIns
{
    public abstract class PlugIn { }
}

namespace Rhino.Input
{
    public static class RhinoGet { }
}

namespace Rhino.Input.Custom
{
    public class GetPoint { }
}

namespace Rhino.Render.ChangeQueue
{
    public abstract class ChangeQueue { }
}
