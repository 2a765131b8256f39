/*
 * Lets a Grasshopper object's box be resized by dragging its edges, and holding Shift keeps the
 * width-to-height ratio the box had when the drag began. A left press inside one of the
 * SizingBorders strips stores a GH_ResizeBorder, remembers the starting bounds and captures the
 * mouse. Later moves with the left button solve new bounds from it and, on the first move only,
 * record one undo event. Mouse up drops the stored border and releases the capture. Subclasses
 * supply the minimum size and border widths, and may lower the maximum size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace NorriNex
{
    public abstract class ProportionalResizableAttributes<T> : GH_Attributes<T> where T : IGH_DocumentObject
    {
        // Resizing properties
        private GH_ResizeBorder m_resize_data;
        /// <summary>
        /// Set on the first move of a drag so each resize adds a single undo record; cleared on
        /// every mouse up.
        /// </summary>
        private bool m_resize_undo;
        /// <summary>
        /// Bounds at mouse down; the Shift ratio and center are taken from here, not from the
        /// bounds being changed during the drag.
        /// </summary>
        private RectangleF m_resize_origin;

        protected abstract Size MinimumSize { get; }
        protected abstract Padding SizingBorders { get; }
        /// <summary>
        /// Defaults to no practical upper limit on either side.
        /// </summary>
        protected virtual Size MaximumSize => new Size(int.MaxValue, int.MaxValue);

        protected ProportionalResizableAttributes(T owner) : base(owner)
        {
            m_resize_undo = false;
        }

        protected override void Layout()
        {
            // Keeps the current size and only moves the box so its corner sits at Pivot.
            Bounds = new RectangleF(Pivot, Bounds.Size);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Borders are rebuilt from the current bounds on each event, so they follow any
                // earlier resize.
                List<GH_Border> borders = GH_Border.CreateBorders(Bounds, SizingBorders);
                foreach (GH_Border border in borders)
                {
                    if (border.Contains(e.CanvasLocation))
                    {
                        m_resize_data = new GH_ResizeBorder(border);
                        m_resize_data.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
                        m_resize_origin = Bounds;
                        // Capture sends the following move and up events here until Release is
                        // returned at mouse up.
                        return GH_ObjectResponse.Capture;
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.None)
            {
                List<GH_Border> borders = GH_Border.CreateBorders(Bounds, SizingBorders);
                foreach (GH_Border border in borders)
                {
                    if (border.Contains(e.CanvasLocation))
                    {
                        // The cursor is set for any border hit, but the event is only consumed for
                        // a border with a defined topology; otherwise later borders are still
                        // checked.
                        sender.Cursor = border.Size_Cursor;
                        if (border.Topology != GH_BorderTopology.undefined)
                            return GH_ObjectResponse.Handled;
                    }
                }
            }

            if (e.Button == MouseButtons.Left && m_resize_data != null)
            {
                if (!m_resize_undo)
                {
                    // The undo event is recorded before Bounds is changed below, so it holds the
                    // layout from before the drag.
                    m_resize_undo = true;
                    Owner.OnPingDocument()?.UndoUtil.RecordLayoutEvent($"Resize {Owner.Name}", Owner);
                }

                // First, get the new bounds and pivot from resize data.
                m_resize_data.Solve(e.CanvasLocation, out RectangleF bounds, out PointF pivot);

                // --- Aspect Ratio Locking Logic ---
                if (Control.ModifierKeys == Keys.Shift && m_resize_origin.Width > 0 && m_resize_origin.Height > 0)
                {
                    // Calculate the center of the original node.
                    PointF center = new PointF(m_resize_origin.X + m_resize_origin.Width / 2, m_resize_origin.Y + m_resize_origin.Height / 2);

                    // Calculate the original aspect ratio.
                    float originalAspectRatio = m_resize_origin.Width / m_resize_origin.Height;

                    // Ratio locking needs Shift alone, since ModifierKeys must equal Shift
                    // exactly. Example: an origin of 200 by 100 gives ratio 2; dragging the right
                    // edge to width 300 gives height 150, and the box is re-centered on the
                    // original center, growing on both sides.
                    switch (m_resize_data.Topology)
                    {
                        case GH_BorderTopology.left:
                        case GH_BorderTopology.right:
                        case GH_BorderTopology.topleft:
                        case GH_BorderTopology.topright:
                        case GH_BorderTopology.bottomleft:
                        case GH_BorderTopology.bottomright:
                        case GH_BorderTopology.full:
                            // Use the width to calculate the height.
                            bounds.Height = bounds.Width / originalAspectRatio;
                            break;

                        // Use the height to calculate the width.
                        case GH_BorderTopology.bottom:
                        case GH_BorderTopology.top:
                            // Top and bottom drags keep the solved height and derive the width
                            // from it, e.g. height 120 at ratio 2 gives width 240.
                            bounds.Width = bounds.Height * originalAspectRatio;
                            break;
                    }
                    // Recalculate the bounds based on the new adjusted width/height and the center.
                    float newX = center.X - bounds.Width / 2;
                    float newY = center.Y - bounds.Height / 2;
                    bounds = new RectangleF(newX, newY, bounds.Width, bounds.Height);
                }
                // --- End of Aspect Ratio Locking Logic ---

                this.Pivot = pivot;
                Bounds = bounds;
                ExpireLayout();
                // Refresh redraws the canvas so the new size shows while dragging.
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Cleared even when no resize was in progress, so the next drag always records its own
            // undo event.
            m_resize_undo = false;
            if (m_resize_data != null)
            {
                m_resize_data = null;
                // Release ends the capture taken at mouse down.
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }
    }
}
