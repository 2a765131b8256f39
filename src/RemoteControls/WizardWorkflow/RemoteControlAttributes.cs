/*
 * Draws a fixed-width Grasshopper panel and handles its mouse input. The panel has a title bar
 * with an expand arrow, a trigger-all button and a reset-all button. When expanded, it adds one
 * row per control in the owner's FoundControls, each with a delay cell and a button or toggle
 * capsule. Layout computes every hit rectangle into fields, and Render and the mouse handlers read
 * them, so they depend on Layout having run for the current control list. Master buttons act on
 * mouse-up and row buttons act on mouse-down. Double-clicking an unconnected delay cell opens a
 * WinForms TextBox over the canvas, which writes a number into that control's first input.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace NorriNex
{
    /// <summary>
    /// Attributes for a RemoteControlComponent; the constructor only accepts that type, which is
    /// what lets OwnerComponent cast Owner without checking.
    /// </summary>
    public class RemoteControlAttributes : GH_ComponentAttributes
    {
        private const int TITLE_HEIGHT = 24;
        /// <summary>
        /// Vertical pitch of one control row; the drawn row is 5 units shorter, which leaves a gap
        /// between rows.
        /// </summary>
        private const int CONTROL_ROW_HEIGHT = 26;
        /// <summary>
        /// Used as the side margin, as the gap between cells, and as extra height below the rows,
        /// half of which goes above the first row.
        /// </summary>
        private const int PADDING = 5;
        private const int EXPAND_BUTTON_SIZE = 14;
        private const int HEADER_BUTTON_SIZE = 12;
        private const int BUTTON_SPACING = 4;
        /// <summary>
        /// Width of the delay cell in every row; with the 160-unit panel, the button cell gets 160
        /// - 10 - 70 - 5 = 75 units.
        /// </summary>
        private const float DELAY_CELL_WIDTH = 70f;

        private RectangleF _titleBounds;
        private RectangleF _expandButtonBounds;
        /// <summary>
        /// Keyed by each found control's InstanceGuid; index 0 is the delay cell and index 1 is the
        /// button cell, both in canvas coordinates and rebuilt on every Layout.
        /// </summary>
        private readonly Dictionary<Guid, RectangleF[]> _controlCellRegions = new Dictionary<Guid, RectangleF[]>();
        private RectangleF _controlsAreaBounds;
        private RectangleF _triggerAllBounds;
        private RectangleF _resetAllBounds;
        /// <summary>
        /// A non-null value means a delay edit is open, and ShowTextBox refuses to open a second
        /// one.
        /// </summary>
        private TextBox _textBox;
        private GH_Canvas _canvas;
        /// <summary>
        /// Canvas-space rectangle of the cell being edited, reprojected to screen space whenever
        /// the viewport changes.
        /// </summary>
        private RectangleF _editRect;
        /// <summary>
        /// Guid.Empty when no edit is in progress; UpdateValueFromText does nothing in that state.
        /// </summary>
        private Guid _editingComponentId;
        /// <summary>
        /// Set while the left button is held after pressing a row capsule, and used only for the
        /// pressed highlight.
        /// </summary>
        private bool _mouseDown;
        private bool _triggerAllMouseDown;
        private bool _resetAllMouseDown;

        /// <summary>
        /// Typed view of Owner, used wherever component-specific members such as FoundControls or
        /// IsExpanded are needed.
        /// </summary>
        private RemoteControlComponent OwnerComponent => (RemoteControlComponent)Owner;

        public RemoteControlAttributes(RemoteControlComponent owner)
            : base(owner)
        {
        }

        /// <summary>
        /// The title bar always counts as a menu region, while the expanded rows do not, so clicks
        /// there are left to the handlers below.
        /// </summary>
        public override bool IsMenuRegion(PointF point)
        {
            if (_titleBounds.Contains(point))
                return true;

            if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(point))
                return false;

            return base.IsMenuRegion(point);
        }

        public override bool TooltipEnabled => false;

        public override bool AllowMessageBalloon => false;

        protected override void Layout()
        {
            // Ensure Pivot is integer to prevent rendering errors
            Pivot = GH_Convert.ToPoint(Pivot);

            // Fixed width to accommodate redesigned UI
            float fixedWidth = 160f;

            // Calculate total height
            int totalHeight = TITLE_HEIGHT;
            // Rows add height only when expanded and non-empty; e.g. three controls give 24 + 26 *
            // 3 + 5 = 107 units.
            if (OwnerComponent.IsExpanded && OwnerComponent.FoundControls.Any())
            {
                totalHeight += (CONTROL_ROW_HEIGHT * OwnerComponent.FoundControls.Count) + PADDING;
            }

            // Bounds starts at the integer Pivot, so every rectangle derived below is anchored to
            // whole canvas units.
            Bounds = new RectangleF(Pivot.X, Pivot.Y, fixedWidth, totalHeight);

            // Title bounds
            _titleBounds = new RectangleF(
                Bounds.X,
                Bounds.Y,
                Bounds.Width,
                TITLE_HEIGHT
            );

            // Buttons (Left side)
            float expandY = _titleBounds.Y + (_titleBounds.Height - EXPAND_BUTTON_SIZE) / 2;
            // The expand button is centred vertically in the title: (24 - 14) / 2 = 5 units below
            // the top, 5 units in from the left.
            _expandButtonBounds = new RectangleF(
                Bounds.X + PADDING,
                expandY,
                EXPAND_BUTTON_SIZE,
                EXPAND_BUTTON_SIZE
            );

            // Header buttons are centred the same way: (24 - 12) / 2 = 6 units below the top.
            float headerBtnY = _titleBounds.Y + (_titleBounds.Height - HEADER_BUTTON_SIZE) / 2;

            // Trigger-all sits at Pivot.X + 5 + 14 + 4 = Pivot.X + 23.
            _triggerAllBounds = new RectangleF(
                _expandButtonBounds.Right + BUTTON_SPACING,
                headerBtnY,
                HEADER_BUTTON_SIZE,
                HEADER_BUTTON_SIZE
            );

            // Reset-all follows at Pivot.X + 23 + 12 + 4 = Pivot.X + 39, so its right edge is at
            // +51, where the title text begins.
            _resetAllBounds = new RectangleF(
                _triggerAllBounds.Right + BUTTON_SPACING,
                headerBtnY,
                HEADER_BUTTON_SIZE,
                HEADER_BUTTON_SIZE
            );

            // Controls area
            _controlCellRegions.Clear();
            // The region map was cleared just above, so collapsed panels and removed controls
            // leave no hit areas; _controlsAreaBounds is assigned only in this branch.
            if (OwnerComponent.IsExpanded && OwnerComponent.FoundControls.Any())
            {
                _controlsAreaBounds = new RectangleF(
                    Bounds.X,
                    Bounds.Y + TITLE_HEIGHT,
                    Bounds.Width,
                    Bounds.Height - TITLE_HEIGHT
                );

                // Starting 2.5 units below the title and adding 26 per row leaves the remaining
                // 2.5 units of PADDING under the last row.
                float controlY = _controlsAreaBounds.Top + (PADDING / 2f);
                foreach (var component in OwnerComponent.FoundControls)
                {
                    // Each row is 150 units wide (160 minus 5 on both sides) and 21 units tall.
                    var rowRect = new RectangleF(
                        Bounds.X + PADDING,
                        controlY,
                        Bounds.Width - (PADDING * 2),
                        CONTROL_ROW_HEIGHT - 5
                    );

                    var delayCellRect = new RectangleF(rowRect.X, rowRect.Y, DELAY_CELL_WIDTH, rowRect.Height);
                    // The button cell starts 5 units after the delay cell and takes the rest of
                    // the row: 150 - 70 - 5 = 75 units.
                    var buttonRect = new RectangleF(delayCellRect.Right + PADDING, rowRect.Y, rowRect.Width - delayCellRect.Width - PADDING, rowRect.Height);

                    // Controls with the same InstanceGuid share one entry, and the later row's
                    // rectangles win.
                    _controlCellRegions[component.InstanceGuid] = new[] { delayCellRect, buttonRect };

                    controlY += CONTROL_ROW_HEIGHT;
                }
            }
        }

        /// <summary>
        /// Builds the outline clockwise from the top-left corner, as four quarter arcs joined by
        /// straight edges; a radius of zero or less gives a plain rectangle.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            var path = new GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }

            float diameter = radius * 2;
            var arc = new RectangleF(rect.Location, new SizeF(diameter, diameter));
            // After the first arc, moving the arc box to the right, then to the bottom, then back
            // to the left places it in each remaining corner.
            path.AddArc(arc, 180, 90);
            arc.X = rect.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Only the Objects channel is drawn here, and the base renderer is not called for it;
        /// every other channel, such as wires, goes to the base class.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, g, channel);
                return;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            // 1. Shadow
            using (var shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
            {
                // The shadow is the same size as the body, offset 2.5 units down and right with a
                // larger radius, so only a thin rim shows past the body drawn over it.
                var shadowRect = new RectangleF(Bounds.X + 2.5f, Bounds.Y + 2.5f, Bounds.Width, Bounds.Height);
                using (var path = GetRoundedRect(shadowRect, 6f))
                {
                    g.FillPath(shadowBrush, path);
                }
            }

            // 2. Main Background
            using (var bgBrush = new LinearGradientBrush(
                Bounds,
                Color.FromArgb(248, 248, 248),
                Color.FromArgb(238, 238, 238),
                LinearGradientMode.Vertical))
            {
                // The border turns blue while the component is selected and is gray otherwise.
                using (var path = GetRoundedRect(Bounds, 4f))
                using (var borderPen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1f))
                {
                    g.FillPath(bgBrush, path);
                    g.DrawPath(borderPen, path);
                }
            }

            // 4. Buttons
            RenderMasterButtons(g);

            // 5. Title
            string title = $"{Owner.NickName} ({OwnerComponent.FoundControls.Count})";
            // The title fills the space right of the reset button less 10 units of margin; e.g.
            // the reset button ends 51 units in, so the width is 160 - 51 - 10 = 99.
            RectangleF titleRect = new RectangleF(
                _resetAllBounds.Right + PADDING,
                _titleBounds.Y,
                _titleBounds.Width - (_resetAllBounds.Right - _titleBounds.X) - PADDING * 2,
                _titleBounds.Height
            );
            g.DrawString(title, GH_FontServer.StandardBold, Brushes.Black, titleRect, GH_TextRenderingConstants.NearCenter);

            // 3. Expand Indicator (Vector Triangle)
            using (var indicatorBrush = new SolidBrush(Color.Black))
            {
                PointF[] points;
                // The arrow points down when expanded and right when collapsed, drawn inside the
                // 14-unit expand box with 2 to 4 units of inset.
                if (OwnerComponent.IsExpanded)
                {
                    // Down-pointing triangle
                    points = new PointF[]
                    {
                        new PointF(_expandButtonBounds.Left + 2.0f, _expandButtonBounds.Top + 4),
                        new PointF(_expandButtonBounds.Right - 2.0f, _expandButtonBounds.Top + 4),
                        new PointF(_expandButtonBounds.X + _expandButtonBounds.Width / 2, _expandButtonBounds.Bottom - 3)
                    };
                }
                else
                {
                    // Right-pointing triangle
                    points = new PointF[]
                    {
                        new PointF(_expandButtonBounds.Left + 4, _expandButtonBounds.Top + 2.0f),
                        new PointF(_expandButtonBounds.Right - 4, _expandButtonBounds.Y + _expandButtonBounds.Height / 2),
                        new PointF(_expandButtonBounds.Left + 4, _expandButtonBounds.Bottom - 2.0f)
                    };
                }
                g.FillPolygon(indicatorBrush, points);
            }

            // 6. Expanded State
            if (OwnerComponent.IsExpanded)
            {
                if (OwnerComponent.FoundControls.Any())
                {
                    // The separator is drawn only when rows exist, so an expanded but empty panel
                    // shows just the title.
                    g.DrawLine(Pens.Gray, Bounds.Left + 0.5f, _titleBounds.Bottom, Bounds.Right - 0.5f, _titleBounds.Bottom);
                }

                foreach (var component in OwnerComponent.FoundControls)
                {
                    // Controls without a region are skipped, which covers a control list that
                    // changed after the last Layout.
                    if (!_controlCellRegions.TryGetValue(component.InstanceGuid, out var cells))
                    {
                        continue;
                    }
                    var delayCellRect = cells[0];
                    var buttonRect = cells[1];

                    // Draw Delay Cell (static for both types)
                    RenderDelayCell(g, delayCellRect, component);

                    // Draw Button or Toggle capsule
                    if (component is DelayButtonComponent btn)
                    {
                        RenderDelayButton(g, buttonRect, btn);
                    }
                    else if (component is DelayToggleComponent toggle)
                    {
                        RenderDelayToggle(g, buttonRect, toggle);
                    }
                }
            }

            // Restore hint for other elements
            canvas.SetSmartTextRenderingHint();
        }

        /// <summary>
        /// The trigger-all button is always drawn with the play icon, since isPause is passed as
        /// false.
        /// </summary>
        private void RenderMasterButtons(Graphics g)
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            DrawPlayPauseButton(g, _triggerAllBounds, false, _triggerAllMouseDown);
            DrawResetButton(g, _resetAllBounds, _resetAllMouseDown);
        }

        /// <summary>
        /// Draws a grey circle with a play or pause glyph, then a dark translucent overlay when
        /// pressed, then the outline last so it stays crisp over the overlay.
        /// </summary>
        private void DrawPlayPauseButton(Graphics g, RectangleF bounds, bool isPause, bool isPressed)
        {
            using (var fillBrush = new SolidBrush(Color.FromArgb(205, 205, 205)))
            using (var iconBrush = new SolidBrush(Color.Black))
            using (var outlinePen = new Pen(Color.Black, 1f))
            {
                g.FillEllipse(fillBrush, bounds);

                if (isPause)
                {
                    // For a 12-unit button, each bar is 2.4 wide and 4.8 tall, and the two bars
                    // sit 1.2 units apart around the centre.
                    float barWidth = bounds.Width / 5f;
                    float barHeight = bounds.Height / 2.5f;
                    RectangleF bar1 = new RectangleF(bounds.X + bounds.Width / 2 - barWidth * 1.25f, bounds.Y + (bounds.Height - barHeight) / 2, barWidth, barHeight);
                    RectangleF bar2 = new RectangleF(bounds.X + bounds.Width / 2 + barWidth * 0.25f, bounds.Y + (bounds.Height - barHeight) / 2, barWidth, barHeight);

                    g.FillRectangle(iconBrush, bar1);
                    g.FillRectangle(iconBrush, bar2);
                }
                else
                {
                    // For a 12-unit button, the triangle runs from (4.2, 3) to (4.2, 9) to (9, 6)
                    // relative to the top-left corner.
                    PointF p1 = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.25f);
                    PointF p2 = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.75f);
                    PointF p3 = new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.5f);
                    g.FillPolygon(iconBrush, new[] { p1, p2, p3 });
                }

                if (isPressed)
                {
                    g.FillEllipse(new SolidBrush(Color.FromArgb(80, 0, 0, 0)), bounds);
                }

                g.DrawEllipse(outlinePen, bounds);
            }
        }

        /// <summary>
        /// Same circle, overlay and outline order as the play button, with a 6-point bold letter in
        /// place of a glyph.
        /// </summary>
        private void DrawResetButton(Graphics g, RectangleF bounds, bool isPressed)
        {
            using (var fillBrush = new SolidBrush(Color.FromArgb(205, 205, 205)))
            using (var textBrush = new SolidBrush(Color.Black))
            using (var outlinePen = new Pen(Color.Black, 1f))
            using (var font = new Font(GH_FontServer.Standard.FontFamily, 6f, FontStyle.Bold))
            {
                g.FillEllipse(fillBrush, bounds);

                // Draw "R"
                g.DrawString("R", font, textBrush, bounds, GH_TextRenderingConstants.CenterCenter);

                if (isPressed)
                {
                    g.FillEllipse(new SolidBrush(Color.FromArgb(80, 0, 0, 0)), bounds);
                }

                g.DrawEllipse(outlinePen, bounds);
            }
        }

        /// <summary>
        /// The delay comes from the first item of branch 0, read from the wire's volatile data when
        /// connected or from persistent data when not; anything else leaves the 2.0 default. This
        /// assumes Input[0] exists on every control.
        /// </summary>
        private void RenderDelayCell(Graphics g, RectangleF cellRect, GH_Component component)
        {
            // Get delay value
            double delay = 2.0; // Default
            var inputParam = component.Params.Input[0];
            if (inputParam.SourceCount > 0)
            {
                // Connected - get volatile data
                var data = inputParam.VolatileData.get_Branch(0);
                // A non-number first item, or an empty branch, keeps the default rather than
                // failing.
                if (data != null && data.Count > 0 && data[0] is GH_Number num)
                {
                    delay = num.Value;
                }
            }
            else if (inputParam is Param_Number numParam)
            {
                // Not connected - get value from the parameter itself via PersistentData
                var persistentData = numParam.PersistentData.get_Branch(0);
                if (persistentData != null && persistentData.Count > 0 && persistentData[0] is GH_Number num)
                {
                    delay = num.Value;
                }
            }

            // Two decimals in the current culture, so 1.5 shows as "1.50s" and some locales show
            // "1,50s".
            string delayText = $"{delay:F2}s";

            // Delay cell styling - use a light gray for all delay cells
            Color fillColor = Color.FromArgb(220, 220, 220);
            Color borderColor = Color.FromArgb(150, 150, 150);

            using (var fillBrush = new SolidBrush(fillColor))
            using (var borderPen = new Pen(borderColor))
            using (var path = GetRoundedRect(cellRect, 3f))
            {
                g.FillPath(fillBrush, path);
                g.DrawPath(borderPen, path);
            }
            
            g.DrawString(delayText, GH_FontServer.Standard, Brushes.Black, cellRect, GH_TextRenderingConstants.CenterCenter);
        }

        /// <summary>
        /// Capsule colour priority: animating gives Normal, otherwise an active pulse gives Input,
        /// otherwise Panel. The highlight shows during a pulse or while the mouse is held inside
        /// this cell.
        /// </summary>
        private void RenderDelayButton(Graphics g, RectangleF bounds, DelayButtonComponent button)
        {
            // Use filled pill style (Panel background in Grasshopper is typically light gray).
            // Active state is visually quiet (normal unselected capsule) while the timer runs.
            // Pulse start gets Input highlight (darker gray) for immediate user feedback.
            GH_Palette palette = button.IsAnimating()
                ? GH_Palette.Normal
                : button.IsPulseActive() ? GH_Palette.Input : GH_Palette.Panel;

            bool highlighted =
                button.IsPulseActive() ||
                (_mouseDown && bounds.Contains(Instances.ActiveCanvas.CursorCanvasPosition));

            // The capsule is disposed after drawing because a new one is created on every render.
            var capsule = GH_Capsule.CreateTextCapsule(bounds, bounds, palette, button.NickName);
            capsule.Render(g, false, Owner.Locked, highlighted);
            capsule.Dispose();
        }

        /// <summary>
        /// Toggle colour priority: animating gives White, otherwise True gives Black and False
        /// gives Panel. Only a held mouse press highlights it.
        /// </summary>
        private void RenderDelayToggle(Graphics g, RectangleF bounds, DelayToggleComponent toggle)
        {
            // Toggle: black background with white text when True, consistent with button palette logic
            GH_Palette palette = toggle.IsAnimating
                ? GH_Palette.White
                : (toggle.Value ? GH_Palette.Black : GH_Palette.Panel);

            bool highlighted =
                _mouseDown &&
                bounds.Contains(Instances.ActiveCanvas.CursorCanvasPosition);

            var capsule = GH_Capsule.CreateTextCapsule(bounds, bounds, palette, toggle.NickName, 1, 0);
            capsule.Render(g, false, Owner.Locked, highlighted);
            capsule.Dispose();
        }

        /// <summary>
        /// Checks in order: the master buttons, the expand arrow, then the row capsules. Master
        /// buttons only record the press and capture, and their action waits for mouse-up.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Check master buttons first
                if (_triggerAllBounds.Contains(e.CanvasLocation))
                {
                    _triggerAllMouseDown = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Capture;
                }
                if (_resetAllBounds.Contains(e.CanvasLocation))
                {
                    _resetAllMouseDown = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Capture;
                }

                // Check expand button
                if (_expandButtonBounds.Contains(e.CanvasLocation))
                {
                    // Expanding or collapsing is immediate and does not capture, because nothing
                    // happens on release.
                    OwnerComponent.ToggleExpandedState();
                    return GH_ObjectResponse.Handled;
                }

                // Check expanded control cells
                if (OwnerComponent.IsExpanded)
                {
                    // Only the button cell reacts to a single press; a press on the delay cell
                    // falls through to the base handler.
                    foreach (var region in _controlCellRegions)
                    {
                        var buttonRect = region.Value[1];
                        if (buttonRect.Contains(e.CanvasLocation))
                        {
                            _mouseDown = true;
                            // Row capsules act on press, not release, and still capture so the
                            // mouse-up returns here to clear the highlight; if no matching control
                            // is found, nothing fires but the press is captured anyway.
                            var component = OwnerComponent.FoundControls.FirstOrDefault(c => c.InstanceGuid == region.Key);
                            if (component is DelayButtonComponent btn)
                            {
                                btn.StartTimer();
                            }
                            else if (component is DelayToggleComponent toggle)
                            {
                                toggle.Trigger();
                            }
                            sender.Refresh();
                            return GH_ObjectResponse.Capture;
                        }
                    }
                }

                // A left press anywhere else clears any leftover highlight flag before the base
                // handler runs.
                _mouseDown = false;
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Trigger-all fires only if the release is still inside the button, so dragging off
            // before releasing cancels it; the capture is released either way.
            if (_triggerAllMouseDown)
            {
                _triggerAllMouseDown = false;
                if (_triggerAllBounds.Contains(e.CanvasLocation))
                {
                    // The undo record is taken before any control changes state.
                    Owner.RecordUndoEvent("Trigger All Remotes");
                    foreach (var comp in OwnerComponent.FoundControls)
                    {
                        if (comp is DelayButtonComponent btn) btn.StartTimer();
                        else if (comp is DelayToggleComponent toggle) toggle.Trigger();
                    }
                }
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }

            // Reset-all follows the same release-inside rule, calling ResetTimer on buttons and
            // ResetState on toggles.
            if (_resetAllMouseDown)
            {
                _resetAllMouseDown = false;
                if (_resetAllBounds.Contains(e.CanvasLocation))
                {
                    Owner.RecordUndoEvent("Reset All Remotes");
                    foreach (var comp in OwnerComponent.FoundControls)
                    {
                        if (comp is DelayButtonComponent btn) btn.ResetTimer();
                        else if (comp is DelayToggleComponent toggle) toggle.ResetState();
                    }
                }
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }

            // Releasing a row capsule only clears the highlight, because its action already ran on
            // mouse-down.
            if (e.Button == MouseButtons.Left && _mouseDown)
            {
                _mouseDown = false;
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }

            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Every left double-click inside this object returns Handled without calling the base
        /// handler, including ones that match no cell.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Double-click the title bar to force-scan the canvas for controls.
                if (_titleBounds.Contains(e.CanvasLocation))
                {
                    // A title double-click rescans the canvas for controls and expires the
                    // solution so the panel reflects the new list.
                    Owner.RecordUndoEvent("Manual Control Scan");
                    OwnerComponent.ScanForControls();
                    Owner.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }

                if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(e.CanvasLocation))
                {
                    foreach (var region in _controlCellRegions)
                    {
                        var delayCellRect = region.Value[0];

                        if (delayCellRect.Contains(e.CanvasLocation))
                        {
                            // Enable editing only when unconnected.
                            var clickedInput = OwnerComponent.FoundControls.FirstOrDefault(c => c.InstanceGuid == region.Key);
                            // Only unconnected delays are editable, since a connected value comes
                            // from the wire and would not be stored in persistent data.
                            if (clickedInput != null && clickedInput.Params.Input[0].SourceCount == 0)
                            {
                                // The id must be set before ShowTextBox, which reads it to fill in
                                // the current value.
                                _editingComponentId = region.Key;
                                ShowTextBox(sender, delayCellRect);
                                return GH_ObjectResponse.Handled;
                            }
                        }

                        // Double-clicking the button cell resets the component (timer/toggle state)
                        if (region.Value[1].Contains(e.CanvasLocation))
                        {
                            // A mouse-down on this cell already fired StartTimer or Trigger, so
                            // the reset here follows that action.
                            var resetComp = OwnerComponent.FoundControls.FirstOrDefault(c => c.InstanceGuid == region.Key);
                            if (resetComp is DelayButtonComponent btn)
                            {
                                btn.ResetTimer();
                            }
                            else if (resetComp is DelayToggleComponent toggle)
                            {
                                toggle.ResetState();
                            }
                            sender.Refresh();
                            return GH_ObjectResponse.Handled;
                        }
                    }
                }

                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Opens at most one editor at a time. The initial text is the persistent value in
        /// invariant culture, or "2.0" when there is none.
        /// </summary>
        private void ShowTextBox(GH_Canvas canvas, RectangleF targetRect)
        {
            if (_textBox != null) return;

            _canvas = canvas;
            _editRect = targetRect;

            var comp = OwnerComponent.FoundControls.FirstOrDefault(c => c.InstanceGuid == _editingComponentId);
            string initialDelay = "2.0";

            var inputParam = comp?.Params.Input[0];
            if (inputParam is Param_Number numParam)
            {
                var persistentData = numParam.PersistentData.get_Branch(0);
                if (persistentData != null && persistentData.Count > 0 && persistentData[0] is GH_Number num)
                {
                    initialDelay = num.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            _textBox = new TextBox
            {
                Text = initialDelay,
                Font = GH_FontServer.Standard,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center,
                AutoSize = false
            };

            // Bounds and font are set before the box is added, so it appears already placed over
            // the cell.
            UpdateTextBoxTransform();

            // Following viewport changes keeps the box over the cell while the canvas pans or
            // zooms; the Disposed handler detaches this again, and detaching a handler that is
            // absent has no effect.
            _canvas.ViewportChanged += Viewport_ZoomChanged;
            
            _textBox.KeyDown += TextBox_KeyDown;
            _textBox.LostFocus += TextBox_LostFocus;
            _textBox.Disposed += (s, ev) => { if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged; };
            
            // Focusing and selecting all lets typing replace the old value straight away.
            canvas.Controls.Add(_textBox);
            _textBox.Focus();
            _textBox.SelectAll();
        }

        /// <summary>
        /// Shared by Enter and focus loss; the undo record comes before the write so undo restores
        /// the previous persistent value.
        /// </summary>
        private void CommitAndDestroyTextBox()
        {
            if (_textBox == null) return;
            
            Owner.RecordUndoEvent("Remote Edit Delay");
            UpdateValueFromText(_textBox.Text);
            DestroyTextBox();
        }

        /// <summary>
        /// Also the cancel path for Escape; it runs after a commit too and does nothing if no box
        /// is open.
        /// </summary>
        private void DestroyTextBox()
        {
            if (_textBox == null) return;
            
            if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged;
            
            _textBox.KeyDown -= TextBox_KeyDown;
            // LostFocus is detached before the box leaves its parent, so removing the focused
            // control cannot call CommitAndDestroyTextBox again.
            _textBox.LostFocus -= TextBox_LostFocus;
            _textBox.Parent?.Controls.Remove(_textBox);
            _textBox.Dispose();
            _textBox = null;
            _editingComponentId = Guid.Empty;
            // Expiring the owner redraws the panel so the delay cell shows the new or unchanged
            // value.
            Owner.ExpireSolution(true);
        }

        /// <summary>
        /// Commas become dots before an invariant parse, so "1,5" gives 1.5. "1,000.5" becomes
        /// "1.000.5" and fails, and any text that fails to parse leaves the value unchanged.
        /// </summary>
        private void UpdateValueFromText(string text)
        {
            if (_editingComponentId == Guid.Empty) return;
            var comp = OwnerComponent.FoundControls.FirstOrDefault(c => c.InstanceGuid == _editingComponentId);
            var inputParam = comp?.Params.Input[0];
            if (inputParam is Param_Number numParam)
            {
                if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    // Clear existing persistent data and set new value
                    numParam.PersistentData.Clear();
                    // Clearing first means the input holds exactly one value afterwards, which is
                    // the item RenderDelayCell reads.
                    numParam.PersistentData.Append(new GH_Number(val));
                    // Expiring the parameter itself makes the control recompute with the new
                    // delay.
                    numParam.ExpireSolution(true);
                }
            }
        }

        /// <summary>
        /// Enter commits and Escape cancels; suppressing the key press stops the key from also
        /// reaching the text box.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                CommitAndDestroyTextBox();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                DestroyTextBox();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Clicking anywhere else commits the typed value rather than discarding it.
        /// </summary>
        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            CommitAndDestroyTextBox();
        }

        private void Viewport_ZoomChanged(object sender, GH_CanvasViewportChangedEventArgs e)
        {
            UpdateTextBoxTransform();
        }

        /// <summary>
        /// Reprojects the canvas rectangle to screen pixels and scales the font with zoom, with a
        /// floor of 6 points; e.g. zoom 0.5 gives 4.125, raised to 6, and zoom 2 gives 16.5.
        /// </summary>
        private void UpdateTextBoxTransform()
        {
            if (_textBox == null || _canvas == null) return;

            Rectangle screenRect = GH_Convert.ToRectangle(_canvas.Viewport.ProjectRectangle(_editRect));
            
            float fontSize = Math.Max(6f, 8.25f * _canvas.Viewport.Zoom);
            // A new Font is built on every call because the size changes with zoom.
            _textBox.Font = new Font(GH_FontServer.Standard.FontFamily, fontSize);
            
            _textBox.Bounds = screenRect;
        }
    }
}
