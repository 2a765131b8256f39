// Stand-in for Grasshopper's material goo and its parameter (the OpenGL shader parameter), holding a Rhino display material.
using System;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Display;

namespace Grasshopper.Kernel.Types
{
    public class GH_Material : GH_Goo<DisplayMaterial>
    {
        public GH_Material() { }
        public GH_Material(DisplayMaterial material) : base(material) { }
        public override string TypeName => "Material";
        public override string TypeDescription => "A display material";
        public override IGH_Goo Duplicate() => new GH_Material(m_value);

        public override string ToString()
        {
            if (m_value == null) return "Null material";
            var d = m_value.Diffuse;
            return string.Format(CultureInfo.InvariantCulture, "Material (diffuse {0},{1},{2},{3}; transparency {4:0.###}; shine {5:0.###})",
                d.A, d.R, d.G, d.B, m_value.Transparency, m_value.Shine);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_OGLShader : GH_PersistentParam<GH_Material>
    {
        public Param_OGLShader() : base("Material", "Mat", "Contains a collection of display materials", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("9c86f2c8-ff5b-4a15-a7ba-3e1e4e4ec9a4");
    }
}
