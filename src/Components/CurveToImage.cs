/*
 * Renders a list of curves into a bitmap sized by a rectangle and outputs it as the Image.
 * SolveInstance reads all six inputs and stops at the first one missing, then clamps thickness and
 * scale. Each curve is copied and moved so the rectangle's corner 3 lands at the origin, then
 * mirrored so Y points down as bitmap rows do. The copies are scaled, turned into polylines,
 * gathered into one GDI+ path and stroked onto a bitmap cleared to the background colour. Valid
 * strips null curves first, and nothing is output when none remain.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;
using System.Drawing.Drawing2D;

namespace NorriNex
{
    public class CurveToBitmapComponent : GH_Component
    {
        public CurveToBitmapComponent()
          : base("Curve To Image", "C2I",
              "Convert curves to image",
              "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "", "Curves to convert", GH_ParamAccess.list);
            pManager.AddRectangleParameter("Rectangle", "", "Rectangle", GH_ParamAccess.item);
            pManager.AddColourParameter("Curve Color", "", "Curve color", GH_ParamAccess.item, Color.Black);
            pManager.AddColourParameter("BackColor", "", "Background color", GH_ParamAccess.item, Color.White);
            pManager.AddNumberParameter("Scale", "", "Image resolution", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Thickness", "", "Curve Thickness", GH_ParamAccess.item, 1.0);
            // Curves and Rectangle are optional, so an empty input ends the solve quietly through
            // the GetData checks below.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "Resulting image", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            var rectangle = new Rectangle3d();
            var curveColor = Color.Black;
            var backColor = Color.White;
            var scale = 1.0;
            var thickness = 1.0;

            // An empty curve input also clears the size text left in Message by an earlier solve.
            if (!(DA.GetDataList(0, curves)))
            {
                Message = "";
                return;
            }
            if (!(DA.GetData(1, ref rectangle)))
            {
                return;
            }
            if (!(DA.GetData(2, ref curveColor)))
            {
                return;
            }
            if (!(DA.GetData(3, ref backColor)))
            {
                return;
            }
            if (!(DA.GetData(4, ref scale)))
            {
                return;
            }
            if (!(DA.GetData(5, ref thickness)))
            {
                return;
            }
            // Only exactly zero is replaced; the pen width is in pixels and is not multiplied by
            // scale.
            if (thickness == 0)
            {
                thickness = 1.0;
            }
            // Scale works as pixels per model unit, so it is raised to at least 1 and the image is
            // never smaller than the rectangle measured in model units.
            if (scale < 1)
            {
                scale = 1.0;
            }
            var curvesPen = new Pen(curveColor, (float)thickness);

            var gh_markupCollection = new GH_MarkupCollection();
            // The translation runs first, then the mirror in the world ZX plane flips Y. Example:
            // a rectangle from (0,0) to (100,50) has corner 3 at (0,50), so point (10,40) becomes
            // (10,-10) and then (10,10), ten units below the top edge.
            var mirror = Transform.Mirror(Plane.WorldZX) * Transform.Translation(Point3d.Origin - rectangle.Corner(3));

            var t = Transform.Scale(Point3d.Origin, scale);

            if (Valid(curves))
            {
                foreach (var curve in curves)
                {
                    // Transforms act on a duplicate so the incoming curves stay unchanged.
                    var copy = curve.DuplicateCurve();
                    copy.Transform(mirror);
                    // Scaling comes after mirroring; with scale 2 the point above ends at (20,20)
                    // and the 100x50 rectangle yields a 200x100 image.
                    copy.Transform(t);
                    // Each curve is approximated by a polyline with 0.01 tolerances, and only
                    // polylines go into the markup path.
                    gh_markupCollection.Add(copy.ToPolyline(0.01, 0.01, 0, 0).ToPolyline());
                }

                // Only scaling is applied to the rectangle, since translation and mirroring leave
                // its width and height, which are all the bitmap needs, unchanged.
                rectangle.Transform(t);
                var graphicsPath = gh_markupCollection.ToGraphicsPath();

                // Width and height are truncated to whole pixels.
                Bitmap image = new Bitmap((int)rectangle.Width, (int)rectangle.Height);

                using (Graphics graph = Graphics.FromImage(image))
                {
                    graph.Clear(backColor);
                    graph.CompositingQuality = CompositingQuality.HighQuality;
                    graph.DrawPath(curvesPen, graphicsPath);
                }

                if (image != null)
                {
                    Message = image.Width + "x" + image.Height;
                    DA.SetData(0, image);
                }
                else
                    Message = "";
            }
        }

        /// <summary>
        /// Removes null entries in place, walking backwards so RemoveAt doesn't shift indices still
        /// to be visited. Returns true when at least one curve remains and false for an empty list.
        /// </summary>
        bool Valid(List<Curve> curves)
        {
            var valid = false;
            for (var i = curves.Count - 1; i >= 0; i--)
            {
                if (curves[i] == null)
                {
                    curves.RemoveAt(i);
                    continue;
                }
                valid = true;
            }
            return valid;
        }


        public override Guid ComponentGuid => new Guid("EF2825D2-D116-4C03-8837-8E2E173904DE");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ctoim;
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
