/*
 * Draws a resizable canvas shape for SimpleShapeComponent: a rectangle, an ellipse, a regular
 * polygon, or a custom GraphicsPath fitted into the current bounds. Render works in the Wires
 * channel and stacks shadow, fill, selection highlight, border, centred text and an optional
 * dashed bounds box. It asks GetPathToRender for a fresh path at each inflation it needs.
 * Rotation, colours, thickness and flags are read from the owner on every draw, so changing them
 * only needs a redraw.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;

namespace NorriNex
{
    public class SimpleShapeAttributes : ProportionalResizableAttributes<SimpleShapeComponent>
    {
        /// <summary>
        /// Starts at 100×100 canvas units. MinimumSize and SizingBorders below feed the resizing
        /// logic of the base class.
        /// </summary>
        public SimpleShapeAttributes(SimpleShapeComponent owner) : base(owner) { Bounds = new RectangleF(0, 0, 100, 100); }
        protected override Size MinimumSize => new Size(20, 20);
        protected override Padding SizingBorders => new Padding(6);
        public override bool TooltipEnabled => false; // Hide tooltip to avoid interference

        public override RectangleF Bounds
        {
            get => base.Bounds;
            set
            {
                base.Bounds = value;
                // For custom shapes the pivot follows the top-left corner whenever the bounds
                // change.
                if (Owner.CurrentShape == ShapeType.Custom) Pivot = value.Location; // Automatic pivot move
            }
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Main layer
            if (channel == GH_CanvasChannel.Wires)
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // 1. Shadow
                using (var path = GetPathToRender(0)) // No expansion
                {
                    // Without a base path nothing at all is drawn, not even the border, text or
                    // bounds box.
                    if (path == null) return;
                    // Winding fill keeps self-overlapping custom outlines filled solid instead of
                    // leaving alternate areas empty.
                    path.FillMode = System.Drawing.Drawing2D.FillMode.Winding;

                    if (Owner.EnableShadow && Owner.ShadowOpacity > 0)
                    {
                        using (var shadowPath = (System.Drawing.Drawing2D.GraphicsPath)path.Clone())
                        using (var matrix = new System.Drawing.Drawing2D.Matrix())
                        {
                            matrix.Translate(Owner.ShadowOffsetX, Owner.ShadowOffsetY);
                            shadowPath.Transform(matrix);

                            // ShadowOpacity becomes the alpha of a black brush, so Color.FromArgb
                            // needs it between 0 and 255. The shadow is a copy of the shape
                            // shifted by the two offsets.
                            using (var shadowBrush = new SolidBrush(Color.FromArgb(Owner.ShadowOpacity, Color.Black)))
                            {
                                graphics.FillPath(shadowBrush, shadowPath);
                            }
                        }
                    }

                    // Fill color
                    if (Owner.FillColor.A > 0)
                    {
                        // Skipped entirely for a fully transparent fill colour.
                        using (var brush = new SolidBrush(Owner.FillColor))
                        {
                            graphics.FillPath(brush, path);
                        }
                    }
                }

                // Highlight layer
                using (var path = GetPathToRender(Owner.BorderThickness + 0.75f))
                {
                    // The highlight outline sits 0.75 units beyond the border's outer edge, so the
                    // blue selection line stays clear of the border.
                    if (path != null && Selected)
                    {
                        using (var pen = new Pen(Color.FromArgb(180, 0, 120, 215), 1.5f))
                        {
                            pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Outset;
                            graphics.DrawPath(pen, path);
                        }
                    }
                }
                // Inflating by half the thickness pushes the stroke outward so the border
                // surrounds the fill rather than covering its edge.
                using (var path = GetPathToRender(Owner.BorderThickness / 2))
                {
                    if (path != null && Owner.BorderThickness > 0)
                    {
                        using (var pen = new Pen(Owner.BorderColor, Owner.BorderThickness))
                        {
                            pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Outset;
                            graphics.DrawPath(pen, path);
                        }
                    }
                    // Text rendering
                    if (Owner.ShowText)
                    {
                        using (var brush = new SolidBrush(GetContrastingTextColor(Owner.FillColor)))
                        using (var format = new StringFormat
                        {
                            Alignment = StringAlignment.Center,
                            LineAlignment = StringAlignment.Center
                        })
                        {
                            // Text is laid out in the unrotated Bounds, so it stays horizontal
                            // even when the shape is rotated.
                            graphics.DrawString(Owner.NickName, GH_FontServer.Standard, brush, Bounds, format);
                        }
                    }
                }

                // Layer bounding box
                if (Owner.ShowBoundsRectangle)
                {
                    // Red box dashed 3 on and 3 off, grown by half a unit and rounded to whole
                    // pixels, showing the raw layout bounds.
                    using (var pen = new Pen(Color.Red))
                    {
                        pen.DashPattern = new float[] { 3, 3 };
                        var bounds = Bounds;
                        bounds.Inflate(0.5f, 0.5f);
                        graphics.DrawRectangle(pen, Rectangle.Round(bounds));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new path on each call, which the caller disposes. Returns null when the
        /// inflated bounds or the custom path have no area, or when the shape type has no drawing.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath GetPathToRender(float inflate)
        {
            // Add exclusivity mechanism check
            if (Owner.CurrentShape == ShapeType.Custom && Owner.CustomPath != null)
            {
                // 原始自定形状逻辑
                var bounds = Bounds;
                bounds.Inflate(inflate, inflate);
                if (bounds.Width <= 0 || bounds.Height <= 0) return null;

                // Cloning keeps the owner's CustomPath unchanged by the transforms below.
                var customPath = (System.Drawing.Drawing2D.GraphicsPath)Owner.CustomPath.Clone();
                var origBounds = customPath.GetBounds();
                if (origBounds.Width < 1e-6 || origBounds.Height < 1e-6) return null;

                // Scale factors fit the path into the inflated bounds. A 20×10 path in 100×50
                // bounds gets 5 and 5.
                double scaleX = bounds.Width / origBounds.Width;
                double scaleY = bounds.Height / origBounds.Height;

                using (var matrix = new System.Drawing.Drawing2D.Matrix())
                {
                    // Steps are applied in order: scale, then rotate about the origin, then move
                    // the origin to the bounds centre. The path's own origin therefore ends up at
                    // that centre.
                    matrix.Scale((float)scaleX, (float)scaleY);
                    if (Math.Abs(Owner.Rotation) > 1e-6)
                        matrix.Rotate(Owner.Rotation, System.Drawing.Drawing2D.MatrixOrder.Append);

                    PointF center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                    matrix.Translate(center.X, center.Y, System.Drawing.Drawing2D.MatrixOrder.Append);
                    customPath.Transform(matrix);
                }
                return customPath;
            }
            else
            {
                // 基础形状逻辑
                var path = new System.Drawing.Drawing2D.GraphicsPath();
                var bounds = Bounds;
                bounds.Inflate(inflate, inflate);
                if (bounds.Width <= 0 || bounds.Height <= 0) return null;

                switch (Owner.CurrentShape)
                {
                    case ShapeType.Rectangle:
                        path.AddRectangle(bounds);
                        break;
                    case ShapeType.Ellipse:
                        path.AddEllipse(bounds);
                        break;
                    case ShapeType.Polygon:
                        path.AddPolygon(GetPolygonPointsForDrawing(bounds, Owner.PolygonSides));
                        break;
                    // Also reached for Custom when CustomPath is null.
                    default: return null;
                }

                // Rotation is in degrees about the bounds centre. Values within 1e-6 of zero skip
                // the matrix.
                if (Math.Abs(Owner.Rotation) > 1e-6)
                {
                    using (var matrix = new System.Drawing.Drawing2D.Matrix())
                    {
                        var center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                        matrix.RotateAt(Owner.Rotation, center);
                        path.Transform(matrix);
                    }
                }
                return path;
            }
        }
        private PointF[] GetPolygonPointsForDrawing(RectangleF bounds, int sides)
        {
            // Fewer than three sides gives an empty point array.
            if (sides < 3) return new PointF[0];

            var center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            float radiusX = bounds.Width / 2;
            float radiusY = bounds.Height / 2;

            var points = new PointF[sides];
            double angleStep = 2 * Math.PI / sides;

            for (int i = 0; i < sides; i++)
            {
                // Starting at -π/2 puts the first vertex at the top, since canvas Y grows
                // downward. Bounds 0,0,100,100 with 4 sides give (50,0), (100,50), (50,100),
                // (0,50).
                double angle = i * angleStep - Math.PI / 2;
                points[i] = new PointF(
                    center.X + radiusX * (float)Math.Cos(angle),
                    center.Y + radiusY * (float)Math.Sin(angle));
            }
            return points;
        }

        // Text color contrast
        private Color GetContrastingTextColor(Color background)
        {
            // Weighted luma with alpha ignored. Pure red gives 0.299 and so white text; yellow
            // gives 0.886 and so black text.
            double luminance = (0.299 * background.R + 0.587 * background.G + 0.114 * background.B) / 255;
            return luminance > 0.5 ? Color.Black : Color.White;
        }
    }
}
