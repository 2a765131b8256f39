/*
 * Draws and drives a custom Grasshopper canvas interface for a calculator component: a display, a
 * history panel and a grid of clickable buttons, with mouse and keyboard input forwarded to the
 * owning ScientificCalculator. Layout computes a fixed rectangle for each button and stores them
 * in a dictionary keyed by label. That same label is what Render paints, what hit testing returns
 * and what HandleButtonClick receives. The mouse handlers update hoveredButton and pressedButton
 * and expire the display, so Render repaints the new state and reads GetDisplay and GetHistory
 * from the owner each time. Key presses map to the same labels and briefly show the matching
 * button as pressed. Hit tests find nothing until Layout has filled the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace NorriNex
{
    /// <summary>
    /// Replaces the default component look with a fixed 340 by 500 panel. All geometry is in canvas
    /// coordinates derived from Pivot, so it is rebuilt each time Layout runs.
    /// </summary>
    public class ScientificCalculatorAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Layout sets these rectangles and Render reads them. Both span the panel width less a
        /// 16-unit margin on each side, which comes to 308 units.
        /// </summary>
        private RectangleF displayArea;
        private RectangleF historyArea;
        /// <summary>
        /// Maps each button label to its hit and draw rectangle. Each label also serves as the
        /// command string sent to HandleButtonClick and is compared with hoveredButton and
        /// pressedButton.
        /// </summary>
        private Dictionary<string, RectangleF> buttons = new Dictionary<string, RectangleF>();
        /// <summary>
        /// An empty string means no button is hovered or pressed, and every comparison in the
        /// handlers and in Render relies on that.
        /// </summary>
        private string hoveredButton = "";
        private string pressedButton = "";

        public ScientificCalculatorAttributes(ScientificCalculator owner) : base(owner) { }

        /// <summary>
        /// Returning false stops the canvas from showing a tooltip while the cursor is over the
        /// calculator.
        /// </summary>
        public override bool TooltipEnabled => false;

        protected override void Layout()
        {
            var calc = Owner as ScientificCalculator;
            Pivot = GH_Convert.ToPoint(Pivot);  // Force integer
            
            // Fixed size
            Bounds = new RectangleF(
                Pivot.X, 
                Pivot.Y,
                340,  // width
                500); // height

            float margin = 16;
            // Worked positions: the display runs from Pivot.Y + 16 to +66. The history box starts
            // 8 units lower at +74 and ends at +129, and the first button row starts one margin
            // further down at +145.
            displayArea = new RectangleF(Bounds.X + margin, Bounds.Y + margin, Bounds.Width - 2 * margin, 50);
            historyArea = new RectangleF(Bounds.X + margin, displayArea.Bottom + 8, Bounds.Width - 2 * margin, 55);

            // Button layout
            float buttonSpace = Bounds.Width - 2 * margin;
            float buttonHeight = 42;   // button height
            float buttonSpacing = 6;
            float startX = Bounds.X + margin;
            float startY = historyArea.Bottom + margin;

            buttons.Clear();

            // Scientific function rows
            string[] sciFunctions = { "sin", "cos", "tan", "log", "ln", "π", "√", "x²", "1/x", "^", "mod", "e" };
            // Six columns share 308 units with five 6-unit gaps, so each button is (308 - 30) / 6
            // ≈ 46.3 wide. The twelve functions fill two rows through row = i / 6 and col = i % 6.
            float sciBtnWidth = (buttonSpace - 5 * buttonSpacing) / 6;
            
            for (int i = 0; i < sciFunctions.Length; i++)
            {
                int row = i / 6;
                int col = i % 6;
                buttons[sciFunctions[i]] = new RectangleF(
                    startX + col * (sciBtnWidth + buttonSpacing),
                    startY + row * (buttonHeight + buttonSpacing),
                    sciBtnWidth,
                    buttonHeight
                );
            }

            // Regular calculator buttons
            startY += 2 * (buttonHeight + buttonSpacing);
            // The regular grid starts 2 × (42 + 6) = 96 units below the function rows, at Pivot.Y
            // + 241. Its nineteen labels fill four columns over five rows.
            string[] buttonTexts = { "C", "CE", "⌫", "÷", "7", "8", "9", "×", "4", "5", "6", "-", "1", "2", "3", "+", "0", ".", "=" };
            
            // Four columns with three gaps give (308 - 18) / 4 = 72.5 units per button.
            float btnWidth = (buttonSpace - 3 * buttonSpacing) / 4;
            int r = 0, c = 0;
            foreach (var text in buttonTexts)
            {
                float w = btnWidth;
                // The two-column span comes to 2 × 72.5 + 6 = 151 units, since it includes the gap
                // between the columns.
                if (text == "0") w = btnWidth * 2 + buttonSpacing; // Double width for 0
                
                buttons[text] = new RectangleF(
                    startX + c * (btnWidth + buttonSpacing),
                    startY + r * (buttonHeight + buttonSpacing),
                    w, buttonHeight
                );
                
                c++;
                // Trace of the last row: "0" takes columns 0 and 1, so c jumps to 2. "." then
                // lands in column 2 and "=" in column 3, after which c exceeds 3 and wraps. That
                // row ends at Pivot.Y + 475, inside the 500-unit height.
                if (text == "0") c++; // Skip one column for 0
                if (c > 3)
                {
                    c = 0;
                    r++;
                }
            }

            // Bounds is snapped to an integer rectangle. Two copies, each 14 units narrower and
            // cut to heights 130 and 140, are passed to LayoutOutputParams to place the output
            // parameters.
            var bounds = GH_Convert.ToRectangle(Bounds);
            var resultBounds = GH_Convert.ToRectangle(Bounds);
            var errorBounds = GH_Convert.ToRectangle(Bounds);
            
            Bounds = bounds;
            resultBounds.Height = 130;
            resultBounds.Width = (int)Bounds.Width - 14;
            errorBounds.Height = 140;
            errorBounds.Width = (int)Bounds.Width - 14;
            
            LayoutOutputParams(calc, resultBounds);
            LayoutOutputParams(calc, errorBounds);
        }

        /// <summary>
        /// Only a left press inside a button is taken. Its label is recorded as pressed, a redraw
        /// shows it sunk, and Capture keeps mouse events coming here until release. Any other press
        /// falls through to base handling.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                foreach (var kvp in buttons)
                {
                    if (kvp.Value.Contains(e.CanvasLocation))
                    {
                        pressedButton = kvp.Key;
                        Owner.OnDisplayExpired(true);
                        return GH_ObjectResponse.Capture;
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The action fires only when the release lands inside the same button that was
            // pressed. Releasing over another button or off the panel cancels the click. Either
            // way the pressed state is cleared, the view is redrawn and capture is released.
            if (e.Button == MouseButtons.Left && pressedButton != "")
            {
                if (buttons.TryGetValue(pressedButton, out RectangleF buttonRect) && 
                    buttonRect.Contains(e.CanvasLocation))
                {
                    var calc = Owner as ScientificCalculator;
                    calc.HandleButtonClick(pressedButton);
                }
                pressedButton = "";
                Owner.OnDisplayExpired(true);
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Finds the button under the cursor, or none. No two button rectangles from Layout
            // overlap, so at most one can match.
            string newHovered = "";
            foreach (var kvp in buttons)
            {
                if (kvp.Value.Contains(e.CanvasLocation))
                {
                    newHovered = kvp.Key;
                    break;
                }
            }

            // The display is redrawn only when the hovered label changes, so moving within one
            // button or across empty space does not keep expiring it.
            if (newHovered != hoveredButton)
            {
                hoveredButton = newHovered;
                Owner.OnDisplayExpired(true);  // This triggers a redraw
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Handled; // Prevent opening parameter dialog
        }

        /// <summary>
        /// Builds a closed outline from four quarter arcs, going clockwise from top-left (180° to
        /// 270°) to top-right, bottom-right and bottom-left. The path joins consecutive arcs with
        /// straight edges. A radius of 4 uses 8 × 8 arc boxes, and a zero or negative radius gives
        /// a plain rectangle. The caller disposes the returned path.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }

            float diameter = radius * 2;
            var arc = new RectangleF(rect.Location, new SizeF(diameter, diameter));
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

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Only the Objects channel is custom drawn; every other channel goes to the base
            // renderer.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
                return;
            }

            Bounds.Inflate(-5, -5);

            // Draw capsule with proper grips
            var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal, 0, 0);
            
            // Adjust grip positions to be relative to new bounds
            capsule.AddOutputGrip(new PointF(OutputGrip.X, Bounds.Y + 35));
            // The grips sit at fixed heights 35 and 105 below the top, using the X coordinate of
            // OutputGrip.
            capsule.AddOutputGrip(new PointF(OutputGrip.X, Bounds.Y + 105));
            
            // The capsule is painted first so its grips appear, and the custom background drawn
            // next paints over its body. It holds GDI resources, hence the explicit Dispose.
            capsule.Render(graphics, Color.Transparent);
            capsule.Dispose();

            // Enable smooth rendering
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            var calc = Owner as ScientificCalculator;

            // Draw shadow with rounded corners
            using (var shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
            using (var shadowPath = GetRoundedRect(
                new RectangleF(Bounds.X + 4, Bounds.Y + 4, Bounds.Width, Bounds.Height), 6))
            {
                // The shadow is the rounded outline shifted 4 units right and down at alpha 30. It
                // is drawn before the panel, so only its offset edge stays visible.
                graphics.FillPath(shadowBrush, shadowPath);
            }

            // Main background with border
            using (var bgBrush = new LinearGradientBrush(Bounds,
                Color.FromArgb(245, 245, 245),
                Color.FromArgb(235, 235, 235),
                LinearGradientMode.Vertical))
            using (var borderPen = new Pen(Color.FromArgb(200, 200, 200), 1))
            using (var path = GetRoundedRect(Bounds, 4))
            {
                graphics.FillPath(bgBrush, path);
                graphics.DrawPath(borderPen, path);
            }

            // Display area
            using (var displayBrush = new LinearGradientBrush(
                displayArea,
                Color.FromArgb(20, 20, 20),
                Color.FromArgb(40, 40, 40),
                LinearGradientMode.Vertical))
            using (var textBrush = new SolidBrush(Color.FromArgb(0, 255, 100)))
            using (var displayFont = new Font("Consolas", 20, FontStyle.Bold))
            using (var displayPath = GetRoundedRect(displayArea, 6))
            using (var displayBorder = new Pen(Color.FromArgb(10, 10, 10), 2))
            {
                // The display text is right-aligned and vertically centred, with 12 units of
                // padding at each side.
                graphics.FillPath(displayBrush, displayPath);
                graphics.DrawPath(displayBorder, displayPath);

                // Draw the display text
                string displayText = calc.GetDisplay();
                var format = new StringFormat 
                { 
                    Alignment = StringAlignment.Far,
                    LineAlignment = StringAlignment.Center
                };
                var textRect = new RectangleF(
                    displayArea.X + 12, 
                    displayArea.Y,
                    displayArea.Width - 24, 
                    displayArea.Height
                );
                graphics.DrawString(displayText, displayFont, textBrush, textRect, format);
            }

            // History area
            using (var historyBackBrush = new SolidBrush(Color.FromArgb(248, 248, 248)))
            using (var historyTextBrush = new SolidBrush(Color.FromArgb(120, 120, 120)))
            using (var historyFont = new Font("Segoe UI", 9))
            using (var historyPath = GetRoundedRect(historyArea, 4))
            using (var historyBorder = new Pen(Color.FromArgb(220, 220, 220), 1))
            {
                graphics.FillPath(historyBackBrush, historyPath);
                graphics.DrawPath(historyBorder, historyPath);

                // Take(3) shows only the first three entries in the order GetHistory yields them.
                // Lines are 16 units apart, starting 6 below the top.
                var history = calc.GetHistory();
                float y = historyArea.Y + 6;
                
                // Show up to 3 calculations
                var oldClip = graphics.Clip;
                // Clipping to the history box keeps long entries inside its border. The previous
                // clip is restored afterwards so the buttons are not cut off.
                graphics.SetClip(historyArea);
                foreach (var item in history.Take(3))
                {
                    graphics.DrawString(item, historyFont, historyTextBrush, 
                        historyArea.X + 8, y);
                    y += 16;
                }
                graphics.Clip = oldClip;
            }

            // Modern buttons
            using (var regularFont = new Font("Segoe UI", 12, FontStyle.Regular))
            using (var boldFont = new Font("Segoe UI", 16, FontStyle.Bold))
            {
                foreach (var btn in buttons)
                {
                    bool isHovered = hoveredButton == btn.Key;
                    bool isPressed = pressedButton == btn.Key;
                    var rect = btn.Value;

                    // Determine button type and colors
                    Color baseColor;
                    Color textColor = Color.Black;
                    Font textFont = regularFont;

                    // These are substring tests, so any label found inside the string matches. For
                    // example, "CE" matches "C,CE,⌫" and "." matches the digit set. Labels outside
                    // all three groups, which are the scientific functions, fall to amber.
                    if ("0123456789.".Contains(btn.Key))
                    {
                        baseColor = Color.White;  // Number buttons
                        textFont = boldFont;
                    }
                    else if ("+-×÷=".Contains(btn.Key))
                    {
                        baseColor = Color.FromArgb(70, 130, 180);  // Steel Blue for operators
                        textColor = Color.White;
                        textFont = boldFont;
                    }
                    else if ("C,CE,⌫".Contains(btn.Key))
                    {
                        baseColor = Color.FromArgb(220, 53, 69);  // Red for clear buttons
                        textColor = Color.White;
                    }
                    else
                    {
                        baseColor = Color.FromArgb(255, 193, 7);  // Yellow/Amber for functions
                    }

                    // Adjust colors for interaction states
                    if (isHovered && !isPressed)
                        baseColor = ControlPaint.Light(baseColor, 0.2f);

                    // A pressed button gets a 1-unit offset and an unpressed one gets 3. The
                    // pressed body is drawn at the shifted position over its own shadow, so it
                    // looks pushed down. Hover lightening applies only when the button is not
                    // pressed.
                    float offset = isPressed ? 1 : 3;

                    // Draw shadow with more depth
                    var shadowRect = rect;
                    shadowRect.Offset(0, offset);

                    using (var shadowBrush = new SolidBrush(Color.FromArgb(40, 0, 0, 0)))
                    using (var shadowPath = GetRoundedRect(shadowRect, 4))
                    {
                        graphics.FillPath(shadowBrush, shadowPath);
                    }

                    // Draw button body with enhanced gradient
                    var buttonRect = isPressed ? shadowRect : rect;
                    // The body gradient runs from 10% lighter to 10% darker than the base colour,
                    // and the border is 20% darker.
                    using (var buttonBrush = new LinearGradientBrush(buttonRect,
                        ControlPaint.Light(baseColor, 0.1f),
                        ControlPaint.Dark(baseColor, 0.1f),
                        LinearGradientMode.Vertical))
                    using (var buttonPath = GetRoundedRect(buttonRect, 4))
                    using (var buttonPen = new Pen(ControlPaint.Dark(baseColor, 0.2f), 1))
                    {
                        graphics.FillPath(buttonBrush, buttonPath);
                        graphics.DrawPath(buttonPen, buttonPath);
                    }

                    // Add highlight on top for 3D effect
                    if (!isPressed)
                    {
                        var highlightSize = new RectangleF(
                            buttonRect.X,
                            buttonRect.Y,
                            buttonRect.Width,
                            buttonRect.Height * 0.5f);

                        using (var highlightBrush = new LinearGradientBrush(
                            highlightSize,
                            Color.FromArgb(60, 255, 255, 255),
                            Color.FromArgb(10, 255, 255, 255),
                            LinearGradientMode.Vertical))
                        {
                            // The gloss covers the top 40% of the button, inset by 1 unit, while
                            // its brush spans the top half. The highlight therefore fades from
                            // faint white toward nearly clear.
                            var topRect = buttonRect;
                            topRect.Height *= 0.4f;
                            topRect.Inflate(-1, -1);
                            using (var highlightPath = GetRoundedRect(topRect, 2))
                            {
                                graphics.FillPath(highlightBrush, highlightPath);
                            }
                        }
                    }

                    // Draw button text with subtle shadow
                    var format = new StringFormat 
                    { 
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    };
                    
                    using (var textBrush = new SolidBrush(textColor))
                    using (var shadowBrush = new SolidBrush(Color.FromArgb(isPressed ? 10 : 50, 0, 0, 0)))
                    {
                        // The label is drawn twice: first a dark copy 1 unit lower, fainter when
                        // pressed (alpha 10 versus 50), then the coloured text on top.
                        var textRect = buttonRect;
                        textRect.Offset(0, 1);
                        graphics.DrawString(btn.Key, textFont, shadowBrush, textRect, format);
                        graphics.DrawString(btn.Key, textFont, textBrush, buttonRect, format);
                    }
                }
            }
        }

        // Add keyboard support
        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            // Keys are turned into the same labels the on-screen buttons use, so pressedButton
            // gives visual feedback and HandleButtonClick performs the action. Top-row digits
            // count only when no modifier is held, while numpad digits always count.
            var calc = Owner as ScientificCalculator;
            string key = "";

            // Digits (both main and numpad)
            if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
                key = ((int)(e.KeyCode - Keys.NumPad0)).ToString();
            else if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9 && e.Modifiers == Keys.None)
                key = ((int)(e.KeyCode - Keys.D0)).ToString();
            
            // Operations (both main and numpad)
            else switch (e.KeyCode)
            {
                // Numpad and editing keys
                case Keys.Add: key = "+"; break;
                case Keys.Subtract: key = "-"; break;
                case Keys.Multiply: key = "×"; break;
                case Keys.Divide: key = "÷"; break;
                // Enter maps to "=", Delete to "C" and Backspace to the "⌫" label.
                case Keys.Return: key = "="; break;
                case Keys.Delete: key = "C"; break;
                case Keys.Back: key = "⌫"; break;
                case Keys.Decimal: key = "."; break;
                
                // Main row operations
                case Keys.Oemplus:
                    // With Shift, this key gives "+"; without it, "=".
                    key = e.Shift ? "+" : "=";  // Only treat '=' as '=' without shift
                    break;
                case Keys.OemMinus:
                    key = "-";
                    break;
                case Keys.OemPeriod: 
                    key = "."; 
                    break;
            }

            if (!string.IsNullOrEmpty(key))
            {
                // Marks the matching button as pressed so it flashes on screen. A one-shot 100 ms
                // WinForms timer then clears the mark, redraws, and stops and disposes itself
                // inside its own Tick handler.
                pressedButton = key;
                Owner.OnDisplayExpired(true);
                
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, args) => 
                {
                    pressedButton = "";
                    Owner.OnDisplayExpired(true);
                    timer.Stop();
                    timer.Dispose();
                };
                timer.Start();
                
                // The action runs at once; the timer only ends the visual flash.
                calc.HandleButtonClick(key);
                return GH_ObjectResponse.Handled;
            }

            // Keys with no mapping go to base handling.
            return base.RespondToKeyDown(sender, e);
        }
    }
}
