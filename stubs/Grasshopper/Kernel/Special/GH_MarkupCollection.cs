// Stand-in for Grasshopper's markup collection: polylines in canvas coordinates, turned into a System.Drawing path.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Special
{
    public class GH_MarkupCollection : List<Polyline>
    {
        public GraphicsPath ToGraphicsPath()
        {
            var path = new GraphicsPath();
            foreach (var mark in this.Where(m => m != null && m.Count >= 2))
            {
                path.StartFigure();
                path.AddLines(mark.Select(p => new PointF((float)p.X, (float)p.Y)).ToArray());
            }
            return path;
        }
    }
}
