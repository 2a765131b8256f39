// Stand-in for Grasshopper: namespaces that the project imports, each with one type of the real library.
namespace Grasshopper.GUI.Gradient
{
    public class GH_Gradient { }
}

namespace Grasshopper.Kernel.Geometry
{
    public class Node2 { }
}

namespace Grasshopper.Kernel.Parameters.Hints
{
    public class GH_NullHint { }
}

namespace Grasshopper.Kernel.Types.Transforms
{
    public class Translation { }
}
