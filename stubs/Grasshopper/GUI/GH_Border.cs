// Stand-in for Grasshopper's resize borders: the edge and corner regions of an object's bounds, and dragging one of
// them to a new bounds within a minimum and maximum size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
    public enum GH_BorderTopology { undefined, left, top, right, bottom, topleft, topright, bottomleft, bottomright, full }

    public class GH_Border
    {
        public GH_Border(RectangleF region, GH_BorderTopology topology)
        {
            Region = region;
            Topology = topology;
        }

        public RectangleF Region { get; }
        public GH_BorderTopology Topology { get; }

        public bool Contains(PointF point) => Region.Contains(point);

        public Cursor Size_Cursor
        {
            get
            {
                switch (Topology)
                {
                    case GH_BorderTopology.left:
                    case GH_BorderTopology.right: return Cursors.SizeWE;
                    case GH_BorderTopology.top:
                    case GH_BorderTopology.bottom: return Cursors.SizeNS;
                    case GH_BorderTopology.topleft:
                    case GH_BorderTopology.bottomright: return Cursors.SizeNWSE;
                    case GH_BorderTopology.topright:
                    case GH_BorderTopology.bottomleft: return Cursors.SizeNESW;
                    case GH_BorderTopology.full: return Cursors.SizeAll;
                    default: return Cursors.Default;
                }
            }
        }

        /// <summary>The regions of the bounds that resize it, corners first; a zero padding gives no region on that side.</summary>
        public static List<GH_Border> CreateBorders(RectangleF bounds, Padding padding)
        {
            var borders = new List<GH_Border>();
            float l = padding.Left, t = padding.Top, r = padding.Right, b = padding.Bottom;
            if (l > 0 && t > 0) borders.Add(new GH_Border(new RectangleF(bounds.Left, bounds.Top, l, t), GH_BorderTopology.topleft));
            if (r > 0 && t > 0) borders.Add(new GH_Border(new RectangleF(bounds.Right - r, bounds.Top, r, t), GH_BorderTopology.topright));
            if (l > 0 && b > 0) borders.Add(new GH_Border(new RectangleF(bounds.Left, bounds.Bottom - b, l, b), GH_BorderTopology.bottomleft));
            if (r > 0 && b > 0) borders.Add(new GH_Border(new RectangleF(bounds.Right - r, bounds.Bottom - b, r, b), GH_BorderTopology.bottomright));
            if (l > 0) borders.Add(new GH_Border(new RectangleF(bounds.Left, bounds.Top, l, bounds.Height), GH_BorderTopology.left));
            if (t > 0) borders.Add(new GH_Border(new RectangleF(bounds.Left, bounds.Top, bounds.Width, t), GH_BorderTopology.top));
            if (r > 0) borders.Add(new GH_Border(new RectangleF(bounds.Right - r, bounds.Top, r, bounds.Height), GH_BorderTopology.right));
            if (b > 0) borders.Add(new GH_Border(new RectangleF(bounds.Left, bounds.Bottom - b, bounds.Width, b), GH_BorderTopology.bottom));
            return borders;
        }
    }

    /// <summary>A drag of one border: the sides it holds follow the mouse, the others stay.</summary>
    public class GH_ResizeBorder
    {
        private RectangleF _origin;
        private PointF _pivot;
        private PointF _start;
        private Size _minimum;
        private Size _maximum;

        public GH_ResizeBorder(GH_Border border) { Topology = border.Topology; }

        public GH_BorderTopology Topology { get; }

        public void Setup(IGH_Attributes attributes, PointF point, Size minimum, Size maximum)
        {
            _origin = attributes.Bounds;
            _pivot = attributes.Pivot;
            _start = point;
            _minimum = minimum;
            _maximum = maximum;
        }

        public void Solve(PointF point, out RectangleF bounds, out PointF pivot)
        {
            float dx = point.X - _start.X, dy = point.Y - _start.Y;
            float left = _origin.Left, top = _origin.Top, right = _origin.Right, bottom = _origin.Bottom;
            bool l = Topology == GH_BorderTopology.left || Topology == GH_BorderTopology.topleft || Topology == GH_BorderTopology.bottomleft;
            bool r = Topology == GH_BorderTopology.right || Topology == GH_BorderTopology.topright || Topology == GH_BorderTopology.bottomright;
            bool t = Topology == GH_BorderTopology.top || Topology == GH_BorderTopology.topleft || Topology == GH_BorderTopology.topright;
            bool b = Topology == GH_BorderTopology.bottom || Topology == GH_BorderTopology.bottomleft || Topology == GH_BorderTopology.bottomright;
            if (Topology == GH_BorderTopology.full)
            {
                left += dx; right += dx; top += dy; bottom += dy;
            }
            if (l) left = right - Clamp(right - (left + dx), _minimum.Width, _maximum.Width);
            if (r) right = left + Clamp(right + dx - left, _minimum.Width, _maximum.Width);
            if (t) top = bottom - Clamp(bottom - (top + dy), _minimum.Height, _maximum.Height);
            if (b) bottom = top + Clamp(bottom + dy - top, _minimum.Height, _maximum.Height);
            bounds = RectangleF.FromLTRB(left, top, right, bottom);
            pivot = new PointF(_pivot.X + left - _origin.Left, _pivot.Y + top - _origin.Top);
        }

        private static float Clamp(float value, int minimum, int maximum) => Math.Max(minimum, Math.Min(maximum, value));
    }
}
