/*
 * Prepares curves for drawing on the Grasshopper canvas. SolveInstance drops null curves, copies
 * the rest scaled about the world origin and scales the base point by the same factor. It then
 * stores these, with the colour, point count and visibility, in public fields for the
 * AttributesShape attributes.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.Canvas;
using Rhino.UI;
using Grasshopper.Kernel.Data;
using System.Runtime.Remoting.Lifetime;
using System.Drawing.Imaging;
using System.Windows.Markup;

namespace NorriNex
{
    public class DrawShapeComponent : GH_Component
    {
        public Point3d _point;
        public bool enabled;
        /// <summary>
        /// Scaled copies, not the input curves themselves.
        /// </summary>
        public List<Curve> curves;
        public int pcount;
        public Color _color;
        public DrawShapeComponent() : base("Draw Curves", "DrawCrv", "Draw curves on the canvas", "Wizard", "A | Legacy") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "", "Curves to draw", GH_ParamAccess.list);
            pManager.AddPointParameter("Point", "", "Base point, Origin by default", GH_ParamAccess.item, Point3d.Origin);
            pManager.AddColourParameter("Color", "", "Curves color", GH_ParamAccess.item, Color.Blue);
            pManager.AddNumberParameter("Scale", "", " ", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Count", "", "Number of points (segments)", GH_ParamAccess.item, 20);
            pManager.AddBooleanParameter("Show", "", "Show / Hide the drawing on the canvas", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            Point3d _point = new Point3d();
            bool enabled = false;
            double _scale = 1.0;
            int pcount = 20;
            Color _color = Color.Blue;

            // An unreadable curve list becomes an empty list instead of ending the solve.
            if (!DA.GetDataList(0, curves)) { curves = new List<Curve>(); }
            if (!DA.GetData(1, ref _point)) return;
            if (!DA.GetData(2, ref _color)) return;
            if (!DA.GetData(3, ref _scale)) return;
            if (!DA.GetData(4, ref pcount)) return;
            if (!DA.GetData(5, ref enabled)) return;


            // A scale of 0 would collapse every curve to the origin, so it falls back to 1. Count
            // is raised to at least 10: 3 becomes 10, while 20 stays 20.
            if (_scale == 0.0) _scale = 1.0;
            if (pcount < 10) pcount = 10;


            List<Curve> c;
            Transform tr;



            c = new List<Curve>();
            tr = Transform.Scale(Point3d.Origin, _scale);
            if (Valid(curves))
            {
                foreach (Curve cv in curves)
                {
                    // Each curve is duplicated before Transform, so the input objects handed in by
                    // other components are not changed.
                    Curve dup = cv.DuplicateCurve();
                    dup.Transform(tr);
                    c.Add(dup);
                }
            }
            this.enabled = enabled;
            this.curves = c;
            this.pcount = pcount;
            // The base point gets the same factor, so (2, 3, 0) with scale 2 becomes (4, 6, 0).
            this._point = _point * _scale;
            this._color = _color;
        }
        /// <summary>
        /// Removes null entries in place, walking backward so that RemoveAt never shifts an index
        /// still to be visited. Returns true if at least one curve remains; an empty list returns
        /// false.
        /// </summary>
        private bool Valid(List<Curve> curves)
        {
            bool valid = false;
            for (int i = curves.Count - 1; i >= 0; i--)
            {
                if (curves[i] == null)
                {
                    curves.RemoveAt(i);
                }
                else
                {
                    valid = true;
                }
            }
            return valid;
        }
        public override Guid ComponentGuid => new Guid("5DD22F22-A01F-45C1-B93A-E48761711B92");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.Resources.crv;
        public override void CreateAttributes()
        {
            m_attributes = new AttributesShape(this);
        }
    }
}
