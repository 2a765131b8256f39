/*
 * Draws a custom body for a material component on the Grasshopper canvas and turns mouse and
 * keyboard input on it into edits of the owning component. Layout computes a fixed-width box with
 * a header and, when the owner is expanded, five control rows whose rectangles are kept in fields.
 * Render and the mouse handlers both read those same fields, so they rely on Layout having run
 * first. A click on a colour swatch opens a colour picker, a press on a slider track starts a
 * captured drag that mouse-move continues and mouse-up ends, and a double-click on the title
 * overlays a text box for renaming. Each edit records an undo event, writes to the owner and
 * expires its solution.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NorriNex
{

    /// <summary>
    /// Holds no material data of its own: every value it draws or edits is read from or written to
    /// the owning component.
    /// </summary>
    public class InteractiveMaterialAttributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        private const int HEADER_HEIGHT = 24;
        /// <summary>
        /// Each expanded row advances 22 units, while its rectangle is only 17 tall, which leaves a
        /// 5-unit gap between rows.
        /// </summary>
        private const int ROW_HEIGHT = 22;
        private const int PADDING = 5;
        private const int LABEL_WIDTH = 80;
        private const int COMPONENT_WIDTH = 160;
        private const int BUTTON_SIZE = 12;

        // Hit-testing bounds
        private RectangleF _headerBounds;
        /// <summary>
        /// Used both as the text area for the material name and as the double-click target that
        /// opens the rename box.
        /// </summary>
        private RectangleF _titleBounds;
        private RectangleF _expandButtonBounds;
        /// <summary>
        /// Each row rectangle spans the whole row, label included. The clickable swatch or track is
        /// derived by cutting LABEL_WIDTH off its left side, both when drawing and when
        /// hit-testing.
        /// </summary>
        private RectangleF _diffuseBounds;
        private RectangleF _specularBounds;
        private RectangleF _emissionBounds;
        private RectangleF _transparencyTrackBounds;
        private RectangleF _shineTrackBounds;

        /// <summary>
        /// Null whenever no rename is in progress. ShowRenameBox uses this to refuse to open a
        /// second box.
        /// </summary>
        private TextBox _renameBox;
        /// <summary>
        /// The cast cannot fail, because the only constructor takes an
        /// InteractiveMaterialComponent.
        /// </summary>
        private InteractiveMaterialComponent OwnerComponent => (InteractiveMaterialComponent)Owner;

        public InteractiveMaterialAttributes(InteractiveMaterialComponent owner) : base(owner) { }


        public override bool TooltipEnabled => false;
        public override bool AllowMessageBalloon => false;

        // === LAYOUT & DRAWING ===
        protected override void Layout()
        {
            // Converting to a Point and back snaps the pivot to whole canvas units, so the box and
            // its text land on integer positions.
            Pivot = GH_Convert.ToPoint(Pivot);

            int height = HEADER_HEIGHT;
            if (OwnerComponent.IsExpanded)
            {
                // Example: expanded height is 24 + 22*5 + 5*2 = 144 units, while a collapsed
                // component is just the 24-unit header.
                height += (ROW_HEIGHT * 5) + (PADDING * 2);
            }
            Bounds = new RectangleF(Pivot.X, Pivot.Y, COMPONENT_WIDTH, height);

            _headerBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, HEADER_HEIGHT);

            // Both grips sit on the header, so wires stay attached at the same place whether the
            // body is expanded or collapsed.
            LayoutInputParams(Owner, _headerBounds);
            LayoutOutputParams(Owner, _headerBounds);

            // Centres the 12-unit button vertically in the header: (24 - 12) / 2 = 6 units below
            // the header's top.
            float buttonY = _headerBounds.Y + (_headerBounds.Height - 12) / 2.0f;
            _expandButtonBounds = new RectangleF(_headerBounds.X + 5, buttonY, 12, 12);
            // The title starts right after the button and is 160 - 12 - 10 = 138 units wide.
            _titleBounds = new RectangleF(_expandButtonBounds.Right, _headerBounds.Y, _headerBounds.Width - _expandButtonBounds.Width - 10, _headerBounds.Height);

            // When collapsed, the row rectangles keep their last values. RespondToMouseDown
            // therefore checks IsExpanded before it tests any row.
            if (OwnerComponent.IsExpanded)
            {
                // Rows start 2.5 units below the header and step by 22. The last row ends 2.5 + 88
                // + 17 = 107.5 units below the header, inside the 120 units added for the expanded
                // body.
                float y = _headerBounds.Bottom + 2.5f;
                _diffuseBounds = new RectangleF(Bounds.X + 5, y, Bounds.Width - 10, 17);
                y += ROW_HEIGHT;
                _specularBounds = new RectangleF(Bounds.X + 5, y, Bounds.Width - 10, 17);
                y += ROW_HEIGHT;
                _emissionBounds = new RectangleF(Bounds.X + 5, y, Bounds.Width - 10, 17);
                y += ROW_HEIGHT;
                _transparencyTrackBounds = new RectangleF(Bounds.X + 5, y, Bounds.Width - 10, 17);
                y += ROW_HEIGHT;
                _shineTrackBounds = new RectangleF(Bounds.X + 5, y, Bounds.Width - 10, 17);
            }
        }
        private void LayoutInputParams(IGH_Component owner, RectangleF headerBounds)
        {
            // Only the first input is placed; with no inputs there is nothing to lay out.
            if (owner.Params.Input.Count == 0) return;
            var param = owner.Params.Input[0];
            // The parameter gets a 4x4 box centred on its pivot, at the header's left edge and
            // vertical middle.
            param.Attributes.Pivot = new PointF(headerBounds.Left, headerBounds.Y + headerBounds.Height / 2f);
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X - 2, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        private void LayoutOutputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Output.Count == 0) return;
            var param = owner.Params.Output[0];
            // Mirrors the input layout on the header's right edge.
            param.Attributes.Pivot = new PointF(bounds.Right, _headerBounds.Y + _headerBounds.Height / 2f);
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X - 2, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        /// <summary>
        /// Returns the pivot set by LayoutInputParams, so wires attach to the header rather than to
        /// the default grip position.
        /// </summary>
        public override PointF InputGrip => Owner.Params.Input.Count > 0 ? Owner.Params.Input[0].Attributes.Pivot : base.InputGrip;
        public override PointF OutputGrip => Owner.Params.Output.Count > 0 ? Owner.Params.Output[0].Attributes.Pivot : base.OutputGrip;


        /// <summary>
        /// Only the Objects channel is drawn here; every other channel, wires included, goes to the
        /// base renderer.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Objects)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;

                // Draw standard capsule shape for background (required for connection wire rendering)
                GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, 4, 0);
                // Grips are added to the capsule so the usual input and output grip marks appear
                // at the header's edges.
                capsule.AddInputGrip(InputGrip);
                capsule.AddOutputGrip(OutputGrip);
                capsule.Render(g, Color.Transparent); // Pass transparent so we don't double-draw fill
                capsule.Dispose();

                // Custom Rendering Logic
                using (var path = GetRoundedRect(Bounds, 4))
                using (var brush = new SolidBrush(Color.FromArgb(245, 245, 245)))
                using (var pen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1))
                {
                    // The order matters: background first, then header and rows, and the outline
                    // last so nothing covers the border.
                    g.FillPath(brush, path);
                    RenderHeader(g);
                    if (OwnerComponent.IsExpanded)
                    {
                        RenderControls(g);
                    }
                    g.DrawPath(pen, path);
                }
            }
            else
            {
                base.Render(canvas, g, channel);
            }
        }

        private void RenderHeader(Graphics g)
        {
            RectangleF headerRect = _headerBounds;
            // Shrinking by one unit on each side keeps the header fill inside the outer 1-unit
            // border.
            headerRect.Inflate(-1, -1);
            using (var brush = new SolidBrush(Color.FromArgb(215, 215, 215)))
            using (var path = GetRoundedRect(headerRect, 3))
            {
                g.FillPath(brush, path);
            }

            // The material name is centred within the title area, to the right of the expand
            // button.
            g.DrawString(OwnerComponent.MaterialName, new Font(GH_FontServer.Standard.FontFamily, 8, FontStyle.Bold), Brushes.Black, _titleBounds, GH_TextRenderingConstants.CenterCenter);
            using (var buttonBrush = new SolidBrush(Color.Black))
            {
                PointF[] trianglePoints;
                // The triangle points down when expanded and right when collapsed.
                if (OwnerComponent.IsExpanded)
                    trianglePoints = new[] { new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top), new PointF(_expandButtonBounds.Right, _expandButtonBounds.Top), new PointF(_expandButtonBounds.X + _expandButtonBounds.Width / 2f, _expandButtonBounds.Bottom) };
                else
                    trianglePoints = new[] { new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top), new PointF(_expandButtonBounds.Right, _expandButtonBounds.Y + _expandButtonBounds.Height / 2f), new PointF(_expandButtonBounds.Left, _expandButtonBounds.Bottom) };
                g.FillPolygon(buttonBrush, trianglePoints);
            }
        }

        private void RenderControls(Graphics g)
        {
            RenderColorRow(g, "Diffuse", OwnerComponent.DiffuseColor, _diffuseBounds);
            RenderColorRow(g, "Specular", OwnerComponent.SpecularColor, _specularBounds);
            RenderColorRow(g, "Emission", OwnerComponent.EmissionColor, _emissionBounds);
            // Slider index 0 is transparency and 1 is shine. These indexes must match the ones
            // used by _draggingSlider, GetSliderArea and UpdateSliderValueFromMouse.
            RenderSliderRow(g, "Transparency", OwnerComponent.Transparency, _transparencyTrackBounds, 0, "F2");
            // Shine is shown multiplied by 100 with no decimals, so 0.42 displays as "42".
            // Transparency is shown as-is with two decimals, so 0.25 displays as "0.25".
            RenderSliderRow(g, "Shine", OwnerComponent.Shine, _shineTrackBounds, 1, "F0", 100.0);
        }
        private void RenderLabel(Graphics g, string text, RectangleF controlBounds)
        {
            // The label takes the first 80 units of the row. With the current constants, the
            // control gets the remaining 160 - 10 - 80 = 70 units.
            RectangleF labelRect = new RectangleF(controlBounds.X, controlBounds.Y, LABEL_WIDTH, controlBounds.Height);
            g.DrawString(text, GH_FontServer.Standard, Brushes.Black, labelRect, GH_TextRenderingConstants.NearCenter);
        }

        private void RenderColorRow(Graphics g, string label, Color color, RectangleF rowArea)
        {
            RenderLabel(g, label, rowArea);

            // The swatch fills the row to the right of the label, the same area GetColorSwatchArea
            // treats as clickable.
            RectangleF swatchRect = new RectangleF(rowArea.X + LABEL_WIDTH, rowArea.Y, rowArea.Width - LABEL_WIDTH, rowArea.Height);

            using (var path = GetRoundedRect(swatchRect, 3))
            {
                // If color has transparency, draw a checkerboard pattern under it
                if (color.A < 255)
                {
                    // The checkerboard shows through the colour fill drawn next, so partial alpha
                    // is visible.
                    using (var checkerBrush = new HatchBrush(HatchStyle.LargeCheckerBoard, Color.White, Color.LightGray))
                    {
                        g.FillPath(checkerBrush, path);
                    }
                }

                using (var brush = new SolidBrush(color))
                {
                    g.FillPath(brush, path);
                }

                using (var pen = new Pen(Color.FromArgb(85, 85, 85), 0.65f))
                {
                    g.DrawPath(pen, path);
                }
            }
        }

        private void RenderSliderRow(Graphics g, string label, double value, RectangleF rowArea, int sliderIndex, string format, double displayMultiplier = 1.0)
        {
            RenderLabel(g, label, rowArea);
            RectangleF trackRect = new RectangleF(rowArea.X + LABEL_WIDTH, rowArea.Y, rowArea.Width - LABEL_WIDTH, rowArea.Height);
            // Tracks narrower than 20 units are not drawn at all. With the current constants the
            // track is 70 wide, so this branch does not trigger.
            if (trackRect.Width < 20) return;

            double clampedValue = value;
            float trackCenterY = trackRect.Y + trackRect.Height / 2;
            const float handleWidth = 4f;
            // The value is expected in 0..1 and is mapped across the track minus the handle width.
            // Example: 0.5 on a 70-unit track puts the handle 0.5 * 66 = 33 units from the track's
            // left.
            float handleX = trackRect.X + (float)(clampedValue * (trackRect.Width - handleWidth));
            RectangleF handleRect = new RectangleF(handleX, trackRect.Y, handleWidth, trackRect.Height - 1);

            using (var trackPen = new Pen(Color.FromArgb(100, 180, 180, 180), 1f))
                g.DrawLine(trackPen, trackRect.Left, trackCenterY, trackRect.Right, trackCenterY);

            using (var filledPen = new Pen(Color.FromArgb(100, Color.Red), 1.5f))
                g.DrawLine(filledPen, trackRect.Left, trackCenterY, handleRect.X, trackCenterY);

            // Apply multiplier for display (e.g., convert 0-1 to 0-100 for percentages)
            string valueText = (value * displayMultiplier).ToString(format);
            using (var font = new Font(GH_FontServer.Standard.FontFamily, 8f))
            using (var textBrush = new SolidBrush(Color.Black))
            {
                SizeF textSize = g.MeasureString(valueText, font);
                float textY = trackRect.Y + (trackRect.Height - textSize.Height) / 2;
                // Text goes to the right of the handle for values below 0.5 and to its left
                // otherwise, then is kept within the track's horizontal extent.
                float textX = (clampedValue < 0.5) ? handleRect.Right + 3 : handleRect.Left - textSize.Width - 3;
                textX = Math.Max(trackRect.Left, Math.Min(trackRect.Right - textSize.Width, textX));
                g.DrawString(valueText, font, textBrush, new PointF(textX, textY));
            }

            // The handle is drawn brighter while this slider is being dragged.
            Color handleColor = (_draggingSlider == sliderIndex) ? Color.FromArgb(220, 120, 160, 255) : Color.FromArgb(200, 100, 150, 255);
            using (var handleBrush = new SolidBrush(handleColor))
            using (var handlePen = new Pen(Color.FromArgb(50, 100, 200)))
            {
                g.FillRectangle(handleBrush, handleRect);
                g.DrawRectangle(handlePen, Rectangle.Round(handleRect));
            }
        }


        /// <summary>
        /// Builds four quarter arcs clockwise from the top-left corner; a radius of zero or less
        /// gives a plain rectangle. The caller must dispose the returned path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }

            var arc = new RectangleF(rect.Location, new SizeF(radius * 2, radius * 2));
            path.AddArc(arc, 180, 90);
            arc.X = rect.Right - (radius * 2);
            path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - (radius * 2);
            path.AddArc(arc, 0, 90);
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }


        // State for dragging
        private int _draggingSlider = -1;

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the left button is handled here; other buttons go to the base behaviour.
            if (e.Button != MouseButtons.Left) return base.RespondToMouseDown(sender, e);

            // The expand button is tested before the expanded check, so it works in both states.
            if (_expandButtonBounds.Contains(e.CanvasLocation))
            {
                OwnerComponent.ToggleExpandedState();
                return GH_ObjectResponse.Handled;
            }

            // Row rectangles may be stale while collapsed, so row hit-testing is skipped.
            if (!OwnerComponent.IsExpanded) return base.RespondToMouseDown(sender, e);

            // Check for color swatch interaction
            if (GetColorSwatchArea(e.CanvasLocation, out Action<Color> colorSetter, out Color initialColor))
            {
                ShowColourPicker(colorSetter, initialColor);
                return GH_ObjectResponse.Handled;
            }

            // Check for slider interaction to start a drag
            if (GetSliderArea(e.CanvasLocation, out int sliderIndex))
            {
                // Must be set before UpdateSliderValueFromMouse, which picks the property to
                // change from this field.
                _draggingSlider = sliderIndex;
                // Undo is recorded once at drag start, so the whole drag undoes as a single step.
                Owner.RecordUndoEvent("Set " + (sliderIndex == 0 ? "Transparency" : "Shine"));
                UpdateSliderValueFromMouse(e.CanvasLocation);
                OwnerComponent.ExpireSolution(true);
                // Capturing makes the canvas send the following moves and the release to this
                // object, even outside its bounds.
                return GH_ObjectResponse.Capture; // Capture mouse on drag start
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_draggingSlider != -1)
            {
                // Clearing the index ends the drag and makes the handle drop back to its normal
                // colour on the refresh that follows.
                _draggingSlider = -1; // End drag
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_draggingSlider != -1)
            {
                // Every move during a drag writes a new value and recomputes the solution.
                UpdateSliderValueFromMouse(e.CanvasLocation);
                OwnerComponent.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left) { return base.RespondToMouseDoubleClick(sender, e); }
            if (_titleBounds.Contains(e.CanvasLocation))
            {
                ShowRenameBox(sender);
                return GH_ObjectResponse.Handled;
            }
            // Double-clicks anywhere else on the body are consumed, so the base double-click
            // behaviour does not run for them.
            if (Bounds.Contains(e.CanvasLocation)) { return GH_ObjectResponse.Handled; }
            return base.RespondToMouseDoubleClick(sender, e);
        }

        // === COLOUR PICKER METHODS ===
        private void ShowColourPicker(Action<Color> colorSetter, Color initialColour)
        {
            // Runs each time a colour is chosen: it records undo, applies the colour through the
            // setter for the clicked swatch and recomputes.
            GH_DocumentObject.ColourEventHandler setter = (sender, e) =>
            {
                Owner.RecordUndoEvent("Set Color");
                colorSetter(e.Colour);
                OwnerComponent.ExpireSolution(true);
            };
            ToolStripDropDownMenu menu = new ToolStripDropDownMenu();
            var picker = GH_DocumentObject.Menu_AppendColourPicker(menu, initialColour, setter);
            // The picker hides its alpha slider; the diffuse alpha is instead tied to the
            // transparency slider.
            picker.ShowAlphaSlider = false;
            menu.Height = 160;
            // The menu opens at the cursor's screen position, not at a canvas coordinate.
            menu.Show(System.Windows.Forms.Cursor.Position);
        }

        private void DiffuseColourSetter(Color c)
        {
            OwnerComponent.DiffuseColor = c;
            // Keeps transparency in step with the diffuse alpha: alpha 255 gives 0.0, alpha 0
            // gives 1.0.
            OwnerComponent.Transparency = 1.0 - (double)c.A / 255.0;
        }

        // === RENAME BOX METHODS ===
        private void ShowRenameBox(GH_Canvas canvas)
        {
            // Only one rename box can exist at a time.
            if (_renameBox != null) return;
            float zoom = canvas.Viewport.Zoom;
            // The bold 8-point font is scaled by zoom but never drops below 8. Example: at zoom
            // 0.5, 8 * 0.5 = 4 is raised to 8.
            float fontSize = ((float)new Font(GH_FontServer.Standard.FontFamily, 8, FontStyle.Bold).Size) * zoom;
            if (fontSize < 8) fontSize = 8;
            Font textFont = new Font(GH_FontServer.Standard.FontFamily, fontSize, FontStyle.Bold);
            // The box is sized in canvas units (20 in from the title's left, 100 wide), then
            // projected to control pixels so it sits over the title at any zoom.
            Rectangle canvasBounds = new Rectangle((int)_titleBounds.X + 20, (int)_titleBounds.Y + 2, 100, (int)_titleBounds.Height - 4);
            _renameBox = new TextBox { Text = OwnerComponent.MaterialName, Font = textFont, Bounds = Rectangle.Round(canvas.Viewport.ProjectRectangle(canvasBounds)), TextAlign = HorizontalAlignment.Center, BorderStyle = BorderStyle.FixedSingle, AutoSize = false };
            _renameBox.KeyDown += RenameBox_KeyDown;
            _renameBox.LostFocus += RenameBox_LostFocus;
            // The font belongs to the box and is disposed together with it.
            _renameBox.Disposed += (s, args) => textFont.Dispose();
            canvas.Controls.Add(_renameBox);
            _renameBox.Focus();
            _renameBox.SelectAll();
        }

        private void RenameBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits. SuppressKeyPress keeps the key from also reaching the text box as a
            // key press.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
            {
                CommitAndDestroyRenameBox();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Escape discards the edit; the name stays unchanged.
                DestroyRenameBox();
                e.Handled = true;
            }
        }
        private void RenameBox_LostFocus(object sender, EventArgs e) => CommitAndDestroyRenameBox();
        private void CommitAndDestroyRenameBox()
        {
            // Both Enter and LostFocus lead here; once the first has destroyed the box, this guard
            // makes later calls do nothing.
            if (_renameBox == null) return;
            Owner.RecordUndoEvent("Rename Material");
            // The text is taken as typed, including an empty string.
            OwnerComponent.MaterialName = _renameBox.Text;
            DestroyRenameBox();
            OwnerComponent.ExpireSolution(true);
        }
        private void DestroyRenameBox()
        {
            if (_renameBox == null) return;
            // Handlers are detached before the box is removed, so the focus loss caused by removal
            // does not trigger another commit.
            _renameBox.KeyDown -= RenameBox_KeyDown;
            _renameBox.LostFocus -= RenameBox_LostFocus;
            _renameBox.Parent?.Controls.Remove(_renameBox);
            _renameBox.Dispose();
            _renameBox = null;
        }

        // === SLIDER INTERACTION ===
        private void UpdateSliderValueFromMouse(PointF mousePos)
        {
            RectangleF trackArea;
            Action<double> valueSetter;

            if (_draggingSlider == 0) // Transparency
            {
                trackArea = new RectangleF(_transparencyTrackBounds.X + LABEL_WIDTH, _transparencyTrackBounds.Y, _transparencyTrackBounds.Width - LABEL_WIDTH, _transparencyTrackBounds.Height);
                // Set both transparency AND alpha together
                valueSetter = v =>
                {
                    OwnerComponent.Transparency = v;
                    // Transparency drives the diffuse alpha inversely. Example: v = 0.25 gives
                    // (int)(255 * 0.75) = 191.
                    int alpha = (int)(255.0 * (1.0 - v)); // Inverse: transparency 0 = alpha 255, transparency 1 = alpha 0
                    OwnerComponent.DiffuseColor = Color.FromArgb(alpha, OwnerComponent.DiffuseColor);
                };
            }
            else if (_draggingSlider == 1) // Shine
            {
                trackArea = new RectangleF(_shineTrackBounds.X + LABEL_WIDTH, _shineTrackBounds.Y, _shineTrackBounds.Width - LABEL_WIDTH, _shineTrackBounds.Height);
                valueSetter = v => OwnerComponent.Shine = v;
            }
            else
            {
                return;
            }

            // Maps the mouse X to the track fraction. Example: a point 35 units into a 70-unit
            // track gives 0.5, and points left or right of the track clamp to 0 or 1.
            double newValue = (mousePos.X - trackArea.X) / trackArea.Width;
            valueSetter(Math.Max(0.0, Math.Min(1.0, newValue))); // Clamp between 0 and 1
        }

        /// <summary>
        /// Uses the same track rectangles as RenderSliderRow. Transparency is tested first.
        /// </summary>
        private bool GetSliderArea(PointF point, out int sliderIndex)
        {
            RectangleF transparencyTrack = new RectangleF(_transparencyTrackBounds.X + LABEL_WIDTH, _transparencyTrackBounds.Y, _transparencyTrackBounds.Width - LABEL_WIDTH, _transparencyTrackBounds.Height);
            RectangleF shineTrack = new RectangleF(_shineTrackBounds.X + LABEL_WIDTH, _shineTrackBounds.Y, _shineTrackBounds.Width - LABEL_WIDTH, _shineTrackBounds.Height);

            if (transparencyTrack.Contains(point)) { sliderIndex = 0; return true; }
            if (shineTrack.Contains(point)) { sliderIndex = 1; return true; }
            sliderIndex = -1;
            return false;
        }

        // Helper to identify which color swatch is clicked
        private bool GetColorSwatchArea(PointF point, out Action<Color> setter, out Color initialColor)
        {
            // Check Diffuse
            RectangleF diffuseTrack = new RectangleF(_diffuseBounds.X + LABEL_WIDTH, _diffuseBounds.Y, _diffuseBounds.Width - LABEL_WIDTH, _diffuseBounds.Height);
            // Swatch rectangles are derived the same way as in RenderColorRow, so hit areas match
            // what is drawn.
            if (diffuseTrack.Contains(point))
            {
                setter = DiffuseColourSetter; // Use special setter for Diffuse (updates Alpha)
                initialColor = OwnerComponent.DiffuseColor;
                return true;
            }

            // Check Specular
            RectangleF specularTrack = new RectangleF(_specularBounds.X + LABEL_WIDTH, _specularBounds.Y, _specularBounds.Width - LABEL_WIDTH, _specularBounds.Height);
            if (specularTrack.Contains(point))
            {
                // Specular and emission setters change only their own colour, with no effect on
                // transparency.
                setter = c => OwnerComponent.SpecularColor = c;
                initialColor = OwnerComponent.SpecularColor;
                return true;
            }

            // Check Emission
            RectangleF emissionTrack = new RectangleF(_emissionBounds.X + LABEL_WIDTH, _emissionBounds.Y, _emissionBounds.Width - LABEL_WIDTH, _emissionBounds.Height);
            if (emissionTrack.Contains(point))
            {
                setter = c => OwnerComponent.EmissionColor = c;
                initialColor = OwnerComponent.EmissionColor;
                return true;
            }

            // On a miss the out values are null and Color.Empty, and callers use only the return
            // value.
            setter = null;
            initialColor = Color.Empty;
            return false;
        }
    }
}
