using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq; // Required for LINQ extension methods on lists
using System.Collections.Generic; // Required for List

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace NorriNex
{
    /// <summary>
    /// Handles the visual representation (UI) of the Multi-Slider component on the Grasshopper canvas.
    /// Draws the header/controls, the individual slider handles/tracks, and outputs.
    /// </summary>
    public class MultiSliderAttributes : GH_ComponentAttributes
    {
        // Reference to the owning component
        private MultiSliderComponent OwnerSlider => (MultiSliderComponent)Owner;

        // UI Constants
        private const int HEADER_HEIGHT = 24;
        private const int SLIDER_HEIGHT = 24;
        private const int PADDING = 5; // Padding between UI elements or around edges

        // UI Layout Areas (calculated during Layout)
        private RectangleF _headerBounds;
        private RectangleF _playPauseButtonBounds;
        private RectangleF _loopButtonBounds;
        private RectangleF _resetButtonBounds;
        private RectangleF _staggerButtonBounds;
        private List<RectangleF> _sliderNameAreas = new List<RectangleF>(); // Stores the bounds of each slider's nickname
        private List<RectangleF> _sliderTrackAreas = new List<RectangleF>(); // Stores the main track area for mouse interaction

        // Interaction State
        private int _draggingSliderIndex = -1;
        private bool _isPlayPausePressed = false;
        private bool _isLoopPressed = false;
        private bool _isResetPressed = false;
        private bool _isStaggerPressed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiSliderAttributes"/> class.
        /// </summary>
        /// <param name="owner">The owning component instance.</param>
        public MultiSliderAttributes(MultiSliderComponent owner) : base(owner) { }

        #region Tooltip Settings
        public override bool TooltipEnabled => false; // Disable silly tooltip
        #endregion

        #region Layout and Grips

        /// <summary>
        /// Calculates the bounds of the component on the canvas based on the number of sliders and width.
        /// Also positions the input/output grips.
        /// </summary>
        protected override void Layout()
        {
            // Converting to Point snaps the pivot to whole-unit coordinates before the bounds are
            // built from it.
            Pivot = GH_Convert.ToPoint(Pivot); // Ensure pivot is set correctly
            float width = OwnerSlider.UserDefinedWidth ?? 200; // Use user width or default
            // Height grows by one 24-unit row per slider below the 24-unit header. Example: 3
            // sliders give 96.
            int totalHeight = HEADER_HEIGHT + SLIDER_HEIGHT * OwnerSlider.SliderCount;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, totalHeight);

            // Calculate header bounds
            _headerBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, HEADER_HEIGHT);

            // Position input (Product) and output (Sliders) param grips centered on the header row
            // The actual param positions are set in the main component class, this just sets the visual anchor point.
            if (Owner.Params.Output.Count > 0)
            {
                IGH_Param outParam = Owner.Params.Output[0];
                // The output grip sits on the right edge at the header's vertical middle, Y + 12.
                outParam.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Y + HEADER_HEIGHT / 2f);
                outParam.Attributes.Bounds = new RectangleF(outParam.Attributes.Pivot.X, outParam.Attributes.Pivot.Y - 2, 4, 4); // Small square grip
            }
            if (Owner.Params.Input.Count > 0) // Rhino Product Input
            {
                IGH_Param inParam = Owner.Params.Input[0];
                inParam.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Y + HEADER_HEIGHT / 2f);
                // The input grip square is centred on the left edge, while the output square
                // starts at the right edge and extends outward.
                inParam.Attributes.Bounds = new RectangleF(inParam.Attributes.Pivot.X - 2, inParam.Attributes.Pivot.Y - 2, 4, 4); // Small square grip
            }
        }

        /// <summary>
        /// Gets the Grasshopper input grip location (for standard GH wire connection).
        /// </summary>
        public override PointF InputGrip => Owner.Params.Input.Count > 0 ? Owner.Params.Input[0].Attributes.Pivot : base.InputGrip;

        /// <summary>
        /// Gets the output grip location.
        /// </summary>
        public override PointF OutputGrip => Owner.Params.Output.Count > 0 ? Owner.Params.Output[0].Attributes.Pivot : base.OutputGrip;

        #endregion

        #region Drawing

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            // Draw the custom UI on the objects layer, everything else uses the standard rendering
            if (channel == GH_CanvasChannel.Objects)
            {
                // Offsets are drawn to the left of Bounds, outside the background fill, so the
                // order against the background does not hide them.
                RenderOffsetValues(g); // Render offsets outside the main component drawing
                // A transparent capsule is used only to draw the wire grips; it is disposed right
                // after use.
                GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, 4, 0);
                capsule.AddOutputGrip(OutputGrip);
                capsule.AddInputGrip(InputGrip);
                capsule.Render(g, Color.Transparent); // Just draws the grips
                capsule.Dispose();
                // --- Render Sliders or "No Connection" ---
                _sliderTrackAreas.Clear(); // Clear previous hotspots
                _sliderNameAreas.Clear();  // Clear previous hotspots
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // --- Render Main Component Background ---
                using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(245, 245, 245)))
                using (System.Drawing.Drawing2D.GraphicsPath path = GetRoundedRect(Bounds, 4))
                using (Pen borderPen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1))
                {
                    g.FillPath(bgBrush, path);
                    g.DrawPath(borderPen, path);
                }

                // --- Render Header ---
                RenderHeader(g); // Draws the header bounds and generic header content

                // --- Render Sliders Directly ---
                for (int i = 0; i < OwnerSlider.Sliders.Count; i++)
                {
                    RectangleF sliderBounds = new RectangleF(
                        Bounds.X,
                        Bounds.Y + HEADER_HEIGHT + i * SLIDER_HEIGHT,
                        Bounds.Width,
                        SLIDER_HEIGHT
                    );
                    RenderSingleSlider(g, sliderBounds, OwnerSlider.Sliders[i], i);
                }

                // --- Render Input Grip ---
                // We need to manually render the input parameter grip because Attributes.Render is overridden
                if (Owner.Params.Input.Count > 0)
                {
                    // The input parameter's attributes are drawn explicitly on the Objects channel
                    // alongside the custom drawing.
                    Owner.Params.Input[0].Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
                }

                canvas.SetSmartTextRenderingHint(); // Reset text hint if changed by sliders
            }
            else
            {
                // Wires and every other channel keep the standard rendering.
                base.Render(canvas, g, channel);
            }
        }

        private void RenderOffsetValues(Graphics g)
        {
            // Offsets appear only in stagger mode and only with two or more sliders, because the
            // first row never has an offset.
            if (!OwnerSlider.IsStaggerEnabled || OwnerSlider.Sliders.Count <= 1) return;

            using (Font offsetFont = new Font(GH_FontServer.Standard.FontFamily, 7))
            using (SolidBrush textBrush = new SolidBrush(Color.Brown))
            {
                // Start from the second slider, as the first one has no offset
                for (int i = 1; i < OwnerSlider.Sliders.Count; i++)
                {
                    var slider = OwnerSlider.Sliders[i];
                    string offsetText = slider.StartOffset.ToString("F2") + "s";
                    SizeF textSize = g.MeasureString(offsetText, offsetFont);

                    // Calculate position: aligned with the slider row, to the left of the component
                    float y = Bounds.Y + HEADER_HEIGHT + (i * SLIDER_HEIGHT) + (SLIDER_HEIGHT - textSize.Height) / 2;
                    float x = Bounds.Left - PADDING - textSize.Width;

                    g.DrawString(offsetText, offsetFont, textBrush, x, y);
                }
            }
        }

        private void RenderHeader(Graphics g)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // Draw header background
            using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(215, 215, 215))) // #d7d7d7
            using (Pen borderPen = new Pen(Color.FromArgb(160, 160, 160), 1)) // #A0A0A0
            {
                RectangleF headerPathBounds = _headerBounds; // Path for drawing shape
                headerPathBounds.Inflate(-1, -1); // Inset slightly for border
                using (var path = GetRoundedRect(headerPathBounds, 3)) // Subtle rounding
                {
                    g.FillPath(bgBrush, path);
                }
            }

            // --- Calculate Button Bounds (Left Aligned) ---
            float buttonSize = 12;
            float buttonPadding = 4; // Internal padding within clickable area
            // Buttons are centred vertically in the header. Example: header 24 and button 12 give
            // Y + 6.
            float buttonY = _headerBounds.Y + (_headerBounds.Height - buttonSize) / 2;
            // Buttons start 6 units in and step by 16 (12 wide plus 4 gap), so they sit at 6, 22,
            // 38 and 54, and the last ends at 66.
            float buttonX = _headerBounds.Left + buttonPadding + 2; // Start from left padding

            // Play/Pause Button
            _playPauseButtonBounds = new RectangleF(buttonX, buttonY, buttonSize, buttonSize);

            // Loop Button
            buttonX = _playPauseButtonBounds.Right + buttonPadding;
            _loopButtonBounds = new RectangleF(buttonX, buttonY, buttonSize, buttonSize);

            // Reset Button
            buttonX = _loopButtonBounds.Right + buttonPadding;
            _resetButtonBounds = new RectangleF(buttonX, buttonY, buttonSize, buttonSize);
            buttonX = _resetButtonBounds.Right + buttonPadding;
            _staggerButtonBounds = new RectangleF(buttonX, buttonY, buttonSize, buttonSize);

            // --- Draw Centered Text ---
            RectangleF textArea = _headerBounds;
            // The title is centred only in the space to the right of the last button, so it never
            // overlaps them.
            textArea.X = _staggerButtonBounds.Right; // Start text after the rightmost button
            textArea.Width = _headerBounds.Right - textArea.X; // Give remaining width

            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            using (Font titleFont = new Font(GH_FontServer.Standard.FontFamily, 8, FontStyle.Bold))
            {
                g.DrawString("Multi-Slider", titleFont, textBrush, textArea, GH_TextRenderingConstants.CenterCenter);
            }

            // --- Draw Control Buttons ---
            bool isAnimating = OwnerSlider.Sliders.Any(s => s.IsAnimate || s.ScheduledStartTime.HasValue);
            DrawPlayPauseButton(g, _playPauseButtonBounds, isAnimating, _isPlayPausePressed);
            bool isLooping = OwnerSlider.Sliders.Any(s => s.IsLoop);
            bool isStaggered = OwnerSlider.IsStaggerEnabled;

            // A button is enabled if stagger mode is OFF.
            // If stagger mode is ON, the button is disabled (forced OFF by logic).
            bool isLoopButtonEnabled = !isStaggered;

            // With stagger on, the loop button always looks off, whatever the sliders' own IsLoop
            // flags are.
            bool isLoopVisuallyOn = !isStaggered && isLooping;

            DrawLoopButton(g, _loopButtonBounds, isLoopVisuallyOn, _isLoopPressed, isLoopButtonEnabled);
            DrawResetButton(g, _resetButtonBounds, _isResetPressed);
            DrawStaggerButton(g, _staggerButtonBounds, isStaggered, _isStaggerPressed);
        }

        // --- Helper methods for drawing the buttons ---
        // --- Note: These now accept RectangleF bounds ---

        private void DrawPlayPauseButton(Graphics g, RectangleF bounds, bool isPause, bool isPressed)
        {
            using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(205, 205, 205)))
            using (SolidBrush iconBrush = new SolidBrush(Color.Black))
            using (Pen borderPen = new Pen(Color.Black, 1))
            {
                g.FillEllipse(bgBrush, bounds);

                if (isPause) // Draw Pause Icon (Two bars)
                {
                    float barWidth = bounds.Width / 5;
                    float barHeight = bounds.Height / 2.5f;
                    // Bars are one fifth of the width and 1/2.5 of the height. Example: a 12-unit
                    // button gives bars 2.4 by 4.8 with a 1.2 gap centred on the middle.
                    RectangleF rect1 = new RectangleF(bounds.X + bounds.Width / 2 - barWidth * 1.25f, bounds.Y + (bounds.Height - barHeight) / 2, barWidth, barHeight);
                    RectangleF rect2 = new RectangleF(bounds.X + bounds.Width / 2 + barWidth * 0.25f, bounds.Y + (bounds.Height - barHeight) / 2, barWidth, barHeight);
                    g.FillRectangle(iconBrush, rect1);
                    g.FillRectangle(iconBrush, rect2);
                }
                else // Draw Play Icon (Triangle)
                {
                    PointF p1 = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.25f);
                    PointF p2 = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.75f);
                    PointF p3 = new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.5f);
                    g.FillPolygon(iconBrush, new PointF[] { p1, p2, p3 });
                }

                // The translucent dark overlay marks the pressed state, and it is drawn before the
                // border so the outline stays on top.
                if (isPressed) g.FillEllipse(new SolidBrush(Color.FromArgb(80, 0, 0, 0)), bounds);
                g.DrawEllipse(borderPen, bounds);
            }
        }
        private void DrawLoopButton(Graphics g, RectangleF bounds, bool isToggled, bool isPressed, bool isEnabled)
        {
            Color bgColor = isEnabled
                ? (isToggled ? Color.FromArgb(180, 80, 255, 80) : Color.FromArgb(205, 205, 205))
                : Color.FromArgb(235, 235, 235);

            Color textColor = isEnabled ? Color.Black : Color.FromArgb(150, 150, 150);
            Color borderColor = isEnabled ? Color.Black : Color.FromArgb(180, 180, 180);

            using (SolidBrush bgBrush = new SolidBrush(bgColor))
            using (SolidBrush textBrush = new SolidBrush(textColor))
            using (Pen borderPen = new Pen(borderColor, 1))
            using (Font loopFont = new Font(GH_FontServer.Standard.FontFamily, 7, FontStyle.Bold))
            {
                g.FillEllipse(bgBrush, bounds);
                g.DrawString("L", loopFont, textBrush, bounds, GH_TextRenderingConstants.CenterCenter);
                // A disabled loop button never shows pressed; this matches MouseDown, which does
                // not set the flag while stagger is on.
                if (isPressed && isEnabled) g.FillEllipse(new SolidBrush(Color.FromArgb(80, 0, 0, 0)), bounds);
                g.DrawEllipse(borderPen, bounds);
            }
        }
        private void DrawResetButton(Graphics g, RectangleF bounds, bool isPressed)
        {
            using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(205, 205, 205)))
            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            using (Pen borderPen = new Pen(Color.Black, 1))
            using (Font resetFont = new Font(GH_FontServer.Standard.FontFamily, 7, FontStyle.Bold))
            {
                g.FillEllipse(bgBrush, bounds);
                g.DrawString("R", resetFont, textBrush, bounds, GH_TextRenderingConstants.CenterCenter); // Reset text
                if (isPressed) g.FillEllipse(new SolidBrush(Color.FromArgb(80, 0, 0, 0)), bounds);
                g.DrawEllipse(borderPen, bounds);
            }
        }

        private void DrawStaggerButton(Graphics g, RectangleF bounds, bool isToggled, bool isPressed)
        {
            Color bgColor = isToggled ? Color.FromArgb(220, 255, 165, 0) : Color.FromArgb(205, 205, 205);

            using (SolidBrush bgBrush = new SolidBrush(bgColor))
            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            using (Pen borderPen = new Pen(Color.Black, 1))
            using (Font staggerFont = new Font(GH_FontServer.Standard.FontFamily, 7, FontStyle.Bold))
            {
                g.FillEllipse(bgBrush, bounds);
                g.DrawString("S", staggerFont, textBrush, bounds, GH_TextRenderingConstants.CenterCenter);
                if (isPressed) g.FillEllipse(new SolidBrush(Color.FromArgb(80, 0, 0, 0)), bounds);
                g.DrawEllipse(borderPen, bounds);
            }
        }

        /// <summary>
        /// Draws a single slider row, including its name and the slider track/handle.
        /// </summary>
        /// <param name="g">The graphics context.</param>
        /// <param name="sliderBounds">The rectangle area allocated for this slider row.</param>
        /// <param name="slider">The SliderState object for this row.</param>
        /// <param name="index">The index of the slider.</param>
        private void RenderSingleSlider(Graphics g, RectangleF sliderBounds, SliderState slider, int index)
        {
            Font defaultFont = GH_FontServer.Standard;
            RectangleF nameBounds = RectangleF.Empty; // Reset name bounds

            // --- 1. Draw Slider Name & Create Interactive Bounds ---
            string nickName = string.IsNullOrWhiteSpace(slider.NickName) ? "Slider" : slider.NickName.Trim();
            SizeF textSize = g.MeasureString(nickName, defaultFont);

            // Define the nickname's clickable area
            nameBounds = new RectangleF(
                sliderBounds.Left + 2,
                sliderBounds.Y + 2,
                textSize.Width + 8, // Add some padding
                sliderBounds.Height - 4
            );
            // Name areas are appended in row order, so index i refers to Sliders[i] for
            // right-click and double-click.
            _sliderNameAreas.Add(nameBounds); // Store for double-click hit testing

            // Draw background for the nickname
            using (SolidBrush nickBrush = new SolidBrush(Color.FromArgb(200, 200, 200)))
            using (System.Drawing.Drawing2D.GraphicsPath path = GetRoundedRect(nameBounds, 3))
            {
                g.FillPath(nickBrush, path);
            }

            // Draw the nickname text
            using (SolidBrush nickTextBrush = new SolidBrush(Color.Black))
            {
                g.DrawString(nickName, defaultFont, nickTextBrush, nameBounds, GH_TextRenderingConstants.CenterCenter);
            }

            // --- 2. Define Slider Track Area (Remaining Space) ---
            float trackStartX = nameBounds.Right + 5; // Start track after nickname area + padding
            RectangleF trackBounds = new RectangleF(
                trackStartX,
                sliderBounds.Y, // Track spans full height of the slider row
                sliderBounds.Right - trackStartX - 5, // Use remaining width minus padding
                sliderBounds.Height
            );
            // The track area is stored before the width check below, so a row too narrow to draw
            // still keeps its slot and list index i always matches Sliders[i] for hit testing.
            _sliderTrackAreas.Add(trackBounds); // Store for mouse hit testing

            // Below 20 units nothing of the track, value or handle is drawn, but the row stays
            // hit-testable.
            if (trackBounds.Width < 20) return; // Not enough space to draw track

            double valueRange = slider.MaxValue - slider.MinValue;
            // A zero range puts the handle at the far left, and out-of-range values are clamped to
            // 0..1. Example: min 0, max 10, value 2.5 gives ratio 0.25.
            double valueRatio = valueRange == 0 ? 0 : Math.Max(0, Math.Min(1, (slider.CurrentValue - slider.MinValue) / valueRange));

            float trackY = trackBounds.Y + trackBounds.Height / 2;
            float handleWidth = 4;
            // The handle width is subtracted so that at ratio 1 the handle's right edge meets the
            // track's right edge. Example: width 100 at ratio 1 gives X + 96.
            float handleX = trackBounds.X + (float)(valueRatio * (trackBounds.Width - handleWidth));
            RectangleF handleBounds = new RectangleF(
                handleX,
                trackBounds.Y + 4, // Slightly smaller height
                handleWidth,
                trackBounds.Height - 8
            );

            // Draw Track Line
            using (Pen trackPen = new Pen(Color.FromArgb(100, 180, 180, 180), 1))
            {
                g.DrawLine(trackPen, trackBounds.Left, trackY, trackBounds.Right, trackY);
            }

            // Draw Track Fill (Value indicator)
            using (Pen fillPen = new Pen(Color.FromArgb(100, Color.Red), 1.5f))
            {
                g.DrawLine(fillPen, trackBounds.Left, trackY, handleBounds.X, trackY);
            }

            // Integer sliders always show zero decimals, whatever DecimalPlaces holds.
            int displayDecimalPlaces = slider.UseIntegerValues ? 0 : slider.DecimalPlaces;
            string displayValue = slider.CurrentValue.ToString(string.Format("F{0}", displayDecimalPlaces));
            using (Font valueFont = new Font(defaultFont.FontFamily, 8))
            using (SolidBrush valueBrush = new SolidBrush(Color.Black))
            {
                SizeF valueTextSize = g.MeasureString(displayValue, valueFont);
                float valueTextY = trackBounds.Y + (trackBounds.Height - valueTextSize.Height) / 2;

                // Position text based on handle position to avoid overlap
                float valueTextX = (valueRatio < 0.5f) // Handle is on the left half
                    ? handleBounds.Right + 3 // Place text to the right of the handle
                    : handleBounds.Left - valueTextSize.Width - 3; // Place text to the left of the handle

                // Clamp X position to stay within the track bounds
                valueTextX = Math.Max(trackBounds.Left, Math.Min(trackBounds.Right - valueTextSize.Width, valueTextX));

                g.DrawString(displayValue, valueFont, valueBrush, new PointF(valueTextX, valueTextY));
            }

            // Draw Handle
            bool isDragging = _draggingSliderIndex == index;
            // Precedence is dragging, then scheduled start, then normal, so a dragged slider shows
            // blue even while it waits for its start.
            Color handleColor = isDragging ? Color.FromArgb(220, 120, 160, 255) : // Light blue when dragging
                               slider.ScheduledStartTime.HasValue ? Color.FromArgb(200, 255, 165, 0) :   // Orange when waiting
                               Color.FromArgb(200, 100, 150, 255);  // Standard blue
            using (SolidBrush handleBrush = new SolidBrush(handleColor))
            using (Pen handleBorderPen = new Pen(Color.FromArgb(50, 100, 200)))
            {
                g.FillRectangle(handleBrush, handleBounds);
                g.DrawRectangle(handleBorderPen, Rectangle.Round(handleBounds));
            }
        }

        /// <summary>
        /// Creates a GraphicsPath representing a rounded rectangle.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            // A zero or negative radius gives a plain rectangle.
            if (radius <= 0) { path.AddRectangle(rect); return path; }

            // The corners assume the diameter fits within the rectangle's width and height; the
            // arc box moves clockwise from top-left.
            float diameter = radius * 2;
            RectangleF arc = new RectangleF(rect.Location, new SizeF(diameter, diameter));

            path.AddArc(arc, 180, 90); // Top-left
            arc.X = rect.Right - diameter;
            path.AddArc(arc, 270, 90); // Top-right
            arc.Y = rect.Bottom - diameter;
            path.AddArc(arc, 0, 90); // Bottom-right
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90); // Bottom-left
            path.CloseFigure();
            return path;
        }

        #endregion

        #region Mouse Interaction

        /// <summary>
        /// Handles the start of dragging a slider handle or initiating animation scheduling.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Header buttons are tested before slider tracks, so a press on a button never starts
            // a drag.
            if (e.Button == MouseButtons.Left)
            {
                if (_playPauseButtonBounds.Contains(e.CanvasLocation))
                {
                    _isPlayPausePressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                // While stagger is on, a press on the loop button is not taken and falls through
                // to the track check and then the base handler.
                if (_loopButtonBounds.Contains(e.CanvasLocation) && !OwnerSlider.IsStaggerEnabled)
                {
                    _isLoopPressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                if (_resetButtonBounds.Contains(e.CanvasLocation))
                {
                    _isResetPressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                if (_staggerButtonBounds.Contains(e.CanvasLocation))
                {
                    _isStaggerPressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                
                // Existing slider drag logic
                for (int i = 0; i < _sliderTrackAreas.Count; ++i)
                {
                    if (_sliderTrackAreas[i].Contains(e.CanvasLocation))
                    {
                        _draggingSliderIndex = i;
                        // The undo record is taken once at mouse-down, so a whole drag undoes as
                        // one step rather than one per move.
                        Owner.RecordUndoEvent("Set Multi-Slider Value");
                        UpdateValueFromMousePosition(e.CanvasLocation, i);
                        OwnerSlider.ExpireSolution(true);
                        sender.Refresh();
                        // Capture routes later move and up events here even after the cursor
                        // leaves the component, until MouseUp returns Release.
                        return GH_ObjectResponse.Capture;
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                for (int i = 0; i < _sliderNameAreas.Count; ++i)
                {
                    if (_sliderNameAreas[i].Contains(e.CanvasLocation))
                    {
                        // This records which row the context menu applies to; -1 below means the
                        // whole component.
                        OwnerSlider.MenuTargetSliderIndex = i; // Store which slider was right-clicked
                        // The response will trigger the context menu defined in the component
                        return GH_ObjectResponse.Handled;
                    }
                }

                // If not on any specific slider, show the generic (header) menu
                if (Bounds.Contains(e.CanvasLocation))
                {
                    OwnerSlider.MenuTargetSliderIndex = -1; // Signal it's the generic menu
                    return GH_ObjectResponse.Handled; // Let the component show its context menu
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Stops dragging when the mouse button is released.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Each button acts only if the release is still inside the bounds it was pressed in;
            // dragging off before release cancels the action but still clears the pressed state.
            bool handled = false;
            if (_isPlayPausePressed)
            {
                _isPlayPausePressed = false;
                handled = true;
                if (_playPauseButtonBounds.Contains(e.CanvasLocation)) OwnerSlider.ToggleAnimateAll();
            }
            if (_isLoopPressed)
            {
                _isLoopPressed = false;
                handled = true;
                if (_loopButtonBounds.Contains(e.CanvasLocation)) OwnerSlider.ToggleLoopAll();
            }
            if (_isResetPressed)
            {
                _isResetPressed = false;
                handled = true;
                if (_resetButtonBounds.Contains(e.CanvasLocation)) OwnerSlider.ResetAll();
            }
            if (_isStaggerPressed)
            {
                _isStaggerPressed = false;
                handled = true;
                if (_staggerButtonBounds.Contains(e.CanvasLocation)) OwnerSlider.ToggleStaggerMode();
            }
            // Ending a drag needs no value update here, because the last move already set it.
            if (_draggingSliderIndex != -1)
            {
                _draggingSliderIndex = -1; // Stop dragging
                handled = true;
            }

            if (handled)
            {
                sender.Refresh();
                // Release ends the capture started at mouse-down.
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Updates the slider's value if the user is currently dragging a handle.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_draggingSliderIndex != -1)
            {
                // Each move recomputes the value from the row fixed at mouse-down, even if the
                // cursor drifts into another row.
                UpdateValueFromMousePosition(e.CanvasLocation, _draggingSliderIndex);
                OwnerSlider.ExpireSolution(true);
                return GH_ObjectResponse.Handled; // Consume event while dragging
            }
            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Handles double-clicks, specifically for toggling animation on a slider by clicking its nickname.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {     
            // Check if double-click was inside a nickname area (toggle animation)
            for (int i = 0; i < _sliderNameAreas.Count; ++i)
            {
                if (_sliderNameAreas[i].Contains(e.CanvasLocation))
                {
                    SliderState slider = OwnerSlider.Sliders[i];
                    Owner.RecordUndoEvent("Toggle Slider Animation");
                    slider.IsAnimate = !slider.IsAnimate; // Toggle animation state

                    // If toggling ON manually, start it immediately (no delay)
                    if (slider.IsAnimate)
                    {
                        // Turning animation on starts it at once with no stagger delay; turning it
                        // off only clears the flag here.
                        OwnerSlider.StartOrResumeAnimation(slider);
                    }

                    OwnerSlider.ExpireSolution(true); // Redraw needed (button state) and potentially recalc if needed
                    return GH_ObjectResponse.Handled;
                }
            }

            // If double-click was on the main background/header (but not sliders), do nothing
            if (Bounds.Contains(e.CanvasLocation))
            {
                // Double-clicks elsewhere on the component are consumed so the base handler does
                // not act on them.
                return GH_ObjectResponse.Handled; // Consume event if on component background
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Updates the value of the specified slider based on the mouse's horizontal position within its track area.
        /// </summary>
        /// <param name="mousePos">The current mouse position on the canvas.</param>
        /// <param name="sliderIndex">The index of the slider being updated.</param>
        private void UpdateValueFromMousePosition(PointF mousePos, int sliderIndex)
        {
            // Track areas are refilled only during Render, so their count can differ from Sliders
            // until the next redraw; an out-of-range index leaves the value unchanged.
            if (sliderIndex >= OwnerSlider.Sliders.Count || sliderIndex >= _sliderTrackAreas.Count) return;

            SliderState slider = OwnerSlider.Sliders[sliderIndex];
            RectangleF trackBounds = _sliderTrackAreas[sliderIndex]; // Use the stored track area

            // This also rejects an inverted range, not just an empty one, so such a slider cannot
            // be dragged.
            if (slider.MaxValue <= slider.MinValue) return; // Avoid division by zero

            // Calculate ratio based on mouse X relative to the *track* bounds
            float mouseX = mousePos.X - trackBounds.X;
            // Clamping lets a captured drag outside the track pin to the ends. Example: track
            // X=100, width 200, mouse X=150 gives ratio 0.25, so min 0 and max 10 give 2.5.
            float ratio = Math.Max(0, Math.Min(1, mouseX / trackBounds.Width));
            double valueRange = slider.MaxValue - slider.MinValue;
            double newValue = slider.MinValue + ratio * valueRange;

            OwnerSlider.SetSliderValue(slider, newValue); // Set value without starting animation
        }

        #endregion
    } // End of MultiSliderAttributes class
}
