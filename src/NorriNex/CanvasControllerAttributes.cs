/*
 * Draws a Grasshopper component as a collapsible panel that shows the objects in the owner's
 * FoundControls (toggles, buttons, number sliders, wizard sliders and colour swatches) and lets
 * the user operate them from inside the panel. Layout sizes the panel from the title text and
 * those controls, and stores one row rectangle per control in _controlRegions. Render draws each
 * row and, for sliders, stores the track rectangle in _sliderHitRects. The mouse handlers read
 * both caches to find which object to change, so a slider can only be grabbed once a render has
 * run after the last layout. Mouse-down starts a slider drag or button press, mouse-move updates
 * the captured slider, and mouse-up ends both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Rhino.Geometry.Intersect;

namespace NorriNex
{
    public class CanvasControllerAttributes : GH_ComponentAttributes
    {
        // Layout constants
        private const int TITLE_HEIGHT = 22;
        /// <summary>
        /// Height of one control row; each found control adds this much to the expanded panel.
        /// </summary>
        private const int CONTROL_HEIGHT = 25;
        /// <summary>
        /// Inset used around each control row and between the title-bar widgets.
        /// </summary>
        private const int PADDING = 5;
        private const int EXPAND_BUTTON_SIZE = 12;
        private const int CHECKBOX_SIZE = 12;

        // Cached layout parts
        private RectangleF _titleBounds;
        private RectangleF _controlsAreaBounds;
        private RectangleF _expandButtonBounds;
        private RectangleF _zoomCheckBoxBounds;
        /// <summary>
        /// Filled by Layout with one rectangle per control row. Each row sits CONTROL_HEIGHT lower
        /// than the one before it, so no two keys are equal.
        /// </summary>
        private readonly Dictionary<RectangleF, IGH_DocumentObject> _controlRegions; // Maps bounds to source control
        /// <summary>
        /// Filled during Render by the slider drawing helpers, not by Layout. Layout clears it, so
        /// until the next render a slider press finds no entry and falls through to the base
        /// handler.
        /// </summary>
        private readonly Dictionary<Guid, RectangleF> _sliderHitRects; // Tracks full draggable capsules per remote slider

        // Active drag states for native standalone sliders
        private GH_SliderBase m_activeSlider = null;
        private GH_NumberSlider m_activeSliderSource = null;
        /// <summary>
        /// Drag target for a wizard slider. It plays the same role as m_activeSliderSource but
        /// needs no GH_SliderBase companion.
        /// </summary>
        private WizardSliderComponent m_activeWizardSliderSource = null;

        private CanvasControllerComponent OwnerComponent => (CanvasControllerComponent)Owner;
        /// <summary>
        /// True from a right-press that triggered a zoom until the matching right-release. This
        /// lets RespondToMouseUp release the capture without the base class acting on the release.
        /// </summary>
        private bool _isZoomingWithRightClick = false;

        /// <summary>
        /// Both caches are created once here and only cleared and refilled afterwards, so the
        /// handlers never see them null.
        /// </summary>
        public CanvasControllerAttributes(CanvasControllerComponent owner) : base(owner)
        {
            _controlRegions = new Dictionary<RectangleF, IGH_DocumentObject>();
            _sliderHitRects = new Dictionary<Guid, RectangleF>();
        }

        /// <summary>
        /// Disables the hover tooltip and message balloon for this component.
        /// </summary>
        public override bool TooltipEnabled => false;

        public override bool AllowMessageBalloon => false;

        #region Layout

        /// <summary>
        /// Right-clicks on the title bar count as menu clicks. The control rows of an expanded
        /// panel are excluded so that clicks on them are not reported as a menu region. Everything
        /// else is left to the base class.
        /// </summary>
        public override bool IsMenuRegion(PointF point)
        {
            // Title bar is always a menu region
            if (_titleBounds.Contains(point)) return true;

            // Controls area is NOT a menu region if expanded
            if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(point)) return false;

            // Default (border) is a menu region
            return base.IsMenuRegion(point);
        }

        /// <summary>
        /// Recomputes Bounds and every cached sub-rectangle from the owner's current state. Width
        /// is the largest of OwnerComponent.minSize, the measured title width and the widest
        /// control row, then raised to any UserDefinedWidth and capped at 1000. Height is the title
        /// plus one row per control when expanded.
        /// </summary>
        protected override void Layout()
        {
            // Ensure Pivot is an integer Point
            Pivot = GH_Convert.ToPoint(Pivot);

            // minSize is the smallest width allowed, and also the fallback if text measurement
            // throws.
            var scanBtnW = OwnerComponent.minSize;
            float titleTextWidth = 0;
            try
            {
                // A throwaway 1×1 bitmap supplies a Graphics for MeasureString, because Layout is
                // not given a drawing surface.
                using (var b = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(b))
                {
                    var font = GH_FontServer.Standard ?? SystemFonts.DefaultFont;
                    // Title string: leading spaces, nickname, count
                    var fullStr = string.Format("  {0} ({1})", Owner.NickName, OwnerComponent.FoundControls.Count);
                    titleTextWidth = g.MeasureString(fullStr, font).Width;

                    // Account for title internals:
                    // Expand button (12) + Zoom checkbox (12) + padding (20)
                    titleTextWidth += EXPAND_BUTTON_SIZE + CHECKBOX_SIZE + 20;
                }
            }
            catch { titleTextWidth = scanBtnW; }

            var idealWidth = Math.Max(scanBtnW, titleTextWidth);

            // Control widths count only when the panel is expanded and has controls; a collapsed
            // panel is sized by its title alone.
            if (OwnerComponent.IsExpanded && OwnerComponent.FoundControls.Any())
            {
                float maxControlWidth = 0;
                try
                {
                    using (var tempBitmap = new Bitmap(1, 1))
                    using (var tempGraphics = Graphics.FromImage(tempBitmap))
                    {
                        var font = GH_FontServer.Standard ?? SystemFonts.DefaultFont;
                        foreach (var control in OwnerComponent.FoundControls)
                        {
                            float w = 0;
                            // Sliders reserve 120 px beyond their label for the track and the
                            // value text. Swatches and other named controls reserve 50 px, and
                            // unnamed or null entries take a flat 150 px.
                            if (control is GH_NumberSlider remoteSlider)
                            {
                                string baseName = string.IsNullOrWhiteSpace(remoteSlider.NickName) ? "Slider" : remoteSlider.NickName.Trim();
                                w = tempGraphics.MeasureString(baseName, font).Width + 120; // Extra width space to show value on right
                            }
                            else if (control is WizardSliderComponent wizardSlider)
                            {
                                string baseName = string.IsNullOrWhiteSpace(wizardSlider.NickName) ? "WSlider" : wizardSlider.NickName.Trim();
                                w = tempGraphics.MeasureString(baseName, font).Width + 120; // Extra width space to show value on right
                            }
                            else if (control is Grasshopper.Kernel.Special.GH_ColourSwatch swatch0)
                            {
                                string baseName = string.IsNullOrWhiteSpace(swatch0.NickName) ? "Color" : swatch0.NickName.Trim();
                                // Width for swatch block + padding + text width
                                w = tempGraphics.MeasureString(baseName, font).Width + 50;
                            }
                            else if (control != null && !string.IsNullOrWhiteSpace(control.NickName))
                            {
                                w = tempGraphics.MeasureString(control.NickName.Trim(), font).Width + 50; // Horizontal padding
                            }
                            else { w = 150; } // fallback
                            maxControlWidth = Math.Max(maxControlWidth, w);
                        }
                    }
                }
                catch { maxControlWidth = 200; } // Fallback

                idealWidth = Math.Max(idealWidth, maxControlWidth);
            }

            var currentWidth = idealWidth;
            // A user-set width can only widen the panel. It never shrinks it below the width the
            // content needs.
            if (OwnerComponent.UserDefinedWidth.HasValue)
            {
                currentWidth = Math.Max(idealWidth, OwnerComponent.UserDefinedWidth.Value);
            }

            // Clamp to avoid bugs with large values
            currentWidth = Math.Min(1000, currentWidth);
            int expandedHeight = TITLE_HEIGHT;
            if (OwnerComponent.IsExpanded && OwnerComponent.FoundControls.Any())
            {
                // Example: three controls give 22 + 25 × 3 + 5 = 102 px; the extra PADDING leaves
                // space below the last row.
                expandedHeight += CONTROL_HEIGHT * OwnerComponent.FoundControls.Count + PADDING;
            }

            // Degenerate check
            if (float.IsNaN(currentWidth) || float.IsInfinity(currentWidth)) currentWidth = 200;
            if (float.IsNaN(expandedHeight) || float.IsInfinity(expandedHeight)) expandedHeight = TITLE_HEIGHT;
            // A non-finite pivot coordinate is reset to 0 so the rectangles built from it stay
            // finite.
            if (float.IsNaN(Pivot.X) || float.IsInfinity(Pivot.X)) Pivot = new PointF(0, Pivot.Y);
            if (float.IsNaN(Pivot.Y) || float.IsInfinity(Pivot.Y)) Pivot = new PointF(Pivot.X, 0);

            Bounds = new RectangleF(Pivot.X, Pivot.Y, currentWidth, expandedHeight);

            // Calculate internal bounds relative to new master bounds
            _titleBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, TITLE_HEIGHT);
            // Centres the 12 px widgets vertically in the 22 px title: (22 − 12) / 2 = 5 px below
            // the top.
            var buttonY = _titleBounds.Y + (_titleBounds.Height - EXPAND_BUTTON_SIZE) / 2;
            _expandButtonBounds = new RectangleF(Bounds.X + PADDING, buttonY, EXPAND_BUTTON_SIZE, EXPAND_BUTTON_SIZE);
            // The zoom checkbox sits one PADDING to the right of the expand triangle.
            _zoomCheckBoxBounds = new RectangleF(_expandButtonBounds.Right + PADDING, buttonY, CHECKBOX_SIZE, CHECKBOX_SIZE);

            // Both caches are rebuilt on every layout so that rows for removed controls, or rows
            // left from a collapsed state, do not linger.
            _controlRegions.Clear();
            _sliderHitRects.Clear();
            // When collapsed, _controlsAreaBounds keeps its last value. Every caller checks
            // IsExpanded before using it.
            if (OwnerComponent.IsExpanded && OwnerComponent.FoundControls != null)
            {
                _controlsAreaBounds = new RectangleF(Bounds.X, Bounds.Y + TITLE_HEIGHT, Bounds.Width, Bounds.Height - TITLE_HEIGHT);
                var controlY = _controlsAreaBounds.Top;
                // Null entries are skipped, but controlY still advances only for non-null ones.
                // The rows therefore pack together while the height was computed from the full
                // count.
                foreach (var ctrl in OwnerComponent.FoundControls)
                {
                    // Safety: Skip nulls or malformed proxy objects during search/layout
                    if (ctrl == null) continue;

                    // Example: for a 200 px panel at X = 0, the first row is (5, 27, 190, 20),
                    // inset by PADDING on the left, right and top of its 25 px band.
                    var controlRect = new RectangleF(
                        Bounds.Left + PADDING,
                        controlY + PADDING,
                        Math.Max(0, Bounds.Width - PADDING * 2),
                        Math.Max(0, CONTROL_HEIGHT - PADDING));

                    // Rows with no area are not registered, so they can be neither drawn nor
                    // clicked.
                    if (controlRect.Width > 0 && controlRect.Height > 0)
                    {
                        _controlRegions.Add(controlRect, ctrl);
                    }
                    controlY += CONTROL_HEIGHT;
                }
            }
        }

        #endregion

        #region Rendering Helpers

        /// <summary>
        /// Builds a rectangle with rounded corners from four 90° arcs, going clockwise from the
        /// top-left corner. The arc box has the diameter 2 × radius and is moved into each corner
        /// by changing X and then Y. A radius of 0 or less gives a plain rectangle. The caller
        /// disposes the returned path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            var path = new GraphicsPath();
            if (radius <= 0) { path.AddRectangle(rect); return path; }
            float d = radius * 2;
            RectangleF arc = new RectangleF(rect.Location, new SizeF(d, d));
            path.AddArc(arc, 180, 90);
            arc.X = rect.Right - d;
            path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - d;
            path.AddArc(arc, 0, 90);
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Draws a wizard slider row: a trimmed label on the left, then a track with a red progress
        /// line, a 4 px handle and the formatted value. The track rectangle is stored in
        /// _sliderHitRects so the mouse handlers can map clicks and drags onto it.
        /// </summary>
        private void DrawWizardSlider(Graphics g, RectangleF bounds, WizardSliderComponent sourceSlider)
        {
            if (bounds.Width < 1 || bounds.Height < 1) return;
            var font = GH_FontServer.Standard ?? SystemFonts.DefaultFont;
            string baseName = string.IsNullOrWhiteSpace(sourceSlider.NickName) ? "WSlider" : sourceSlider.NickName.Trim();
            var textSize = g.MeasureString(baseName, font);
            // The label column is the measured name width plus 5 px. The track takes the remaining
            // row width, less 5 px on the right.
            float textWidth = textSize.Width + 5f;

            var sliderRect = new RectangleF(bounds.Left + textWidth, bounds.Y, bounds.Width - textWidth - 5f, bounds.Height);
            // The hit rectangle is recorded before the early returns below, so a narrow or
            // zero-range slider still gets an entry.
            _sliderHitRects[sourceSlider.InstanceGuid] = sliderRect;

            using (var textBrush = new SolidBrush(Color.Black))
            {
                var textAreaRect = new RectangleF(bounds.Left, bounds.Y, textWidth, bounds.Height);
                g.DrawString(baseName, font, textBrush, textAreaRect, new StringFormat { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center });
            }

            // A track under 20 px wide, or a zero range that would divide by zero, leaves only the
            // label drawn.
            if (sliderRect.Width < 20) return;
            double range = sourceSlider.MaxValue - sourceSlider.MinValue;
            if (range == 0) return;

            // Clamped to 0–1 so that a value outside Min/Max pins the handle to an end of the
            // track instead of drawing outside it.
            double fraction = Math.Max(0.0, Math.Min(1.0, (sourceSlider.CurrentValue - sourceSlider.MinValue) / range));
            float trackY = sliderRect.Y + sliderRect.Height / 2f;
            float handleWidth = 4f;
            // The handle travels over the width minus its own width, so at fraction 1 it ends
            // flush with the right edge. Example: width 104 and fraction 0.5 give X + 50.
            float handleX = sliderRect.X + (float)(fraction * (sliderRect.Width - handleWidth));

            var handleRect = new RectangleF(handleX, sliderRect.Y + 4, handleWidth, sliderRect.Height - 8);

            using (var progressPen = new Pen(Color.FromArgb(100, Color.Red), 1.5f))
                g.DrawLine(progressPen, sliderRect.Left, trackY, handleRect.X, trackY);

            using (var trackPen = new Pen(Color.FromArgb(100, 180, 180, 180), 1f))
                g.DrawLine(trackPen, sliderRect.Left, trackY, sliderRect.Right, trackY);

            // Integer sliders show no decimals; otherwise DecimalPlaces gives the "F" format, e.g.
            // F2 turns 3.14159 into "3.14".
            int decimals = sourceSlider.UseIntegerValues ? 0 : sourceSlider.DecimalPlaces;
            string valStr = sourceSlider.CurrentValue.ToString($"F{decimals}");
            using (var valFont = new Font(font.FontFamily, 8f))
            using (var valTextBrush = new SolidBrush(Color.Black))
            {
                var textSize2 = g.MeasureString(valStr, valFont);
                float textY = sliderRect.Y + (sliderRect.Height - textSize2.Height) / 2;
                // The value label goes right of the handle in the left half of the track and left
                // of it in the right half, so it stays out of the way. The next line clamps it
                // inside the track.
                float textX = fraction < 0.5 ? handleRect.Right + 3f : handleRect.Left - textSize2.Width - 3f;
                textX = Math.Max(sliderRect.Left, Math.Min(sliderRect.Right - textSize2.Width, textX));
                g.DrawString(valStr, valFont, valTextBrush, new PointF(textX, textY));
            }

            using (var handleBrush = new SolidBrush(Color.FromArgb(200, 100, 150, 255)))
            using (var handlePen = new Pen(Color.FromArgb(50, 100, 200)))
            {
                g.FillRectangle(handleBrush, handleRect);
                g.DrawRectangle(handlePen, Rectangle.Round(handleRect));
            }
        }

        /// <summary>
        /// Same layout and drawing as DrawWizardSlider, but for a native number slider, whose
        /// values are decimals read from its Slider. Exceptions during drawing are caught so that
        /// one bad slider does not stop the rest of the panel.
        /// </summary>
        private void DrawCustomSlider(Graphics g, RectangleF bounds, GH_NumberSlider sourceSlider)
        {
            if (bounds.Width < 1 || bounds.Height < 1 || float.IsNaN(bounds.X) || float.IsNaN(bounds.Y)) return;
            try
            {
                var font = GH_FontServer.Standard ?? SystemFonts.DefaultFont;
                string baseName = string.IsNullOrWhiteSpace(sourceSlider.NickName) ? "Slider" : sourceSlider.NickName.Trim();
                var textSize = g.MeasureString(baseName, font);
                float textWidth = textSize.Width + 5f;

                var sliderRect = new RectangleF(bounds.Left + textWidth, bounds.Y, bounds.Width - textWidth - 5f, bounds.Height);
                _sliderHitRects[sourceSlider.InstanceGuid] = sliderRect;

                using (var textBrush = new SolidBrush(Color.Black))
                {
                    var textAreaRect = new RectangleF(bounds.Left, bounds.Y, textWidth, bounds.Height);
                    g.DrawString(baseName, font, textBrush, textAreaRect, new StringFormat { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center });
                }

                if (sliderRect.Width < 20) return;
                decimal range = sourceSlider.Slider.Maximum - sourceSlider.Slider.Minimum;
                // A zero decimal range returns before the division below, which would otherwise
                // throw.
                if (range == 0) return;

                // The decimal ratio is converted to double only after the division, then clamped
                // to 0–1 as in the wizard version.
                double fraction = Math.Max(0.0, Math.Min(1.0, (double)((sourceSlider.Slider.Value - sourceSlider.Slider.Minimum) / range)));
                float trackY = sliderRect.Y + sliderRect.Height / 2f;
                float handleWidth = 4f;
                float handleX = sliderRect.X + (float)(fraction * (sliderRect.Width - handleWidth));

                var handleRect = new RectangleF(handleX, sliderRect.Y + 4, handleWidth, sliderRect.Height - 8);

                using (var progressPen = new Pen(Color.FromArgb(100, Color.Red), 1.5f))
                    g.DrawLine(progressPen, sliderRect.Left, trackY, handleRect.X, trackY);

                using (var trackPen = new Pen(Color.FromArgb(100, 180, 180, 180), 1f))
                    g.DrawLine(trackPen, sliderRect.Left, trackY, sliderRect.Right, trackY);

                int decimals = sourceSlider.Slider.DecimalPlaces;
                // An Integer accuracy forces 0 decimals whatever DecimalPlaces holds.
                if (sourceSlider.Slider.Type == Grasshopper.GUI.Base.GH_SliderAccuracy.Integer)
                {
                    decimals = 0;
                }
                string valStr = sourceSlider.Slider.Value.ToString($"F{decimals}");
                using (var valFont = new Font(font.FontFamily, 8f))
                using (var valTextBrush = new SolidBrush(Color.Black))
                {
                    var textSize2 = g.MeasureString(valStr, valFont);
                    float textY = sliderRect.Y + (sliderRect.Height - textSize2.Height) / 2;
                    float textX = fraction < 0.5 ? handleRect.Right + 3f : handleRect.Left - textSize2.Width - 3f;
                    textX = Math.Max(sliderRect.Left, Math.Min(sliderRect.Right - textSize2.Width, textX));
                    g.DrawString(valStr, valFont, valTextBrush, new PointF(textX, textY));
                }

                using (var handleBrush = new SolidBrush(Color.FromArgb(200, 100, 150, 255)))
                using (var handlePen = new Pen(Color.FromArgb(50, 100, 200)))
                {
                    g.FillRectangle(handleBrush, handleRect);
                    g.DrawRectangle(handlePen, Rectangle.Round(handleRect));
                }
            }
            catch { /* Graceful fail */ }
        }

        #endregion

        #region Render & Interaction

        /// <summary>
        /// Paints only the Objects channel itself; other channels are left to the base class. The
        /// order is shadow, optional group label, body, title widgets and title text, then one
        /// drawing per control row from _controlRegions. Row drawing also refreshes
        /// _sliderHitRects.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, g, channel);
                return;
            }

            try
            {
                // Anti-aliasing smooths the rounded paths and diagonal triangle edges drawn below.
                g.SmoothingMode = SmoothingMode.AntiAlias;

                // --- 1. Shadow ---
                using (var shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
                {
                    // Shadow offset 2.5 px down and right with a 6 px radius, drawn before the
                    // body so the body covers all but the offset edge.
                    using (var shadowPath = GetRoundedRect(new RectangleF(Bounds.X + 2.5f, Bounds.Y + 2.5f, Bounds.Width, Bounds.Height), 6))
                        if (Bounds.Width > 0 && Bounds.Height > 0) g.FillPath(shadowBrush, shadowPath);
                }

                // --- 1.5 Group Label (Centered Above) ---
                if (!string.IsNullOrWhiteSpace(OwnerComponent.groupName))
                {
                    using (var groupFont = new Font(GH_FontServer.FamilyStandard, 8f, FontStyle.Bold))
                    using (var groupBrush = new SolidBrush(Color.Black))
                    {
                        string groupText = "Group: " + OwnerComponent.groupName;
                        var groupSize = g.MeasureString(groupText, groupFont);
                        // Centred over the panel horizontally and placed one font height plus 4 px
                        // above its top, i.e. outside Bounds.
                        float x = Bounds.X + (Bounds.Width - groupSize.Width) / 2f;
                        float y = Bounds.Top - groupFont.Height - 4f;
                        g.DrawString(groupText, groupFont, groupBrush, x, y);
                    }
                }

                // --- 2. Main Body ---
                using (var bodyBrush = new LinearGradientBrush(Bounds, Color.FromArgb(248, 248, 248), Color.FromArgb(238, 238, 238), LinearGradientMode.Vertical))
                using (var bodyPath = GetRoundedRect(Bounds, 4))
                using (var borderPen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1.0f))
                {
                    if (Bounds.Width > 0 && Bounds.Height > 0)
                    {
                        g.FillPath(bodyBrush, bodyPath);
                        g.DrawPath(borderPen, bodyPath);
                    }
                }

                // --- 3. Buttons & Header ---
                using (var textBrush = new SolidBrush(Color.Black))
                {
                    // Expand Button
                    PointF[] triangle;
                    // Expanded shows a downward triangle (two top corners and bottom middle);
                    // collapsed shows a right-pointing one.
                    if (OwnerComponent.IsExpanded)
                        triangle = new[] { new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top), new PointF(_expandButtonBounds.Right, _expandButtonBounds.Top), new PointF(_expandButtonBounds.X + _expandButtonBounds.Width / 2, _expandButtonBounds.Bottom) };
                    else
                        triangle = new[] { new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top), new PointF(_expandButtonBounds.Right, _expandButtonBounds.Y + _expandButtonBounds.Height / 2), new PointF(_expandButtonBounds.Left, _expandButtonBounds.Bottom) };
                    if (_expandButtonBounds.Width > 0 && _expandButtonBounds.Height > 0) g.FillPolygon(textBrush, triangle);

                    // AutoZoom Checkbox
                    using (Pen cbControlPen = new Pen(Color.Black, 1.0f))
                    {
                        using (var path = GetRoundedRect(_zoomCheckBoxBounds, 2))
                        {
                            RectangleF r = _zoomCheckBoxBounds;
                            // Three points of a tick mark as fractions of the box, drawn only
                            // while zoomOnRightClick is on; otherwise the box stays empty.
                            PointF[] check = new[]
                            {
                            new PointF(r.Left + r.Width * 0.20f, r.Top + r.Height * 0.50f),
                            new PointF(r.Left + r.Width * 0.45f, r.Top + r.Height * 0.75f),
                            new PointF(r.Right - r.Width * 0.25f, r.Top + r.Height * 0.25f)
                            };
                            g.DrawPath(cbControlPen, path);
                            if (OwnerComponent.zoomOnRightClick) using (Pen linePen = new Pen(Color.Black, 1.5f)) g.DrawLines(linePen, check);
                        }
                    }

                    // Title Text
                    var textRect = new RectangleF(_zoomCheckBoxBounds.Right + PADDING, _titleBounds.Y, _titleBounds.Width - _expandButtonBounds.Width - _zoomCheckBoxBounds.Width - (PADDING * 3), _titleBounds.Height);
                    // Skips drawing when the panel is too narrow or the size is not a number.
                    if (textRect.Width > 1 && textRect.Height > 1 && !float.IsNaN(textRect.Width) && !float.IsNaN(textRect.Height))
                    {
                        var titleText = string.Format("  {0} ({1})", Owner.NickName, OwnerComponent.FoundControls.Count);
                        g.DrawString(titleText, GH_FontServer.StandardBold, Brushes.Black, textRect, GH_TextRenderingConstants.NearCenter);
                    }

                    // --- 4. Controls ---
                    if (OwnerComponent.IsExpanded)
                    {
                        // The grey separator under the title is drawn only when there are rows
                        // below it.
                        if (OwnerComponent.FoundControls.Any()) g.DrawLine(Pens.Gray, Bounds.Left, _titleBounds.Bottom, Bounds.Right, _titleBounds.Bottom);
                        foreach (var kvp in _controlRegions)
                        {
                            var rect = kvp.Key;
                            var control = kvp.Value;

                            // A toggle is drawn as a text capsule that turns blue while its value
                            // is true and white while false.
                            if (control is GH_BooleanToggle toggle)
                            {
                                // Native Toggle Capsule
                                var capsule = GH_Capsule.CreateTextCapsule(Rectangle.Round(rect), Rectangle.Round(rect),
                                    toggle.Value ? GH_Palette.Blue : GH_Palette.White,
                                    control.NickName, 4, 0);
                                capsule.Render(g, false, Owner.Locked, false);
                            }
                            else if (control is GH_ButtonObject buttonMomentary)
                            {
                                // Native Button Capsule
                                bool isDown = buttonMomentary.ButtonDown;
                                // A pressed button is drawn 1 px lower and without its shadow,
                                // which makes it look pushed in until RespondToMouseUp clears
                                // ButtonDown.
                                var drawRect = isDown
                                    ? new RectangleF(rect.X, rect.Y + 1, rect.Width, rect.Height)
                                    : rect;

                                using (var btnPath = GetRoundedRect(drawRect, 8))
                                {
                                    // Drop Shadow (optional elevation)
                                    if (!isDown)
                                    {
                                        RectangleF shadowRect = rect;
                                        shadowRect.Offset(0, 1.5f);
                                        using (var shadowBrush = new SolidBrush(Color.FromArgb(35, 0, 0, 0)))
                                        using (var shadowPath = GetRoundedRect(shadowRect, 8))
                                        {
                                            g.FillPath(shadowBrush, shadowPath);
                                        }
                                    }

                                    using (var btnBrush = new LinearGradientBrush(drawRect, ControlPaint.Light(Color.White, 0.1f), ControlPaint.Dark(Color.White, 0.1f), LinearGradientMode.Vertical))
                                    using (var btnPen = new Pen(ControlPaint.Dark(Color.White, 0.3f), 1.0f))
                                    {
                                        g.FillPath(btnBrush, btnPath);
                                        g.DrawPath(btnPen, btnPath);
                                    }
                                }

                                g.DrawString(buttonMomentary.NickName, GH_FontServer.Standard, Brushes.Black, drawRect, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
                            }
                            else if (control is GH_NumberSlider remoteSlider)
                            {
                                DrawCustomSlider(g, rect, remoteSlider);
                            }
                            else if (control is WizardSliderComponent wizardSlider)
                            {
                                DrawWizardSlider(g, rect, wizardSlider);
                            }
                            else if (control is Grasshopper.Kernel.Special.GH_ColourSwatch swatch)
                            {
                                // Native Color Swatch
                                string baseName = string.IsNullOrWhiteSpace(swatch.NickName) ? "Color" : swatch.NickName.Trim();

                                // The colour block is twice the row height wide, e.g. 40 px for a
                                // 20 px row. The label fills the rest after a 5 px gap.
                                float swatchSize = rect.Height * 2f;
                                var swatchRect = new RectangleF(rect.Left, rect.Top, swatchSize, rect.Height);
                                var textAreaRect = new RectangleF(swatchRect.Right + 5f, rect.Top, rect.Width - swatchSize - 5f, rect.Height);

                                using (var path = GetRoundedRect(swatchRect, 4f))
                                {
                                    var oldClip = g.Clip;
                                    // Clipping to the rounded path keeps both fills inside the
                                    // rounded corners. The old clip is restored before the outline
                                    // so the border is not clipped.
                                    g.SetClip(path, CombineMode.Replace);

                                    // A colour that is not fully opaque gets a checkerboard behind
                                    // it, so its transparency shows.
                                    if (swatch.SwatchColour.A < 255)
                                    {
                                        using (var hatchBrush = new HatchBrush(HatchStyle.LargeCheckerBoard, Color.White, Color.LightGray))
                                            g.FillRectangle(hatchBrush, swatchRect);
                                    }

                                    using (var colorBrush = new SolidBrush(swatch.SwatchColour))
                                        g.FillRectangle(colorBrush, swatchRect);

                                    g.Clip = oldClip;
                                    g.DrawPath(Pens.Black, path);
                                }

                                g.DrawString(baseName, GH_FontServer.Standard, Brushes.Black, textAreaRect,
                                    new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter });
                            }
                        }
                    }
                }
                // Reached only if nothing above threw.
                canvas.SetSmartTextRenderingHint(); // Restore high quality text for the canvas
            }
            catch { /* Graceful fail */ }
        }

        /// <summary>
        /// Handles presses in priority order: right-click zoom on a row, then any non-left button
        /// goes to the base class, then the zoom checkbox, the expand triangle, and finally the
        /// control rows. Returning Capture for toggles, buttons and sliders routes the following
        /// move and release to this object.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // 1. Zoom on Right Click
            if (e.Button == MouseButtons.Right && OwnerComponent.zoomOnRightClick)
            {
                // Only with the zoom option on and only over a registered row. A right-press
                // elsewhere reaches the base class and opens the normal menu.
                if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(e.CanvasLocation))
                {
                    foreach (var kvp in _controlRegions)
                    {
                        if (kvp.Key.Contains(e.CanvasLocation))
                        {
                            var control = kvp.Value;
                            if (control != null)
                            {
                                // Trigger Zoom (Accumulative)
                                CanvasControllerComponent.CompZoom(control.InstanceGuid, OwnerComponent.zoomFactor);
                                // Marks the capture so the matching right mouse-up is consumed
                                // here.
                                _isZoomingWithRightClick = true;

                                return GH_ObjectResponse.Capture;
                            }
                        }
                    }
                }
            }

            // Let base handle Right-Click menu if not handled by zoom
            if (e.Button != MouseButtons.Left) return base.RespondToMouseDown(sender, e);

            // 2. Auto Zoom Toggle
            if (_zoomCheckBoxBounds.Contains(e.CanvasLocation))
            {
                // Flips the option, records an undo event and expires the owner's solution.
                OwnerComponent.zoomOnRightClick = !OwnerComponent.zoomOnRightClick;
                Owner.RecordUndoEvent("Toggle Zoom on Right Click");
                Owner.ExpireSolution(true);
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            // 3. Expand/Collapse
            if (_expandButtonBounds.Contains(e.CanvasLocation))
            {
                // Followed by a canvas refresh so the changed panel is redrawn.
                OwnerComponent.ToggleExpandedState();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            // 4. Controls
            if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(e.CanvasLocation))
            {
                foreach (var kvp in _controlRegions)
                {
                    if (kvp.Key.Contains(e.CanvasLocation))
                    {
                        IGH_DocumentObject control = kvp.Value;

                        // A toggle flips on press. The toggle and this component are both expired
                        // so downstream results recompute.
                        if (control is GH_BooleanToggle remoteToggle)
                        {
                            remoteToggle.Value = !remoteToggle.Value;
                            remoteToggle.ExpireSolution(true);
                            Owner.ExpireSolution(true);
                            return GH_ObjectResponse.Capture;
                        }
                        else if (control is GH_ButtonObject remoteButtonMomentary)
                        {
                            // The button stays down until any left mouse-up, which clears every
                            // pressed button found in FoundControls.
                            remoteButtonMomentary.ButtonDown = true;
                            remoteButtonMomentary.ExpireSolution(true);
                            Owner.ExpireSolution(true);
                            return GH_ObjectResponse.Capture;
                        }
                        else if (control is GH_NumberSlider remoteSlider)
                        {
                            // Clicks on the label part of the row, or before any render has filled
                            // the cache, fall through to the base handler instead of starting a
                            // drag.
                            if (!_sliderHitRects.TryGetValue(remoteSlider.InstanceGuid, out var sliderRect))
                            {
                                return base.RespondToMouseDown(sender, e);
                            }

                            if (!sliderRect.Contains(e.CanvasLocation))
                            {
                                return base.RespondToMouseDown(sender, e);
                            }

                            // Only non-null while a drag is in progress; RespondToMouseMove checks
                            // it together with m_activeSliderSource.
                            m_activeSlider = new GH_SliderBase
                            {
                                Bounds = Rectangle.Round(sliderRect),
                                Minimum = remoteSlider.Slider.Minimum,
                                Maximum = remoteSlider.Slider.Maximum,
                                Value = remoteSlider.Slider.Value,
                                DecimalPlaces = remoteSlider.Slider.DecimalPlaces,
                                GripDisplay = Grasshopper.GUI.Base.GH_SliderGripDisplay.Numeric
                            };
                            m_activeSliderSource = remoteSlider;

                            // The value jumps to the cursor at once. Example: track X = 100, width
                            // 200, click at 150 gives fraction 0.25; with range 0–10 the value
                            // becomes 2.5.
                            float mouseX = e.CanvasLocation.X - sliderRect.X;
                            float fraction = Math.Max(0, Math.Min(1, mouseX / sliderRect.Width));
                            decimal newVal = remoteSlider.Slider.Minimum + (decimal)fraction * (remoteSlider.Slider.Maximum - remoteSlider.Slider.Minimum);

                            remoteSlider.SetSliderValue(newVal);
                            remoteSlider.ExpireSolution(true);
                            Owner.RecordUndoEvent("Remote Slider Drag");

                            return GH_ObjectResponse.Capture;
                        }
                        else if (control is WizardSliderComponent wizardSlider)
                        {
                            if (!_sliderHitRects.TryGetValue(wizardSlider.InstanceGuid, out var sliderRect))
                            {
                                return base.RespondToMouseDown(sender, e);
                            }

                            if (!sliderRect.Contains(e.CanvasLocation))
                            {
                                return base.RespondToMouseDown(sender, e);
                            }

                            // Wizard sliders work the same way, but the value is computed in
                            // double from MinValue/MaxValue.
                            m_activeWizardSliderSource = wizardSlider;

                            float mouseX = e.CanvasLocation.X - sliderRect.X;
                            float fraction = Math.Max(0, Math.Min(1, mouseX / sliderRect.Width));
                            double range = wizardSlider.MaxValue - wizardSlider.MinValue;
                            double newVal = wizardSlider.MinValue + fraction * range;

                            wizardSlider.SetSliderValue(newVal);
                            wizardSlider.ExpireSolution(true);
                            Owner.RecordUndoEvent("Remote WizardSlider Drag");

                            return GH_ObjectResponse.Capture;
                        }
                        else if (control is Grasshopper.Kernel.Special.GH_ColourSwatch swatch)
                        {
                            // Open native color picker directly
                            var colorMenu = new ToolStripDropDownMenu();
                            GH_DocumentObject.ColourEventHandler handler = (pickerSender, colorArgs) =>
                            {
                                swatch.SwatchColour = colorArgs.Colour;
                                swatch.ExpireSolution(true);
                            };
                            GH_DocumentObject.Menu_AppendColourPicker(colorMenu, swatch.SwatchColour, handler);
                            colorMenu.Show(Control.MousePosition);
                            return GH_ObjectResponse.Handled;
                        }
                    }
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// While a slider drag is active, maps the cursor X onto the cached track rectangle and
        /// pushes the new value to the source slider. The position is clamped, so a cursor past
        /// either end holds Min or Max. Capture is returned even if the rectangle is missing, so
        /// the drag keeps the mouse.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (m_activeSlider != null && m_activeSliderSource != null)
            {
                // The track is re-read from the cache on every move, so a re-render that moves the
                // track also moves the mapping.
                if (_sliderHitRects.TryGetValue(m_activeSliderSource.InstanceGuid, out var sliderRect))
                {
                    float mouseX = e.CanvasLocation.X - sliderRect.X;
                    float fraction = Math.Max(0, Math.Min(1, mouseX / sliderRect.Width));
                    decimal newVal = m_activeSliderSource.Slider.Minimum + (decimal)fraction * (m_activeSliderSource.Slider.Maximum - m_activeSliderSource.Slider.Minimum);

                    m_activeSliderSource.SetSliderValue(newVal);
                    m_activeSliderSource.ExpireSolution(true);
                    // Refreshes so the panel's own slider shows the new value during the drag.
                    sender.Refresh();
                }
                return GH_ObjectResponse.Capture;
            }
            else if (m_activeWizardSliderSource != null)
            {
                if (_sliderHitRects.TryGetValue(m_activeWizardSliderSource.InstanceGuid, out var sliderRect))
                {
                    float mouseX = e.CanvasLocation.X - sliderRect.X;
                    float fraction = Math.Max(0, Math.Min(1, mouseX / sliderRect.Width));
                    double range = m_activeWizardSliderSource.MaxValue - m_activeWizardSliderSource.MinValue;
                    double newVal = m_activeWizardSliderSource.MinValue + fraction * range;

                    m_activeWizardSliderSource.SetSliderValue(newVal);
                    m_activeWizardSliderSource.ExpireSolution(true);
                    sender.Refresh();
                }
                return GH_ObjectResponse.Capture;
            }

            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// A right-release that ends a zoom gesture is consumed. A left-release ends any slider
        /// drag and releases every pressed momentary button. Other buttons go to the base class.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Right && _isZoomingWithRightClick)
            {
                _isZoomingWithRightClick = false;
                return GH_ObjectResponse.Release;
            }

            if (e.Button != MouseButtons.Left) return base.RespondToMouseUp(sender, e);

            if (m_activeSlider != null)
            {
                m_activeSlider = null;
                m_activeSliderSource = null;
            }

            if (m_activeWizardSliderSource != null)
            {
                m_activeWizardSliderSource = null;
            }

            bool wasMomentaryPress = false;
            // Scans all found buttons, not only the one pressed, so a button stays down only until
            // the next left mouse-up anywhere this object is captured.
            foreach (var buttonObj in OwnerComponent.FoundControls.OfType<GH_ButtonObject>())
            {
                if (buttonObj.ButtonDown)
                {
                    buttonObj.ButtonDown = false;
                    buttonObj.ExpireSolution(true);
                    wasMomentaryPress = true;
                }
            }

            // The owner is expired once after all buttons are reset, not once per button.
            if (wasMomentaryPress) Owner.ExpireSolution(true);

            return GH_ObjectResponse.Release;
        }

        /// <summary>
        /// A left double-click on the title bar records an undo event, rescans for controls and
        /// expires the owner. Any left double-click returns Ignore, even outside the title; other
        /// buttons go to the base class.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (_titleBounds.Contains(e.CanvasLocation))
                {
                    Owner.RecordUndoEvent("Manual Control Scan");
                    OwnerComponent.ScanForControls();
                    Owner.ExpireSolution(true);
                }
                return GH_ObjectResponse.Ignore;
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }
        #endregion
    }
}
