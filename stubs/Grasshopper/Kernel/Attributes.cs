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
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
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
        public virtual bool HasInputGrip => true;
        public virtual bool HasOutputGrip => true;
        public virtual bool TooltipEnabled => true;
        public virtual bool AllowMessageBalloon => true;

        public void PerformLayout() => Layout();
        public virtual void ExpireLayout() { }
        protected virtual void Layout() { }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);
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

        protected override void Layout()
        {
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            int rows = Math.Max(1, Math.Max(inputs.Count, outputs.Count));
            float width = 120, height = rows * 20f;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, height);
            for (int i = 0; i < inputs.Count; i++)
                inputs[i].Attributes.Bounds = new RectangleF(Pivot.X, Pivot.Y + i * height / inputs.Count, 40, height / inputs.Count);
            for (int i = 0; i < outputs.Count; i++)
                outputs[i].Attributes.Bounds = new RectangleF(Pivot.X + width - 40, Pivot.Y + i * height / outputs.Count, 40, height / outputs.Count);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            var palette = Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? GH_Palette.Error
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, palette))
                capsule.Render(graphics, Selected, Owner.Locked, Owner.Hidden);
            var font = GH_FontServer.Standard;
            using (var brush = new SolidBrush(Color.Black))
            {
                foreach (var p in Owner.Params.Input.Concat(Owner.Params.Output))
                    graphics.DrawString(p.NickName ?? "", font, brush, p.Attributes.Bounds.Location);
                var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                graphics.DrawString(Owner.NickName ?? "", font, brush, Bounds, center);
                if (!string.IsNullOrEmpty(Owner.Message))
                    graphics.DrawString(Owner.Message, font, brush, new PointF(Bounds.Left, Bounds.Bottom + 2));
            }
        }
    }
}
