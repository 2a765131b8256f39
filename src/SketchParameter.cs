/*
 * Holds the sketch data as strokes of points local to the drawing area, plus one shared brush
 * thickness, and turns it into Grasshopper output. SketchAttributes edits both fields from mouse
 * input and then expires the solution. CollectVolatileData_Custom then rebuilds a tree with a
 * bitmap of the strokes at {0} and Rhino polylines at {1}, taking size and position from the
 * attributes' SketchArea. Write and Read store the same data under indexed keys, so a saved
 * document restores the sketch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using NorriNex.Properties;

namespace NorriNex
{
    /// <summary>
    /// A specialized Grasshopper parameter that provides a resizable sketchpad.
    /// </summary>
    public class SketchParameter : GH_Param<IGH_Goo>
    {
        #region Fields & Properties

        /// <summary>
        /// Each inner list is one stroke, in coordinates relative to the top-left of
        /// SketchAttributes.SketchArea; the attributes append to the last list while drawing.
        /// </summary>
        public List<List<PointF>> Strokes = new List<List<PointF>>();
        /// <summary>
        /// The slider keeps this between 1 and 50, but Read accepts whatever value is stored.
        /// </summary>
        public float BrushThickness { get; internal set; } = 3f;

        #endregion

        #region Constructor
        
        public SketchParameter()
          : base("Live Sketch", "LSketch", "A resizable surface for sketching. Outputs a DataTree containing the Bitmap at {0} and a list of Polylines at {1}.", "Wizard", "B | Extra", GH_ParamAccess.tree)
        {
        }
        #endregion

        #region Component Setup & Overrides

        /// <summary>
        /// Grasshopper uses this identifier to recreate the parameter from saved files, so
        /// documents saved with a different value would not match it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9064F63B-5745-4536-B221-2E6B5598B9FB");
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override Bitmap Icon => Resources.pen;

        public override void CreateAttributes()
        {
            // CollectVolatileData_Custom needs attributes of this type to read the drawing area;
            // with any other type it returns with no data.
            m_attributes = new SketchAttributes(this);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Clear Sketch", OnClearSketch_Clicked);
        }

        /// <summary>
        /// This method is called by Grasshopper's data-flow engine.
        /// It builds an indexed tree structure with the Bitmap at {0} and the PolylineCurves at {1}.
        /// </summary>
        protected override void CollectVolatileData_Custom()
        {
            m_data.Clear(); 
            // Drops one-point strokes, including any restored by Read, before both outputs are
            // built.
            Strokes.RemoveAll(s => s.Count < 2);
        
            if (!(m_attributes is SketchAttributes attributes)) return;
        
            RectangleF sketchArea = attributes.SketchArea;
            // Before the attributes are laid out the area is empty, so the output stays empty.
            if (sketchArea.Width <= 1 || sketchArea.Height <= 1) return;
        
            var dataTree = new GH_Structure<IGH_Goo>();
            // The bitmap matches the padded drawing area truncated to whole pixels, for example
            // 190 by 120 at the default size; strokes are drawn in local coordinates with no
            // offset.
            Bitmap sketchBitmap = new Bitmap((int)sketchArea.Width, (int)sketchArea.Height);

            using (Graphics g = Graphics.FromImage(sketchBitmap))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The background is transparent, unlike the white area on the canvas, so only the
                // strokes carry colour.
                g.Clear(Color.Transparent);

                if (Strokes.Any())
                {
                    using (Pen sketchPen = new Pen(Color.Black, BrushThickness))
                    {
                        sketchPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        sketchPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        sketchPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        foreach (var stroke in Strokes)
                        {
                            if (stroke.Count > 1)
                                g.DrawLines(sketchPen, stroke.ToArray());
                        }
                    }
                }
            }
            dataTree.Append(new GH_ObjectWrapper(sketchBitmap), new GH_Path(0));
        
            if (Strokes.Any())
            {
                var polylineCurves = new List<GH_Curve>();
                foreach (var stroke in Strokes)
                {
                    if (stroke.Count < 2) continue;
            
                    // Points go back to canvas coordinates with Y negated, since canvas Y grows
                    // downward and Rhino Y upward; a local (10,20) in an area at (105,25) becomes
                    // (115,-45,0).
                    var rhinoPoints = stroke.Select(p => new Point3d(p.X + sketchArea.Left, -(p.Y + sketchArea.Top), 0));
                    var rhinoPolyline = new Polyline(rhinoPoints);
                    polylineCurves.Add(new GH_Curve(new PolylineCurve(rhinoPolyline)));
                }
                // Branch {1} is added only when strokes exist, so an empty sketch outputs the
                // bitmap alone.
                dataTree.AppendRange(polylineCurves, new GH_Path(1));
            }

            m_data = dataTree;
        }

        /// <summary>
        /// Saves the parameter's internal state (brush thickness and all stroke data) to the Grasshopper file.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Keys follow the indexed Stroke_i_PointCount and Stroke_i_Point_j pattern that Read
            // looks up, so the two methods must change together.
            writer.SetSingle("BrushThickness", BrushThickness);

            writer.SetInt32("StrokeCount", Strokes.Count);
            for (int i = 0; i < Strokes.Count; i++)
            {
                writer.SetInt32($"Stroke_{i}_PointCount", Strokes[i].Count);
                for (int j = 0; j < Strokes[i].Count; j++)
                {
                    writer.SetDrawingPointF($"Stroke_{i}_Point_{j}", Strokes[i][j]);
                }
            }
            return base.Write(writer);
        }

        /// <summary>
        /// Reads the parameter's internal state from the Grasshopper file, restoring the brush thickness and stroke data.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Clearing first makes reading replace the sketch instead of adding to it.
            Strokes.Clear();

            float thickness = BrushThickness;
            // A missing value leaves the current thickness in place.
            if (reader.TryGetSingle("BrushThickness", ref thickness))
            {
                BrushThickness = thickness;
            }

            int strokeCount = 0;
            if (reader.TryGetInt32("StrokeCount", ref strokeCount))
            {
                for (int i = 0; i < strokeCount; i++)
                {
                    int pointCount = 0;
                    // A stroke with a missing count is skipped and missing points are left out, so
                    // restored strokes can be shorter than written; under-length ones are purged
                    // on the next solution.
                    if (reader.TryGetInt32($"Stroke_{i}_PointCount", ref pointCount))
                    {
                        var newStroke = new List<PointF>();
                        for (int j = 0; j < pointCount; j++)
                        {
                            PointF point = default(PointF);
                            if (reader.TryGetDrawingPointF($"Stroke_{i}_Point_{j}", ref point))
                            {
                                newStroke.Add(point);
                            }
                        }
                        Strokes.Add(newStroke);
                    }
                }
            }
            return base.Read(reader);
        }

        private void OnClearSketch_Clicked(Object s, EventArgs e)
        {
            if (Strokes.Any())
            {
                // Undo is recorded only when there is something to clear, so an empty sketch adds
                // no undo step.
                RecordUndoEvent("Clear Sketch");
                Strokes.Clear();
                ExpireSolution(true);
            }
        }
        #endregion
    }
}
