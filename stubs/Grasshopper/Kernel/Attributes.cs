// Stand-in for Grasshopper's object attributes: layout, painting and mouse responses on the canvas.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        IGH_Attributes GetTopLevel { get; }
        bool IsTopLevel { get; }
        void PerformLayout();
        void ExpireLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        bool IsPickRegion(PointF point);
        bool IsMenuRegion(PointF point);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e);
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>Lets the canvas and the document lay out expired attributes again.</summary>
    internal interface IGH_LayoutRefresh
    {
        void RefreshLayout();
    }

    public abstract class GH_Attributes<T> : IGH_Attributes, IGH_LayoutRefresh where T : IGH_DocumentObject
    {
        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public virtual IGH_Attributes Parent { get; set; }
        public virtual RectangleF Bounds { get; set; }
        public virtual PointF Pivot { get; set; }
        public virtual bool Selected { get; set; }
        public virtual PointF InputGrip => new PointF(Bounds.Left, (Bounds.Top + Bounds.Bottom) / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, (Bounds.Top + Bounds.Bottom) / 2);
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public bool IsTopLevel => Parent == null;
        public virtual bool TooltipEnabled => true;
        public virtual bool AllowMessageBalloon => true;
        public virtual bool HasInputGrip => true;
        public virtual bool HasOutputGrip => true;

        /// <summary>Draws the wires from the sources' output grips to this object's input grip.</summary>
        protected void RenderIncomingWires(GH_Painter painter, System.Collections.Generic.IEnumerable<IGH_Param> sources, GH_ParamWireDisplay style)
        {
            if (style == GH_ParamWireDisplay.hidden) return;
            var colour = style == GH_ParamWireDisplay.faint ? Color.FromArgb(60, 0, 0, 0) : Color.FromArgb(150, 0, 0, 0);
            foreach (var source in sources)
                if (source.Attributes != null) painter.DrawConnection(source.Attributes.OutputGrip, InputGrip, colour);
        }

        private bool _layoutExpired;

        public void PerformLayout()
        {
            _layoutExpired = false;
            Layout();
        }

        /// <summary>Marks the layout as out of date: the canvas lays it out again before it next paints or after a solution.</summary>
        public virtual void ExpireLayout() => _layoutExpired = true;

        void IGH_LayoutRefresh.RefreshLayout()
        {
            if (_layoutExpired) PerformLayout();
        }
        protected virtual void Layout() { }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            ((IGH_LayoutRefresh)this).RefreshLayout();
            Render(canvas, canvas.Graphics, channel);
        }
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual bool IsPickRegion(PointF point) => Bounds.Contains(point);
        public virtual bool IsMenuRegion(PointF point) => Bounds.Contains(point);

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.Kernel.Attributes
{

    /// <summary>Attributes whose bounds the user resizes by dragging their right or bottom border.</summary>
    public abstract class GH_ResizableAttributes<T> : GH_Attributes<T> where T : IGH_DocumentObject
    {
        private PointF _dragStart;
        private RectangleF _boundsAtStart;
        private bool _resizing;

        protected GH_ResizableAttributes(T owner) : base(owner) { }

        protected virtual Size MinimumSize => new Size(10, 10);
        protected virtual Size MaximumSize => new Size(int.MaxValue, int.MaxValue);
        protected virtual Padding SizingBorders => new Padding(5);

        /// <summary>Places the bounds at the pivot, within the minimum and maximum size.</summary>
        protected override void Layout()
        {
            var b = Bounds;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Math.Min(Math.Max(b.Width, MinimumSize.Width), MaximumSize.Width),
                Math.Min(Math.Max(b.Height, MinimumSize.Height), MaximumSize.Height));
        }

        private bool OnSizingBorder(PointF p)
        {
            var b = Bounds;
            return b.Contains(p) && (p.X >= b.Right - SizingBorders.Right || p.Y >= b.Bottom - SizingBorders.Bottom);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left || !OnSizingBorder(e.CanvasLocation)) return base.RespondToMouseDown(sender, e);
            _resizing = true;
            _dragStart = e.CanvasLocation;
            _boundsAtStart = Bounds;
            return GH_ObjectResponse.Capture;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!_resizing) return base.RespondToMouseMove(sender, e);
            Bounds = new RectangleF(_boundsAtStart.X, _boundsAtStart.Y, _boundsAtStart.Width + e.CanvasLocation.X - _dragStart.X,
                _boundsAtStart.Height + e.CanvasLocation.Y - _dragStart.Y);
            PerformLayout();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!_resizing) return base.RespondToMouseUp(sender, e);
            _resizing = false;
            return GH_ObjectResponse.Release;
        }
    }

    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }

        protected override void Layout()
        {
            var width = Math.Max(50, TextRenderer.MeasureText(Owner.NickName ?? "", GH_FontServer.Standard).Width + 10);
            Bounds = new RectangleF(Pivot.X - width / 2f, Pivot.Y - 10, width, 20);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, Owner.NickName))
                capsule.Render(graphics, Selected, Owner.Locked, false);
        }
    }

    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        private readonly IGH_Component _component;

        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { base.Parent = parent; }

        internal GH_LinkedParamAttributes(IGH_Param owner, IGH_Component component) : base(owner) { _component = component; }

        public override IGH_Attributes Parent
        {
            get => _component != null ? _component.Attributes : base.Parent;
            set => base.Parent = value;
        }
    }

    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }

        /// <summary>The component's own box, as this class lays it out; attributes with a layout of their own that
        /// never call the base layout leave it empty, and the base rendering then draws no box over their drawing.</summary>
        protected RectangleF m_innerBounds;

        protected override void Layout()
        {
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            // Bounds equals the inner box here, a fixed 120 wide and 20 per row, with parameter
            // boxes laid inside it. In Grasshopper, the parameter boxes sit beside the inner box,
            // Bounds spans them all, and the box is sized from its content.
            Bounds = m_innerBounds = new RectangleF(Pivot.X, Pivot.Y, 120, rows * 20f);
            LayoutInputParams(Owner, Bounds);
            LayoutOutputParams(Owner, Bounds);
        }

        /// <summary>Stacks the input parameters along the left edge of the box.</summary>
        public static void LayoutInputParams(IGH_Component owner, RectangleF box) => Stack(owner.Params.Input, box.Left, box);

        /// <summary>Stacks the output parameters along the right edge of the box.</summary>
        public static void LayoutOutputParams(IGH_Component owner, RectangleF box) => Stack(owner.Params.Output, box.Right - 40, box);

        private static void Stack(System.Collections.Generic.List<IGH_Param> list, float x, RectangleF box)
        {
            for (int i = 0; i < list.Count; i++)
                list[i].Attributes.Bounds = new RectangleF(x, box.Y + i * box.Height / list.Count, 40, box.Height / list.Count);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects || m_innerBounds.IsEmpty) return;
            var palette = Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? GH_Palette.Error
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
            using (var capsule = GH_Capsule.CreateCapsule(m_innerBounds, palette))
                capsule.Render(graphics, Selected, Owner.Locked, Owner.Hidden);
            var font = GH_FontServer.Standard;
            using (var brush = new SolidBrush(Color.Black))
            using (var center = GH_TextRenderingConstants.CenterCenter)
            {
                foreach (var p in Owner.Params.Input.Concat(Owner.Params.Output))
                    graphics.DrawString(p.NickName ?? "", font, brush, p.Attributes.Bounds.Location);
                graphics.DrawString(Owner.NickName ?? "", font, brush, m_innerBounds, center);
                if (!string.IsNullOrEmpty(Owner.Message))
                    graphics.DrawString(Owner.Message, font, brush, new PointF(m_innerBounds.Left, m_innerBounds.Bottom + 2));
            }
        }
    }
}
