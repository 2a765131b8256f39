// Stand-in for Grasshopper's markup (canvas sketch): polylines in canvas coordinates drawn with a colour, width and dash pattern.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Special
{
    public enum GH_MarkupDashPattern { Solid, Dot, Dash, DashDot, DoubleDash }

    public class GH_MarkupProperties
    {
        public Color Colour { get; set; } = Color.Black;
        public GH_MarkupDashPattern Pattern { get; set; } = GH_MarkupDashPattern.Solid;
        public float Width { get; set; } = 1f;

        /// <summary>A pen drawing with these properties.</summary>
        public Pen CreatePen()
        {
            var pen = new Pen(Colour, Width) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
            switch (Pattern)
            {
                case GH_MarkupDashPattern.Dot: pen.DashStyle = DashStyle.Dot; break;
                case GH_MarkupDashPattern.Dash: pen.DashPattern = new[] { 2.0f, 1.5f }; break;
                case GH_MarkupDashPattern.DashDot: pen.DashPattern = new[] { 2.0f, 1.0f, 1.0f, 1.0f }; break;
                case GH_MarkupDashPattern.DoubleDash: pen.DashPattern = new[] { 2.0f, 1.0f, 2.0f, 4.0f }; break;
            }
            return pen;
        }
    }

    public class GH_Markup : GH_DocumentObject
    {
        public GH_Markup() : base("Markup", "Markup", "A canvas sketch", "Params", "Util") { }

        public override Guid ComponentGuid => new Guid("2a8ac1b0-3b1a-4b4a-8d63-54e8f3c3c4a1");
        public GH_MarkupCollection Marks { get; } = new GH_MarkupCollection();

        /// <summary>Lays the attributes out again around the marks.</summary>
        public void UpdateAttributeData() => Attributes.ExpireLayout();

        public override void CreateAttributes() => m_attributes = new GH_MarkupAttributes(this);
    }

    public class GH_MarkupAttributes : GH_Attributes<GH_Markup>
    {
        public GH_MarkupAttributes(GH_Markup owner) : base(owner) { }

        public GH_MarkupProperties Properties { get; set; } = new GH_MarkupProperties();

        public override RectangleF Bounds
        {
            get
            {
                using (var path = Owner.Marks.ToGraphicsPath())
                    return path.PointCount == 0 ? new RectangleF(Pivot, SizeF.Empty) : path.GetBounds();
            }
            set { }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects || graphics == null) return;
            using (var path = Owner.Marks.ToGraphicsPath())
            using (var pen = Properties.CreatePen())
                if (path.PointCount > 0) graphics.DrawPath(pen, path);
        }
    }
}
