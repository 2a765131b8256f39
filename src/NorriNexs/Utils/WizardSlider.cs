/*
 * Draws and drives a custom canvas face for a slider component: a header row with a triangle
 * toggle, a nickname tag and a slider track with a puck, plus an optional two-row grid showing
 * labels and values for Val, Min, Max and Dec. Layout sizes the box and the grid cells, while
 * RenderSlider recomputes the toggle, nickname and track rectangles on each paint, and the mouse
 * handlers hit-test against those stored rectangles, so hit areas always match the last drawn
 * frame. Dragging the track maps the mouse x position onto the Min–Max range. Double-clicking a
 * value cell overlays a WinForms TextBox on the canvas that follows pans and zooms, commits on
 * Enter or focus loss, and is discarded on Escape. All slider state lives on the owning component
 * and is read back on every paint.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace NorriNex
{
    /// <summary>
    /// Keeps only drawing geometry and transient edit state; value, range, decimals and menu
    /// visibility are read from and written to the owner, so a re-layout or repaint can rebuild
    /// everything shown here.
    /// </summary>
    public class WizardSliderAttributes : GH_ComponentAttributes
    {
        private const int HEADER_HEIGHT = 24;
        private const int PADDING = 5;
        private const int MENU_ROW_HEIGHT = 22;
        /// <summary>
        /// The grid row count feeds the menu height, but the code indexes rows 0 and 1 directly and
        /// hard-codes four columns.
        /// </summary>
        private const int MENU_ROWS = 2;

        /// <summary>
        /// Set by a mouse-down on the track and cleared on mouse-up; while true, mouse moves update
        /// the value and the puck is drawn in a lighter colour.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// Assigned in RenderSlider, not in Layout, so it stays an empty rectangle until the first
        /// paint and is refreshed on every paint afterwards.
        /// </summary>
        private RectangleF _sliderTrackArea;
        private RectangleF _menuArea;
        /// <summary>
        /// Row 0 holds the label cells and row 1 the editable value cells; they are only rebuilt
        /// while the menu is visible, and every reader also checks IsMenuVisible.
        /// </summary>
        private readonly RectangleF[,] _menuCells = new RectangleF[MENU_ROWS, 4];
        private RectangleF _headerBounds;

        /// <summary>
        /// Non-null only while a cell edit is open, which also makes ShowTextBox refuse a second
        /// editor.
        /// </summary>
        private TextBox _textBox;
        private GH_Canvas _canvas;
        /// <summary>
        /// Canvas-space rectangle of the cell being edited, projected to control space again on
        /// each viewport change.
        /// </summary>
        private RectangleF _editRect;
        private RectangleF _buttonBounds;
        private RectangleF _nicknameBounds;

        /// <summary>
        /// Index of the edited grid column in Val, Min, Max, Dec order; -1 means no edit, and
        /// UpdateValueFromText ignores text in that state.
        /// </summary>
        private int _editCol = -1;

        /// <summary>
        /// The constructor only accepts a WizardSliderComponent, which keeps this cast valid.
        /// </summary>
        private WizardSliderComponent OwnerSlider
        {
            get { return (WizardSliderComponent)Owner; }
        }

        public WizardSliderAttributes(WizardSliderComponent owner) : base(owner)
        {
        }

        public override bool TooltipEnabled
        {
            get { return false; }
        }

        protected override void Layout()
        {
            // Converts the pivot to whole-number coordinates before the bounds are built from it.
            Pivot = GH_Convert.ToPoint(Pivot);

            // Falls back to a width of 220 when the owner has no user-defined width.
            float width = OwnerSlider.UserDefinedWidth ?? 220;
            float menuHeight = 0;
            if (OwnerSlider.IsMenuVisible)
            {
                menuHeight = (MENU_ROW_HEIGHT * MENU_ROWS);
            }
            // With the menu shown the box is 24 + 22 * 2 = 68 units tall; hidden, it is just the
            // 24-unit header.
            float totalHeight = HEADER_HEIGHT + menuHeight;

            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, totalHeight);
            _headerBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, HEADER_HEIGHT);

            if (OwnerSlider.IsMenuVisible)
            {
                _menuArea = new RectangleF(Bounds.X, _headerBounds.Bottom, Bounds.Width, menuHeight);
                // Four equal columns, e.g. a 220-wide box gives cells 55 wide.
                float cellWidth = Bounds.Width / 4f;
                for (int i = 0; i < 4; i++)
                {
                    float x = _menuArea.X + (i * cellWidth);
                    _menuCells[0, i] = new RectangleF(x, _menuArea.Y, cellWidth, MENU_ROW_HEIGHT);
                    _menuCells[1, i] = new RectangleF(x, _menuArea.Y + MENU_ROW_HEIGHT, cellWidth, MENU_ROW_HEIGHT);
                }
            }

            // The output parameter is placed after the box so its grip tracks the new header
            // position.
            LayoutOutputParams(Owner, _headerBounds);
        }

        private void LayoutOutputParams(IGH_Component owner, RectangleF headerBounds)
        {
            // With no outputs there is nothing to position, and OutputGrip computes the same
            // header point itself.
            if (owner.Params.Output.Count == 0) return;

            var outputParam = owner.Params.Output[0];
            // Pins the output to the right edge at the header's vertical middle, e.g. a header at
            // Y 100 gives Y 112; the 4x4 bounds start at the pivot and straddle it by 2
            // vertically.
            outputParam.Attributes.Pivot = new PointF(headerBounds.Right, headerBounds.Y + (headerBounds.Height / 2));
            outputParam.Attributes.Bounds = new RectangleF(outputParam.Attributes.Pivot.X, outputParam.Attributes.Pivot.Y - 2, 4, 4);
        }

        public override PointF OutputGrip =>
            (Owner.Params.Output.Count > 0)
            ? Owner.Params.Output[0].Attributes.Pivot
            : new PointF(Bounds.Right, Bounds.Y + HEADER_HEIGHT / 2f);

        /// <summary>
        /// Builds a closed outline by adding quarter arcs clockwise from the top-left corner; a
        /// radius of zero or less yields a plain rectangle, and callers dispose the returned path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }
            float diameter = radius * 2;
            RectangleF arcRect = new RectangleF(rect.Location, new SizeF(diameter, diameter));
            path.AddArc(arcRect, 180, 90);
            arcRect.X = rect.Right - diameter;
            path.AddArc(arcRect, 270, 90);
            arcRect.Y = rect.Bottom - diameter;
            path.AddArc(arcRect, 0, 90);
            arcRect.X = rect.Left;
            path.AddArc(arcRect, 90, 90);
            path.CloseFigure();
            return path;
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            // Only the Objects channel is custom drawn; every other channel, including wires, is
            // left to the base renderer.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, g, channel);
                return;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            // A transparent capsule is used only to draw the output grip, then disposed before the
            // custom fill is painted.
            GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, 4, 0);
            capsule.AddOutputGrip(OutputGrip);
            capsule.Render(g, Color.Transparent);
            capsule.Dispose();

            using (var path = GetRoundedRect(Bounds, 4f))
            using (var fillBrush = new SolidBrush(Color.FromArgb(230, 230, 230)))
            using (var borderPen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1f))
            {
                // Fill first, then header and menu, and the border last so none of the inner fills
                // cover it.
                g.FillPath(fillBrush, path);

                // The main renderer now controls the unified header area
                RenderHeader(g);

                if (OwnerSlider.IsMenuVisible)
                {
                    RenderSettingsMenu(g);
                }

                // Finally, draw the outer border on top of everything
                g.DrawPath(borderPen, path);
            }

            // Finally, render the input and output parameters themselves on top of everything.
            foreach (var param in Owner.Params.Input)
                param.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
            foreach (var param in Owner.Params.Output)
                param.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);

            // Restores the canvas text rendering hint after the custom text drawing.
            canvas.SetSmartTextRenderingHint();
        }

        private void RenderHeader(Graphics g)
        {
            // RectangleF is a struct, so inflating this copy leaves the stored header bounds
            // unchanged.
            RectangleF headerRect = _headerBounds;
            // Inset the header to sit inside the main component border
            headerRect.Inflate(-1, -1);

            // This is used to create a subtle shadow effect on the slider 
            if (OwnerSlider.IsMenuVisible)
            {
                // The shadow is drawn only with the menu open, shifted 5 units down so it falls
                // onto the top of the grid.
                RectangleF shadowRect = headerRect;
                shadowRect.Offset(0, 5);
                using (var path = GetRoundedRect(shadowRect, 6))
                {
                    RectangleF gradientRect = shadowRect;
                    gradientRect.Height += 1;
                    using (var shadowBrush = new LinearGradientBrush(gradientRect, Color.FromArgb(30, 0, 0, 0), Color.Transparent, LinearGradientMode.Vertical))
                    {
                        g.FillPath(shadowBrush, path);
                    }
                }
            }
            using (var path = GetRoundedRect(headerRect, 3f))
            using (var whiteBrush = new SolidBrush(Color.FromArgb(248, 248, 248)))
            {
                g.FillPath(whiteBrush, path);
            }

            // The slider is laid out against the full header bounds, not the 1-unit inset used for
            // the white fill.
            RenderSlider(g, _headerBounds);
        }

        private void RenderSettingsMenu(Graphics g)
        {
            // Column order here must match the _editCol indices used by GetValueAsString and
            // UpdateValueFromText.
            string[] headerLabels = { "Val", "Min", "Max", "Dec" };
            string[] valueLabels = new string[4];
            // The value uses the owner's decimal count, while Min and Max use five significant
            // digits, so 12345.678 shows as 12346 here but keeps full precision when opened for
            // editing.
            valueLabels[0] = OwnerSlider.CurrentValue.ToString("F" + OwnerSlider.DecimalPlaces, CultureInfo.InvariantCulture);
            valueLabels[1] = OwnerSlider.MinValue.ToString("G5", CultureInfo.InvariantCulture);
            valueLabels[2] = OwnerSlider.MaxValue.ToString("G5", CultureInfo.InvariantCulture);
            valueLabels[3] = OwnerSlider.DecimalPlaces.ToString("F0", CultureInfo.InvariantCulture);

            using (var valueBrush = new SolidBrush(Color.FromArgb(245, 245, 245)))
            using (var headerTextBrush = new SolidBrush(Color.DimGray))
            using (var valueTextBrush = new SolidBrush(Color.Black))
            using (var borderPen = new Pen(Color.FromArgb(200, 180, 180, 180), 0.5f))
            {
                Font headerFont = new Font(GH_FontServer.Standard.FontFamily, 7f, FontStyle.Bold);
                Font valueFont = GH_FontServer.ConsoleSmall;
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

                for (int i = 0; i < 4; i++)
                {
                    g.FillRectangle(valueBrush, _menuCells[1, i]);
                    g.DrawString(headerLabels[i], headerFont, headerTextBrush, _menuCells[0, i], sf);
                    g.DrawString(valueLabels[i], valueFont, valueTextBrush, _menuCells[1, i], sf);
                    // Separators are drawn at the left edge of columns 1 to 3 only, so none
                    // doubles the outer border.
                    if (i > 0)
                    {
                        g.DrawLine(borderPen, _menuCells[0, i].Left, _menuArea.Top, _menuCells[0, i].Left, _menuArea.Bottom);
                    }
                }
                // Single horizontal line between the label row and the value row.
                g.DrawLine(borderPen, _menuArea.Left, _menuArea.Y + MENU_ROW_HEIGHT, _menuArea.Right, _menuArea.Y + MENU_ROW_HEIGHT);
            }
        }

        private void RenderSlider(Graphics g, RectangleF renderBounds)
        {
            float buttonSize = 10;
            // Centres the 10-unit toggle vertically, e.g. a 24-high header puts its top 7 units
            // down.
            float buttonY = renderBounds.Y + (renderBounds.Height - buttonSize) / 2;
            _buttonBounds = new RectangleF(renderBounds.Left + PADDING, buttonY, buttonSize, buttonSize);

            using (var buttonBrush = new SolidBrush(Color.Black))
            {
                PointF[] arrowPoints;
                // The triangle points down while the menu is open and right while it is closed.
                if (OwnerSlider.IsMenuVisible)
                    arrowPoints = new PointF[] { new PointF(_buttonBounds.Left, _buttonBounds.Top), new PointF(_buttonBounds.Right, _buttonBounds.Top), new PointF(_buttonBounds.X + _buttonBounds.Width / 2, _buttonBounds.Bottom) };
                else
                    arrowPoints = new PointF[] { new PointF(_buttonBounds.Left, _buttonBounds.Top), new PointF(_buttonBounds.Right, _buttonBounds.Y + _buttonBounds.Height / 2), new PointF(_buttonBounds.Left, _buttonBounds.Bottom) };
                g.FillPolygon(buttonBrush, arrowPoints);
            }

            // --- Nickname block ---
            Font standardFont = GH_FontServer.Standard;
            // A blank nickname is shown as "CSlider"; otherwise surrounding whitespace is trimmed
            // before measuring.
            string nickname = string.IsNullOrWhiteSpace(OwnerSlider.NickName) ? "CSlider" : OwnerSlider.NickName.Trim();
            SizeF nameSize = g.MeasureString(nickname, standardFont);
            float nameX = _buttonBounds.Right + 5;

            float nicknameWidth = nameSize.Width + 8;
            // The tag is 8 units wider than the measured text and inset 2 units from the header
            // top and bottom.
            _nicknameBounds = new RectangleF(nameX, renderBounds.Y + 2, nicknameWidth, renderBounds.Height - 4);

            if (_nicknameBounds.Width > 0)
            {
                using (var nameBgBrush = new SolidBrush(Color.FromArgb(210, 210, 210)))
                using (GraphicsPath path = GetRoundedRect(_nicknameBounds, 3f))
                {
                    g.FillPath(nameBgBrush, path);
                }
                using (var nameTextBrush = new SolidBrush(Color.Black))
                {
                    g.DrawString(nickname, standardFont, nameTextBrush, _nicknameBounds, GH_TextRenderingConstants.CenterCenter);
                }
            }

            // --- Slider track and puck ---
            float sliderStartX = _nicknameBounds.Right + 5;
            // The track spans from 5 units after the nickname tag to PADDING before the right
            // edge, so a longer nickname shortens it.
            _sliderTrackArea = new RectangleF(sliderStartX, renderBounds.Y, renderBounds.Right - sliderStartX - PADDING, renderBounds.Height);
            // Below 20 units nothing is drawn, but the rectangle is already stored, so mouse
            // hit-testing still uses it.
            if (_sliderTrackArea.Width < 20) return;

            double range = OwnerSlider.MaxValue - OwnerSlider.MinValue;
            // An empty or inverted range is treated as 1 to avoid dividing by zero, and the result
            // is clamped to 0..1.
            if (range <= 0) range = 1;
            double normalizedValue = Math.Max(0, Math.Min(1, (OwnerSlider.CurrentValue - OwnerSlider.MinValue) / range));

            float trackCenterY = _sliderTrackArea.Y + _sliderTrackArea.Height / 2;
            float puckWidth = 4;
            // The puck width is subtracted so the puck stays inside the track at the maximum, e.g.
            // min 0, max 10, value 2.5 on a 100-wide track puts it 0.25 * 96 = 24 units in.
            float puckX = _sliderTrackArea.X + (float)(normalizedValue * (_sliderTrackArea.Width - puckWidth));
            RectangleF puckRect = new RectangleF(puckX, _sliderTrackArea.Y + 4, puckWidth, _sliderTrackArea.Height - 8);

            using (var trackPen = new Pen(Color.FromArgb(100, 180, 180, 180), 1f))
            {
                g.DrawLine(trackPen, _sliderTrackArea.Left, trackCenterY, _sliderTrackArea.Right, trackCenterY);
            }

            using (var fillPen = new Pen(Color.FromArgb(100, Color.Red), 1.5f))
            {
                g.DrawLine(fillPen, _sliderTrackArea.Left, trackCenterY, puckRect.X, trackCenterY);
            }

            string valueText = OwnerSlider.CurrentValue.ToString("F" + OwnerSlider.DecimalPlaces);
            using (var textFont = new Font(standardFont.FontFamily, 8f))
            using (var textBrush = new SolidBrush(Color.Black))
            {
                SizeF textSize = g.MeasureString(valueText, textFont);
                float textY = _sliderTrackArea.Y + (_sliderTrackArea.Height - textSize.Height) / 2;
                // The label sits right of the puck in the left half and left of it in the right
                // half, then is clamped to stay within the track.
                float textX = (normalizedValue < 0.5) ? puckRect.Right + 3 : puckRect.Left - textSize.Width - 3;
                textX = Math.Max(_sliderTrackArea.Left, Math.Min(_sliderTrackArea.Right - textSize.Width, textX));
                g.DrawString(valueText, textFont, textBrush, new PointF(textX, textY));
            }

            using (var puckBrush = new SolidBrush(_isDragging ? Color.FromArgb(220, 120, 160, 255) : Color.FromArgb(200, 100, 150, 255)))
            using (var puckPen = new Pen(Color.FromArgb(50, 100, 200)))
            {
                g.FillRectangle(puckBrush, puckRect);
                g.DrawRectangle(puckPen, Rectangle.Round(puckRect));
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The toggle is tested before the track; the track starts after the nickname tag,
                // so the two never overlap.
                if (_buttonBounds.Contains(e.CanvasLocation))
                {
                    OwnerSlider.RecordUndoEvent("Toggle Settings Menu");
                    // The click flag and menu visibility are kept equal, and ExpireLayout makes
                    // Layout recompute the box height and grid cells.
                    OwnerSlider.IsButtonClicked = !OwnerSlider.IsButtonClicked;
                    OwnerSlider.IsMenuVisible = OwnerSlider.IsButtonClicked;
                    ExpireLayout();
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }

                // Slider track interaction
                if (_sliderTrackArea.Contains(e.CanvasLocation))
                {
                    // One undo event is recorded at drag start, before the first change, so the
                    // whole drag undoes as one step; Capture routes the following moves and the
                    // mouse-up here.
                    _isDragging = true;
                    Owner.RecordUndoEvent("Set Slider Value");
                    UpdateValueFromMousePosition(e.CanvasLocation);
                    OwnerSlider.ExpireSolution(true);
                    return GH_ObjectResponse.Capture;
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return base.RespondToMouseDoubleClick(sender, e);

            // Every double-click inside the header is handled so the base behaviour does not run
            // there; only the nickname tag toggles animation.
            if (_headerBounds.Contains(e.CanvasLocation))
            {
                if (_nicknameBounds.Contains(e.CanvasLocation))
                {
                    OwnerSlider.Menu_ToggleAnimate(sender, e);
                }
                return GH_ObjectResponse.Handled;
            }

            // Value cells respond only while the grid is visible, because their rectangles are
            // refreshed only then.
            if (OwnerSlider.IsMenuVisible)
            {
                for (int i = 0; i < 4; i++)
                {
                    RectangleF valueCell = _menuCells[1, i];
                    if (valueCell.Contains(e.CanvasLocation))
                    {
                        _editCol = i;
                        ShowTextBox(sender, valueCell, GetValueAsString(i));
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Projects the stored canvas rectangle into control coordinates and scales the font with
        /// zoom, e.g. zoom 2 gives 16.5 and zoom 0.5 gives 4.125, raised to the minimum of 6.
        /// </summary>
        private void UpdateTextBoxTransform()
        {
            if (_textBox == null || _canvas == null) return;

            // Get the canvas-space rectangle of the edited cell
            RectangleF canvasRect = _editRect;

            // Convert the canvas-space rectangle to control space
            System.Drawing.Rectangle screenRect = GH_Convert.ToRectangle(_canvas.Viewport.ProjectRectangle(canvasRect));

            // Calculate the font size based on the current zoom level
            float baseFontSize = 8.25f;
            float scaledFontSize = baseFontSize * _canvas.Viewport.Zoom;
            if (scaledFontSize < 6) scaledFontSize = 6; // Set a reasonable minimum size

            // Apply the scaled font and the new screen-space rectangle
            _textBox.Font = new Font(GH_FontServer.Standard.FontFamily, scaledFontSize);
            _textBox.Bounds = screenRect;
        }

        /// <summary>
        /// Hooked to ViewportChanged, so pans as well as zooms move the text box.
        /// </summary>
        private void Viewport_ZoomChanged(object sender, GH_CanvasViewportChangedEventArgs e)
        {
            UpdateTextBoxTransform();
        }

        private void ShowTextBox(GH_Canvas canvas, RectangleF targetRect, string initialText)
        {
            // If a text box is already active, do nothing.
            if (_textBox != null) return;

            // Kept so UpdateTextBoxTransform can reposition the box on later viewport changes.
            _canvas = canvas;
            _editRect = targetRect;

            _textBox = new TextBox
            {
                Text = initialText,
                Font = GH_FontServer.Standard,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center,
                AutoSize = false
            };

            // Position the text box correctly, factoring in the canvas zoom
            UpdateTextBoxTransform();

            // Subscribe to the canvas's viewport changed event to handle panning and zooming
            _canvas.ViewportChanged += Viewport_ZoomChanged;

            _textBox.KeyDown += TextBox_KeyDown;
            _textBox.LostFocus += TextBox_LostFocus;
            // A second unsubscribe path; DestroyTextBox unsubscribes and clears _canvas before
            // disposing, which makes this handler do nothing in that case.
            _textBox.Disposed += (s, e) =>
            {
                if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged;
            };

            // The box is added to the canvas controls before Focus is called.
            canvas.Controls.Add(_textBox);
            _textBox.Focus();
            _textBox.SelectAll();
        }
        /// <summary>
        /// Tears down the editor without committing; LostFocus is unhooked before the control is
        /// removed, so removal cannot trigger a commit and Escape really discards.
        /// </summary>
        private void DestroyTextBox()
        {
            if (_textBox == null) return;
            if (_canvas != null)
            {
                _canvas.ViewportChanged -= Viewport_ZoomChanged;
                _canvas = null;
            }
            _textBox.KeyDown -= TextBox_KeyDown;
            _textBox.LostFocus -= TextBox_LostFocus;
            _textBox.Parent?.Controls.Remove(_textBox);
            _textBox.Dispose();
            _textBox = null;
            _editCol = -1;
            // The solution is expired even when the edit was discarded.
            OwnerSlider.ExpireSolution(true);
        }

        /// <summary>
        /// The undo event is recorded before the value changes, and the text is parsed before
        /// DestroyTextBox resets _editCol, which would make the parse a no-op.
        /// </summary>
        private void CommitAndDestroyTextBox()
        {
            if (_textBox == null) return;
            OwnerSlider.RecordUndoEvent("Edit Slider Value");
            UpdateValueFromText(_textBox.Text);
            DestroyTextBox();
        }

        private void TextBox_LostFocus(object sender, EventArgs e) => CommitAndDestroyTextBox();

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                CommitAndDestroyTextBox();
                e.Handled = true;
                // Suppressing the key press keeps Enter and Escape from reaching the text box as
                // ordinary input.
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
        /// Supplies the editor's starting text; Min and Max use full round-trip formatting instead
        /// of the grid's five significant digits, and an unknown column yields an empty string.
        /// </summary>
        private string GetValueAsString(int col)
        {
            switch (col)
            {
                case 0: return OwnerSlider.CurrentValue.ToString("F" + OwnerSlider.DecimalPlaces, CultureInfo.InvariantCulture);
                case 1: return OwnerSlider.MinValue.ToString(CultureInfo.InvariantCulture);
                case 2: return OwnerSlider.MaxValue.ToString(CultureInfo.InvariantCulture);
                case 3: return OwnerSlider.DecimalPlaces.ToString(CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        private void UpdateValueFromText(string text)
        {
            if (_editCol < 0) return;
            // Commas become periods, so "1,5" parses as 1.5 but "1,000" parses as 1; unparseable
            // text changes nothing, though the editor still closes.
            if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                switch (_editCol)
                {
                    case 0: OwnerSlider.SetSliderValue(value); break;
                    case 1: OwnerSlider.MinValue = value; break;
                    case 2: OwnerSlider.MaxValue = value; break;
                    // Decimals are rounded and floored at 0: 2.6 gives 3, -1 gives 0, and 2.5
                    // gives 2 under Math.Round's default to-even rounding.
                    case 3: OwnerSlider.DecimalPlaces = (int)Math.Max(0, Math.Round(value)); break;
                }
            }
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_isDragging)
            {
                // Each move while dragging sets a new value and expires the solution.
                UpdateValueFromMousePosition(e.CanvasLocation);
                OwnerSlider.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_isDragging)
            {
                // Clearing the flag before Refresh makes the puck repaint in its idle colour, and
                // Release ends the capture taken on mouse-down.
                _isDragging = false;
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        private void UpdateValueFromMousePosition(PointF mousePos)
        {
            // An empty or inverted range leaves the value unchanged.
            if (OwnerSlider.MaxValue <= OwnerSlider.MinValue) return;
            float relativeX = mousePos.X - _sliderTrackArea.X;
            // Maps the x offset into 0..1 over the full track width, e.g. track X 100, width 200
            // and mouse X 150 give 0.25, which becomes 2.5 for min 0 and max 10.
            float normalizedValue = Math.Max(0, Math.Min(1, relativeX / _sliderTrackArea.Width));
            double range = OwnerSlider.MaxValue - OwnerSlider.MinValue;
            double newValue = OwnerSlider.MinValue + (normalizedValue * range);
            OwnerSlider.SetSliderValue(newValue);
        }
        /// <summary>
        /// Before the first paint the track rectangle is empty, so every point counts as a menu
        /// region.
        /// </summary>
        public override bool IsMenuRegion(PointF point)
        {
            // Returns true ONLY if the point is outside our custom slider track area.
            // This allows the main menu to appear only when right-clicking
            // the edges of the slider (nickname, border), and not the functional parts.
            return !_sliderTrackArea.Contains(point);
        }
    }
}
