/*
 * Draws and handles input for a sketch-pad parameter on the Grasshopper canvas: a header with the
 * nickname, a white drawing area and a brush-size slider, stacked top to bottom. Layout splits the
 * component bounds into these three bands, Render paints them, and the mouse handlers edit the
 * owner's Strokes and BrushThickness directly. A press in the slider or in the drawing area sets a
 * flag. Later move events read that flag, and the matching mouse-up clears it and expires the
 * owner's solution so its outputs are rebuilt. Stroke points are kept relative to the drawing
 * area's top-left corner, so the handlers and the renderer subtract or add that corner.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace NorriNex
{
    public class SketchAttributes : ProportionalResizableAttributes<SketchParameter>
    {
        #region Fields & Properties

        /// <summary>
        /// Band heights in canvas units; Layout takes both out of the component height, so the
        /// default 170 leaves 130 for the drawing area before padding.
        /// </summary>
        private const int HEADER_HEIGHT = 20;
        private const int SLIDER_HEIGHT = 20;
        private const int PADDING = 5;
        /// <summary>
        /// Slider range; the knob position and the mouse mapping both convert between this range
        /// and 0..1 over the track width.
        /// </summary>
        private const float MIN_BRUSH_SIZE = 1.0f;
        private const float MAX_BRUSH_SIZE = 50.0f;

        /// <summary>
        /// Padded drawing area that the owner reads to size its bitmap and offset polyline points;
        /// until Layout runs it is empty, and the owner then outputs nothing.
        /// </summary>
        public RectangleF SketchArea { get; private set; }
        private RectangleF HeaderBounds { get; set; }
        private RectangleF _sliderArea;
    
        private SketchParameter OwnerSketch => Owner;
        /// <summary>
        /// Set on a press inside the drawing area or slider and cleared on mouse-up; move events
        /// act only while one of them is set.
        /// </summary>
        private bool _isDrawing = false;
        private bool _isDraggingSlider = false;
    
        // State field to track if we are in "straight line" mode
        private bool _isDrawingStraightLine = false;
    
        #endregion
    
        #region Constructor & Overrides
        public SketchAttributes(SketchParameter owner) : base(owner)
        {
            // Initial size of 200 by 170, which leaves a 190 by 120 drawing area once Layout
            // removes the header, slider and padding.
            Bounds = new RectangleF(0, 0, 200, 170);
        }
    
        protected override System.Drawing.Size MinimumSize => new System.Drawing.Size(100, 100);
        protected override Padding SizingBorders => new Padding(6);
        public override bool HasInputGrip => false;
        public override bool TooltipEnabled => false;

        protected override void Layout()
        {
            base.Layout();
            RectangleF componentBounds = GH_Convert.ToRectangle(Bounds);
            HeaderBounds = new RectangleF(componentBounds.X, componentBounds.Y, componentBounds.Width, HEADER_HEIGHT);
            SketchArea = new RectangleF(componentBounds.X, componentBounds.Y + HEADER_HEIGHT, componentBounds.Width, componentBounds.Height - HEADER_HEIGHT - SLIDER_HEIGHT);
            // Built from the unpadded area's bottom, so this must come before the inflate below;
            // otherwise the slider would sit 5 units higher and stop short of the component's
            // bottom edge.
            _sliderArea = new RectangleF(componentBounds.X, SketchArea.Bottom, componentBounds.Width, SLIDER_HEIGHT);
            // Shrinks the area by 5 on every side, so 200 by 130 becomes 190 by 120, offset by
            // (5,5).
            SketchArea = RectangleF.Inflate(SketchArea, -PADDING, -PADDING);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // All custom drawing happens in the Wires channel; other channels get only the base
            // rendering.
            if (channel != GH_CanvasChannel.Wires) return;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal, 0, 0);
            capsule.AddOutputGrip(OutputGrip);
            capsule.Render(g, Selected, Owner.Locked, false);
            capsule.Dispose();
            RectangleF highlightRect = Bounds;
            highlightRect.Inflate(1, 1);
            if (Selected)
            {
                using (Pen pen = new Pen(Color.FromArgb(0, 120, 212), 1.0f))
                {
                    g.DrawRectangle(pen, GH_Convert.ToRectangle(highlightRect));
                }
            }
            using (SolidBrush headerBrush = new SolidBrush(Color.FromArgb(215, 215, 215)))
            {
                g.FillRectangle(headerBrush, HeaderBounds);
            }
            g.DrawString(Owner.NickName, GH_FontServer.StandardBold, Brushes.Black, HeaderBounds, GH_TextRenderingConstants.CenterCenter);
            using (SolidBrush whiteBrush = new SolidBrush(Color.White))
            {
                g.FillRectangle(whiteBrush, SketchArea);
            }
            g.DrawRectangle(Pens.Black, Rectangle.Round(SketchArea));
            if (OwnerSketch.Strokes.Any())
            {
                // The clip limits only the strokes to the drawing area; saving and restoring the
                // state keeps it from cutting off the slider drawn afterward.
                GraphicsState gs = g.Save();
                g.SetClip(SketchArea);
                // All strokes share one pen width, so moving the slider redraws every existing
                // stroke at the new thickness.
                using (Pen p = new Pen(Color.Black, OwnerSketch.BrushThickness))
                {
                    p.StartCap = LineCap.Round;
                    p.EndCap = LineCap.Round;
                    p.LineJoin = LineJoin.Round;
                    foreach (var stroke in OwnerSketch.Strokes)
                    {
                        // DrawLines needs at least two points, so a stroke that has just started
                        // with one point is skipped until it grows.
                        if (stroke.Count < 2) continue;
                    
                        // Stored points are local, so the area's top-left is added back to place
                        // them on the canvas.
                        var points = stroke.Select(point => new PointF(point.X + SketchArea.Left, point.Y + SketchArea.Top)).ToArray();
                        g.DrawLines(p, points);
                    }
                }
                g.Restore(gs);
            }
            RenderBrushSlider(g, _sliderArea);
        }
    
        private void RenderBrushSlider(Graphics g, RectangleF sliderBounds)
        {
            using (SolidBrush sliderBackBrush = new SolidBrush(Color.FromArgb(225, 225, 225)))
            {
                g.FillRectangle(sliderBackBrush, sliderBounds);
            }
            g.DrawRectangle(Pens.DarkGray, Rectangle.Round(sliderBounds));

            RectangleF trackArea = sliderBounds;
            // The track is inset 15 from each side and 8 from top and bottom; in a 20-high slider
            // it is 4 high, and the line and knob sit on its top edge.
            trackArea.Inflate(-15, -8);
            using (Pen trackPen = new Pen(Color.DimGray, 2))
            {
                g.DrawLine(trackPen, trackArea.Location, new PointF(trackArea.Right, trackArea.Top));
            }
        
            // Maps thickness to 0..1; for example 3 gives (3 - 1) / 49 ≈ 0.04, about 7 units along
            // a 170-unit track.
            float normalizedValue = (OwnerSketch.BrushThickness - MIN_BRUSH_SIZE) / (MAX_BRUSH_SIZE - MIN_BRUSH_SIZE);
            float knobX = trackArea.X + (normalizedValue * trackArea.Width);
            RectangleF knobRect = new RectangleF(knobX - 4, trackArea.Y - 4, 8, 8);
            using (SolidBrush knobBrush = new SolidBrush(_isDraggingSlider ? Color.CornflowerBlue : Color.Gray))
            using (Pen borderPen = new Pen(Color.Black))
            {
                g.FillEllipse(knobBrush, knobRect);
                g.DrawEllipse(borderPen, knobRect);
            }
        
            string text = OwnerSketch.BrushThickness.ToString("F1");
            g.DrawString(text, GH_FontServer.Standard, Brushes.Black, sliderBounds, GH_TextRenderingConstants.CenterCenter);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the left button starts a slider drag or a stroke; other buttons fall through to
            // default handling.
            if (e.Button != MouseButtons.Left) return base.RespondToMouseDown(sender, e);
                
            // A press here records one undo point before the thickness changes; moves don't record
            // again, so one record covers the whole drag.
            if (_sliderArea.Contains(e.CanvasLocation))
            {
                _isDraggingSlider = true;
                OwnerSketch.RecordUndoEvent("Set Brush Thickness");
                UpdateBrushThicknessFromMouse(e.CanvasLocation);
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }
            
            if (SketchArea.Contains(e.CanvasLocation))
            {
                _isDrawing = true;
            
                // Check if Shift is being held to start a straight line
                _isDrawingStraightLine = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;

                OwnerSketch.RecordUndoEvent("Start Sketch Stroke");
                OwnerSketch.Strokes.Add(new List<PointF>());
                // Canvas position minus the area's top-left gives the local point stored in the
                // stroke.
                PointF point = new PointF(e.CanvasLocation.X - SketchArea.Left, e.CanvasLocation.Y - SketchArea.Top);
                OwnerSketch.Strokes.Last().Add(point);

                // With Shift held, the start point is duplicated so the stroke already has two
                // points and move events can overwrite the second as the line's end.
                if (_isDrawingStraightLine)
                    OwnerSketch.Strokes.Last().Add(point); // Add second point for a valid line

                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }
    
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_isDraggingSlider)
            {
                UpdateBrushThicknessFromMouse(e.CanvasLocation);
                sender.Refresh();
                // Capture keeps move and up events coming to this object while dragging, even
                // outside its bounds.
                return GH_ObjectResponse.Capture;
            }

            if (_isDrawing)
            {
                // Mouse-down adds a new stroke whenever it sets _isDrawing, so the last stroke is
                // the one being drawn.
                List<PointF> currentStroke = OwnerSketch.Strokes.Last();
                // Points are not clamped to the drawing area; those outside it are stored and
                // hidden only by the render clip.
                PointF newPoint = new PointF(e.CanvasLocation.X - SketchArea.Left, e.CanvasLocation.Y - SketchArea.Top);

                // Check for Shift key press/release in real-time
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                {
                    _isDrawingStraightLine = true;
                    // If already in straight line mode, just update the endpoint
                    if (currentStroke.Count > 1)
                    {
                        // Overwriting the last point gives a straight segment from the point
                        // before it to the cursor, so pressing Shift mid-stroke straightens only
                        // from the latest freehand point.
                        currentStroke[currentStroke.Count - 1] = newPoint;
                    }
                    else // First point of the line, add it
                    {
                        currentStroke.Add(newPoint);
                    }
                }
                else // Shift is not pressed
                {
                    // If we were just drawing a straight line, stop the mode
                    if (_isDrawingStraightLine)
                    {
                        _isDrawingStraightLine = false;
                    }
    
                    // Standard behavior: add points with distance check
                    PointF lastPoint = currentStroke.Last();
                    float dx = newPoint.X - lastPoint.X;
                    float dy = newPoint.Y - lastPoint.Y;
                    // Squared distance over 4 means more than 2 units away; from (10,10), (11,11)
                    // gives 2 and is dropped, while (12,11) gives 5 and is added.
                    if (dx * dx + dy * dy > 4.0f)
                    {
                        currentStroke.Add(newPoint);
                    }
                }

                sender.Refresh();
                return GH_ObjectResponse.Capture;
            }
            return base.RespondToMouseMove(sender, e);
        }
    
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_isDraggingSlider)
            {
                _isDraggingSlider = false;
                // A new thickness reaches the output only once the solution is expired and the
                // bitmap is redrawn.
                OwnerSketch.ExpireSolution(true);
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            if (_isDrawing)
            {
                _isDrawing = false;
                _isDrawingStraightLine = false; // Reset state
    
                // A plain click leaves a one-point stroke, which is removed here; a Shift-click
                // keeps two equal points and stays.
                if (OwnerSketch.Strokes.Any() && OwnerSketch.Strokes.Last().Count < 2)
                {
                    OwnerSketch.Strokes.RemoveAt(OwnerSketch.Strokes.Count - 1);
                }
                OwnerSketch.ExpireSolution(true);
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }
        
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Returns Capture for any double click instead of calling the base handler.
            return GH_ObjectResponse.Capture;
        }

        private void UpdateBrushThicknessFromMouse(PointF canvasMouseLocation)
        {
            // Uses the same inset as RenderBrushSlider so the knob lands under the cursor.
            RectangleF trackArea = _sliderArea;
            trackArea.Inflate(-15, -8);

            float relativeX = canvasMouseLocation.X - trackArea.X;
            // The clamp pins drags past either end at 1 or 50; 85 units into a 170-unit track
            // gives 0.5 and a thickness of 25.5.
            float normalizedValue = Math.Max(0, Math.Min(1, relativeX / trackArea.Width));
            float newThickness = MIN_BRUSH_SIZE + (normalizedValue * (MAX_BRUSH_SIZE - MIN_BRUSH_SIZE));
        
            OwnerSketch.BrushThickness = newThickness;
        }
        #endregion
    }
}
