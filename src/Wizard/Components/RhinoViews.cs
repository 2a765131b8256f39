/*
 * A Grasshopper component with no inputs lets the user pick one of the active Rhino document's
 * views from a custom-drawn list, then outputs either the view's name or its main viewport wrapped
 * in a GH_ObjectWrapper. The component holds all the state: the view names, the selected index,
 * the expanded flag and the output mode. The attributes class reads that state to lay out and
 * paint a title bar, an expand triangle, an output-mode box and a radio list, and it turns left
 * clicks into calls back on the component. Layout must run before Render and the mouse handlers,
 * because both use the rectangles Layout caches. The view list is rebuilt from the document only
 * when a file is opened, at construction, or when the user double-clicks the title.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using GH_IO.Serialization;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;

namespace NorriNex
{
    /// <summary>
    /// Holds the selection state; the list is never refreshed automatically during solving.
    /// </summary>
    public class RhinoViewSelectorComponent : GH_Component
    {
        /// <summary>
        /// Filled only by UpdateViewList, and in document view order; SelectedIndex and the
        /// attributes' item rectangles are positions in this list.
        /// </summary>
        public List<string> ViewNames { get; private set; } = new List<string>();
        /// <summary>
        /// -1 means nothing is selected, and SolveInstance then only adds a warning.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
        public bool IsExpanded { get; private set; } = true;
        public bool OutputAsViewportObject { get; set; } = false;

        public RhinoViewSelectorComponent()
            : base("View Selector", "View Selector",
                  "Select a Rhino view. Outputs the view name or the viewport object itself.",
                  "Wizard", "B | Extra")
        {
            // Attributes may not exist yet at this point, which is why UpdateViewList uses a
            // null-conditional call on them.
            UpdateViewList();
        }

        public override Guid ComponentGuid => new Guid("7EBE6795-777E-4973-8B0F-B28410FDD976");
        public override GH_Exposure Exposure => GH_Exposure.septenary;
        protected override Bitmap Icon => Properties.Resources.wviews;
        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        public override void CreateAttributes()
        {
            // Replaces the default component drawing with the custom list layout.
            m_attributes = new RhinoViewSelectorAttributes(this);
        }

        public void ToggleExpandedState()
        {
            IsExpanded = !IsExpanded;
            // Expiring the layout makes Layout recompute the height with or without the item rows.
            Attributes.ExpireLayout();
            ExpireSolution(true);
        }

        public void ToggleOutputMode()
        {
            // The undo record is taken before the flag flips, so undo restores the previous mode.
            RecordUndoEvent("Toggle Output Mode");
            OutputAsViewportObject = !OutputAsViewportObject;
            ExpireSolution(true);
        }

        public void UpdateViewList()
        {
            // The selected name is captured before the list is cleared, so the selection follows
            // the view by name if the order changes. For example, with [Top, Front, Perspective]
            // and index 2, a new list of [Top, Perspective] gives index 1.
            string selectedName = (SelectedIndex >= 0 && SelectedIndex < ViewNames.Count) ? ViewNames[SelectedIndex] : null;
            ViewNames.Clear();
            // In RhinoCommon the arguments include standard views and exclude page (layout) views;
            // with no active document the result is null.
            RhinoView[] views = RhinoDoc.ActiveDoc?.Views.GetViewList(true, false);

            // Only proceed if views is not null
            if (views != null)
            {
                ViewNames.AddRange(views.Select(v => v.ActiveViewport.Name));
            }
            // else: List remains empty if no document is active

            if (!string.IsNullOrEmpty(selectedName))
            {
                // IndexOf gives -1 when the remembered view is gone, which lets the next check
                // fall back to the first view.
                SelectedIndex = ViewNames.IndexOf(selectedName);
            }
            // An empty list leaves the index at -1. An index that was already out of range, and so
            // yielded no name, is left unchanged.
            if (SelectedIndex < 0 && ViewNames.Any())
            {
                SelectedIndex = 0;
            }
            // Attributes can be null when this is called from the constructor.
            Attributes?.ExpireLayout();
            ExpireSolution(true);
        }

        /// <summary>
        /// Only the three settings are stored; view names are rebuilt from the open document on
        /// Read.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("IsExpanded", IsExpanded);
            writer.SetInt32("SelectedIndex", SelectedIndex);
            writer.SetBoolean("OutputAsViewportObject", OutputAsViewportObject);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            IsExpanded = reader.GetBoolean("IsExpanded");
            // The stored index is read against the list the constructor built. UpdateViewList then
            // takes the name at that position and tracks it.
            SelectedIndex = reader.GetInt32("SelectedIndex");
            bool temp = false;
            // TryGetBoolean lets files written without this key keep the default of false.
            if (reader.TryGetBoolean("OutputAsViewportObject", ref temp))
            {
                OutputAsViewportObject = temp;
            }
            UpdateViewList();
            return base.Read(reader);
        }

        /// <summary>
        /// There are no inputs; the choices come from the Rhino document itself.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("View", "V", "The selected Rhino view name or viewport object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Covers both an empty list and a stale index.
            if (SelectedIndex < 0 || SelectedIndex >= ViewNames.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No view selected.");
                return;
            }

            string selectedViewName = ViewNames[SelectedIndex];

            if (OutputAsViewportObject)
            {
                // The view is looked up by name, case-insensitively, because only names are kept
                // between refreshes.
                RhinoView viewObject = RhinoDoc.ActiveDoc.Views.Find(selectedViewName, false);
                if (viewObject != null)
                {
                    // The viewport is wrapped generically, so downstream components receive the
                    // RhinoViewport object rather than a string.
                    DA.SetData(0, new GH_ObjectWrapper(viewObject.MainViewport));
                }
                else
                {
                    // The view may have been closed or renamed since the list was last rebuilt;
                    // double-clicking the title refreshes the list.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "View '" + selectedViewName + "' no longer exists.");
                }
            }
            else
            {
                DA.SetData(0, selectedViewName);
            }
        }
    }

    /// <summary>
    /// Draws the selector and handles its clicks. Every rectangle here is recomputed by Layout from
    /// the owner's current state.
    /// </summary>
    public class RhinoViewSelectorAttributes : GH_ComponentAttributes
    {
        #region Constants
        /// <summary>
        /// All sizes are in canvas units.
        /// </summary>
        private const int TITLE_HEIGHT = 24;
        private const int ITEM_HEIGHT = 22;
        private const int PADDING = 4;
        private const int EXPAND_BUTTON_SIZE = 12;
        private const int RADIO_BUTTON_SIZE = 12;
        private const int CHECKBOX_SIZE = 12;
        #endregion

        #region Geometry & Layout
        /// <summary>
        /// These are set in Layout and read by Render and the mouse handlers.
        /// </summary>
        private RectangleF _titleBounds;
        private RectangleF _itemsAreaBounds;
        private RectangleF _expandButtonBounds;
        private RectangleF _outputModeCheckBoxBounds;

        // Helper property to safely access the owner component and avoid naming conflict.
        private RhinoViewSelectorComponent OwnerComponent => (RhinoViewSelectorComponent)base.Owner;
        /// <summary>
        /// These two lists run in parallel with ViewNames, one entry per name. They are left empty
        /// when the list is collapsed, so clicks cannot select hidden items.
        /// </summary>
        private readonly List<RectangleF> _itemBounds = new List<RectangleF>();
        private readonly List<RectangleF> _itemRadioBounds = new List<RectangleF>();
        #endregion

        public RhinoViewSelectorAttributes(RhinoViewSelectorComponent owner) : base(owner) { }

        #region Overrides & Properties
        public override bool IsMenuRegion(PointF point) { return false; } // Disable right-click menu

        public override bool TooltipEnabled => false; // Disable tooltips
        public override bool AllowMessageBalloon => false; // Disable message balloons

        protected override void Layout()
        {
            // Rounds the pivot to whole units so the edges are drawn crisply.
            Pivot = GH_Convert.ToPoint(Pivot); // Ensure geometric exactness

            // 1. Calculate required width using actual font metrics
            float desiredWidth;
            // A 1x1 bitmap supplies a Graphics for measuring text outside of painting.
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            {
                Font titleFont = GH_FontServer.Standard;

                // Measure title width dynamically
                string titleText = $"{Owner.NickName} ({OwnerComponent.ViewNames.Count})";
                float titleContentWidth = g.MeasureString(titleText, titleFont).Width;

                // Title needs: Expand button + Output checkbox + Text + Padding
                float titleMinWidth = titleContentWidth + EXPAND_BUTTON_SIZE + CHECKBOX_SIZE + 20;

                // Item list width
                float maxItemWidth = 0;
                if (OwnerComponent.IsExpanded && OwnerComponent.ViewNames.Any())
                {
                    // Widest view name
                    maxItemWidth = OwnerComponent.ViewNames.Max(item => g.MeasureString(item, titleFont).Width);
                }

                // Take the greater of title or items
                desiredWidth = Math.Max(titleMinWidth, maxItemWidth + RADIO_BUTTON_SIZE + 16);
            }

            // A fixed floor keeps the body from collapsing to a sliver for short names.
            float width = Math.Max(160, desiredWidth);

            // 2. Calculate Height
            int height = TITLE_HEIGHT;
            if (OwnerComponent.IsExpanded && OwnerComponent.ViewNames.Any())
            {
                // For example, three views give 24 + 3 × 22 + 4 = 94.
                height += ITEM_HEIGHT * OwnerComponent.ViewNames.Count + PADDING;
            }

            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, height);

            // 3. Geometry calculations

            // Title Area (Top strip)
            _titleBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, TITLE_HEIGHT);

            // Controls Centering
            // Calculate vertical center for the title bar
            float titleCenterY = _titleBounds.Y + (_titleBounds.Height - EXPAND_BUTTON_SIZE) / 2f;

            // Expand Button (Top Left)
            _expandButtonBounds = new RectangleF(Bounds.X + PADDING, titleCenterY, EXPAND_BUTTON_SIZE, EXPAND_BUTTON_SIZE);

            // Output Mode Checkbox (Right next to Expand)
            _outputModeCheckBoxBounds = new RectangleF(_expandButtonBounds.Right + PADDING, titleCenterY, CHECKBOX_SIZE, CHECKBOX_SIZE);

            // Items Calculation
            _itemBounds.Clear();
            _itemRadioBounds.Clear();

            if (OwnerComponent.IsExpanded && OwnerComponent.ViewNames.Any())
            {
                // List area below title
                _itemsAreaBounds = new RectangleF(Bounds.X, Bounds.Y + TITLE_HEIGHT, Bounds.Width, Bounds.Height - TITLE_HEIGHT);

                // The 2-unit gap is absorbed by the extra PADDING added to the height.
                float currentY = _itemsAreaBounds.Top + 2; // Tiny gap after title

                for (int i = 0; i < OwnerComponent.ViewNames.Count; i++)
                {
                    var itemRect = new RectangleF(Bounds.Left, currentY, Bounds.Width, ITEM_HEIGHT);
                    _itemBounds.Add(itemRect);

                    // Radio button centered vertically in item
                    _itemRadioBounds.Add(new RectangleF(itemRect.X + PADDING * 2, itemRect.Y + (ITEM_HEIGHT - RADIO_BUTTON_SIZE) / 2f, RADIO_BUTTON_SIZE, RADIO_BUTTON_SIZE));

                    currentY += ITEM_HEIGHT;
                }
            }

            // This must follow the Bounds assignment, because the grip is placed on its right
            // edge.
            LayoutOutputParams(Owner, Bounds);
        }

        /// <summary>
        /// Positions the output anchor point directly.
        /// </summary>
        private void LayoutOutputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Output.Count == 0) return;

            IGH_Param param = owner.Params.Output[0];
            var attribs = param.Attributes;

            // Anchor: Right edge, vertically centered in title
            attribs.Pivot = new PointF(bounds.Right, bounds.Y + TITLE_HEIGHT / 2f);

            // Small bounds around the anchor
            attribs.Bounds = new RectangleF(attribs.Pivot.X - 2, attribs.Pivot.Y - 2, 4, 4);
        }

        public override PointF OutputGrip
        {
            get
            {
                // Returning the parameter's pivot makes wires attach at the point Layout chose.
                if (Owner.Params.Output.Count > 0)
                    return Owner.Params.Output[0].Attributes.Pivot;

                return base.OutputGrip;
            }
        }

        /// <summary>
        /// Builds the outline from four quarter arcs, clockwise from the top-left corner. A radius
        /// of zero or less yields a plain rectangle. The caller disposes the path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            if (radius <= 0) { path.AddRectangle(rect); return path; }
            float diameter = radius * 2;
            RectangleF arc = new RectangleF(rect.Location, new SizeF(diameter, diameter));
            path.AddArc(arc, 180, 90); arc.X = rect.Right - diameter; path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - diameter; path.AddArc(arc, 0, 90); arc.X = rect.Left; path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            // Wires and other channels keep the base behaviour; only the body is custom-drawn.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, g, channel);
                return;
            }

            // Draw the component body
            var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, 4, 0);
            capsule.AddOutputGrip(OutputGrip);
            capsule.Render(g, Color.Transparent);
            capsule.Dispose();

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Blue marks the component as selected on the canvas; otherwise the border is grey.
            Color borderColor = Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180);

            // Background gradient
            using (var brush = new LinearGradientBrush(Bounds, Color.FromArgb(248, 248, 248), Color.FromArgb(238, 238, 238), LinearGradientMode.Vertical))
            using (var path = GetRoundedRect(Bounds, 4))
            using (var pen = new Pen(borderColor, 1))
            {
                g.FillPath(brush, path);
                g.DrawPath(pen, path);
            }

            RenderTitle(g);

            if (OwnerComponent.IsExpanded)
            {
                // Separator line
                g.DrawLine(Pens.Gray, Bounds.Left + 2, _titleBounds.Bottom, Bounds.Right - 2, _titleBounds.Bottom);

                if (OwnerComponent.ViewNames.Any())
                {
                    RenderItems(g);
                }
                else
                {
                    var messageRect = new RectangleF(Bounds.X, Bounds.Y + TITLE_HEIGHT, Bounds.Width, Bounds.Height - TITLE_HEIGHT);
                    g.DrawString("No views found.", GH_FontServer.Standard, Brushes.Gray, messageRect, GH_TextRenderingConstants.CenterCenter);
                }
            }

            // Draw Output Parameters (connectors) so wires have a visual destination
            if (Owner.Params.Output.Any())
                Owner.Params.Output[0].Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
        }

        private void RenderTitle(Graphics g)
        {
            // 1. Draw expand/collapse triangle
            using (var brush = new SolidBrush(Color.Black))
            {
                PointF[] arrow;
                // A downward triangle means expanded and a right-pointing one means collapsed,
                // drawn inside the same 12 × 12 box.
                if (OwnerComponent.IsExpanded)
                {
                    // Down indicator
                    arrow = new[] {
                        new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top),
                        new PointF(_expandButtonBounds.Right, _expandButtonBounds.Top),
                        new PointF(_expandButtonBounds.X + _expandButtonBounds.Width / 2f, _expandButtonBounds.Bottom)
                    };
                }
                else
                {
                    // Right indicator
                    arrow = new[] {
                        new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top),
                        new PointF(_expandButtonBounds.Right, _expandButtonBounds.Y + _expandButtonBounds.Height / 2f),
                        new PointF(_expandButtonBounds.Left, _expandButtonBounds.Bottom)
                    };
                }
                g.FillPolygon(brush, arrow);
            }

            // 2. Draw Checkbox
            using (var pen = new Pen(Color.Black, 1))
            using (var path = GetRoundedRect(_outputModeCheckBoxBounds, 2))
            {
                g.DrawPath(pen, path);
                // The box shows a letter rather than a tick while viewport objects are being
                // output.
                if (OwnerComponent.OutputAsViewportObject)
                {
                    // Small "V" instead of Tick to represent Viewport
                    using (Font f = new Font(GH_FontServer.Standard.FontFamily, 6, FontStyle.Bold))
                    {
                        g.DrawString("V", f, Brushes.Black, _outputModeCheckBoxBounds, GH_TextRenderingConstants.CenterCenter);
                    }
                }
            }

            // 3. Draw Title Text - Position right of the output checkbox
            var titleRect = new RectangleF(_outputModeCheckBoxBounds.Right + PADDING, _titleBounds.Y, _titleBounds.Width - _expandButtonBounds.Width - _outputModeCheckBoxBounds.Width - PADDING * 2, _titleBounds.Height);

            using (var font = new Font(GH_FontServer.Standard.FontFamily, 8, FontStyle.Bold))
            {
                string displayName = $"{Owner.NickName} ({OwnerComponent.ViewNames.Count})";
                g.DrawString(displayName, font, Brushes.Black, titleRect, GH_TextRenderingConstants.CenterCenter);
            }
        }

        private void RenderItems(Graphics g)
        {
            for (int i = 0; i < _itemBounds.Count; i++)
            {
                var itemRect = _itemBounds[i];
                var radioRect = _itemRadioBounds[i];
                // An out-of-range or -1 index simply leaves every radio empty.
                bool isSelected = (i == OwnerComponent.SelectedIndex);

                // Radio button
                using (var pen = new Pen(Color.DimGray))
                {
                    g.DrawEllipse(pen, radioRect);
                    if (isSelected)
                    {
                        var fillRect = radioRect;
                        // Insetting by 3 on each side turns the 12-unit circle into a 6-unit dot.
                        fillRect.Inflate(-3, -3);
                        g.FillEllipse(Brushes.Black, fillRect);
                    }
                }

                // Text
                var textRect = new RectangleF(radioRect.Right + PADDING, itemRect.Y, itemRect.Width - radioRect.Width - PADDING * 3, itemRect.Height);
                g.DrawString(OwnerComponent.ViewNames[i], GH_FontServer.Standard, Brushes.Black, textRect, GH_TextRenderingConstants.NearCenter);
            }
        }
        #endregion

        #region Mouse Interaction
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The title controls are tested first; they lie above the item rows, so the order only
            // matters for early return.
            if (e.Button == MouseButtons.Left)
            {
                if (_expandButtonBounds.Contains(e.CanvasLocation))
                {
                    OwnerComponent.ToggleExpandedState();
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }

                if (_outputModeCheckBoxBounds.Contains(e.CanvasLocation))
                {
                    OwnerComponent.ToggleOutputMode();
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }

                if (OwnerComponent.IsExpanded)
                {
                    for (int i = 0; i < _itemBounds.Count; i++)
                    {
                        // The whole row is clickable, not just the radio circle.
                        if (_itemBounds[i].Contains(e.CanvasLocation))
                        {
                            // The undo record is taken before the index changes, so undo restores
                            // the previous choice.
                            OwnerComponent.RecordUndoEvent("Select View");
                            OwnerComponent.SelectedIndex = i;
                            OwnerComponent.ExpireSolution(true);
                            sender.Refresh();
                            return GH_ObjectResponse.Handled;
                        }
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Double-clicking the title is the only way to rebuild the view list from the canvas.
            if (e.Button == MouseButtons.Left && _titleBounds.Contains(e.CanvasLocation))
            {
                OwnerComponent.RecordUndoEvent("Update View List");
                OwnerComponent.UpdateViewList();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }
            // Absorb double-click events elsewhere on the component body
            else if (e.Button == MouseButtons.Left && Bounds.Contains(e.CanvasLocation))
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }
        #endregion
    }
}
