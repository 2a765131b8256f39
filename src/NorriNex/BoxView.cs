/*
 * Builds flat-pack box panels from a box Brep and three lists of outline curves. For each panel
 * pair it takes one face and one edge of the box and builds a reference rectangle, then uses a
 * plane-to-plane transform to carry the first outline from a flat layout onto that face. A shifted
 * copy of the outline stands in for the opposite face, and every outline is extruded by the
 * thickness. The extrusions are then pushed outward along world axes by the offset so the panels
 * appear exploded. CreateRect and CreateOrient run before TransformFace, which moves the first
 * curve of each list in place before CreateExtrusion reads it.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types.Transforms;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorriNex
{
    public class BoxPatternViewComponent : GH_Component
    {
        public BoxPatternViewComponent()
          : base("Box View", "BoxView",
              "",
              "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Input Box", "", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Top Bottom", "", "", GH_ParamAccess.list);
            pManager.AddCurveParameter("Front Back", "", "", GH_ParamAccess.list);
            pManager.AddCurveParameter("Left Right", "", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "", "", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Offset", "", "", GH_ParamAccess.item, 1);

            // The first four inputs are marked optional, yet SolveInstance still returns without
            // output when any of them carries no data.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Emits five breps, or six when the top/bottom list holds two curves, in the order
            // ExplodeResult pairs with its translations.
            pManager.AddGenericParameter("Box", "", "", GH_ParamAccess.list);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {

            Brep box = null;
            List<Curve> topBottom = new List<Curve>();
            List<Curve> frontBack = new List<Curve>();
            List<Curve> leftRight = new List<Curve>();
            double thickness = 1;
            double distance = 1;

            if (!DA.GetData(0, ref box)) return;

            topBottom = new List<Curve>();
            frontBack = new List<Curve>();
            leftRight = new List<Curve>();

            // An empty list makes GetDataList fail, so all three outline lists must carry curves
            // or the solve stops with nothing set.
            if (!DA.GetDataList(1, topBottom) || topBottom == null) return; // Top Bottom
            if (!DA.GetDataList(2, frontBack) || frontBack == null) return; // Front Back
            if (!DA.GetDataList(3, leftRight) || leftRight == null) return; // Left Right
            if (!DA.GetData(4, ref thickness)) return;
            if (!DA.GetData(5, ref distance)) return;

            if (box != null &&
                topBottom != null &&
                frontBack != null &&
                leftRight != null)
            {

                if (topBottom.Count > 0 &&
                    frontBack.Count > 0 &&
                    leftRight.Count > 0)
                {

                    // Faces
                    BrepFace tbFace = box.Faces[4];
                    // Faces 4, 0 and 3 and edges 0, 1 and 8 are read by index from the box's own
                    // numbering, so a Brep whose faces are ordered differently puts the panels on
                    // other faces.
                    BrepFace fbFace = box.Faces[0];
                    BrepFace lrFace = box.Faces[3];

                    // Edges
                    BrepEdge tbEdge = box.Edges[0];
                    BrepEdge fbEdge = box.Edges[1];
                    BrepEdge lrEdge = box.Edges[8];


                    // Outputs

                    // Rectangle
                    Rectangle3d tbRectangle = CreateRect(tbFace, true);
                    // Only the top/bottom rectangle swaps its sides, so its width comes from the
                    // face's second iso curve.
                    Rectangle3d fbRectangle = CreateRect(fbFace, false);
                    Rectangle3d lrRectangle = CreateRect(lrFace, false);


                    // Orient
                    Transform tbOrient = CreateOrient(tbFace, tbRectangle, thickness, true, false, 0, tbEdge.GetLength());
                    // n = 0, 1, 2 places the three reference rectangles side by side along X, and
                    // all three calls use the length of edge 0 as the spacing step.
                    Transform fbOrient = CreateOrient(fbFace, fbRectangle, thickness, false, false, 1, tbEdge.GetLength());
                    Transform lrOrient = CreateOrient(lrFace, lrRectangle, thickness, false, true, 2, tbEdge.GetLength());


                    // (Curve)
                    Curve tbCrv = TransformFace(topBottom[0], lrEdge, tbOrient, Vector3d.ZAxis, thickness);
                    // Each call moves the first curve of its list onto its face in place and
                    // returns a copy shifted along one axis. The top/bottom copy is shifted by
                    // edge 8 along Z, front/back by edge 1 along Y, and left/right by edge 0 along
                    // X.
                    Curve fbCrv = TransformFace(frontBack[0], fbEdge, fbOrient, Vector3d.YAxis, thickness);
                    Curve lrCrv = TransformFace(leftRight[0], tbEdge, lrOrient, Vector3d.XAxis, thickness);


                    // Extrusion
                    Brep tb = CreateExtrusion(topBottom[0], thickness);
                    // Because TransformFace already moved these curves, the extrusions are built
                    // from the placed outlines, not from the flat layout.
                    Brep fb = CreateExtrusion(frontBack[0], thickness);
                    Brep fbcurve = CreateExtrusion(fbCrv, thickness);
                    Brep lr = CreateExtrusion(leftRight[0], thickness);
                    Brep lrcurve = CreateExtrusion(lrCrv, thickness);


                    List<Brep> result = new List<Brep>
                {
                    tb, fb, fbcurve, lr, lrcurve
                };

                    // The top panel is extruded from the shifted copy of the first curve, so a
                    // second curve only decides whether the top is added. Inserting at index 1
                    // keeps pairs adjacent: bottom, top, front, back, left, right.
                    if (topBottom.Count == 2)
                    {
                        Brep tbcurve = CreateExtrusion(tbCrv, thickness);
                        result.Insert(1, tbcurve);

                    }

                    List<Brep> ExplodedResult = ExplodeResult(result, distance);

                    DA.SetDataList(0, ExplodedResult);


                }
            }

        }

        private List<Brep> ExplodeResult(List<Brep> breps, double distance)
        {
            // Translations are matched to list positions, so six breps move in pairs along -Z/+Z,
            // -Y/+Y and -X/+X. With offset 1 the bottom moves one unit down and the top one unit
            // up. Any other count returns the list unmoved, and the breps are transformed in
            // place.
            if (breps.Count == 6)
            {
                Transform[] orient = new Transform[]
                {
            Transform.Translation(-Vector3d.ZAxis * distance),
            Transform.Translation(Vector3d.ZAxis * distance),
            Transform.Translation(-Vector3d.YAxis * distance),
            Transform.Translation(Vector3d.YAxis * distance),
            Transform.Translation(-Vector3d.XAxis * distance),
            Transform.Translation(Vector3d.XAxis * distance)
                };

                for (int i = 0; i < breps.Count; i++)
                {
                    breps[i].Transform(orient[i]);
                }
            }
            else if (breps.Count == 5)
            {
                // Five breps lack the top, so the +Z entry is dropped and the remaining entries
                // keep their pairing.
                Transform[] orient = new Transform[]
                {
            Transform.Translation(-Vector3d.ZAxis * distance),
            Transform.Translation(-Vector3d.YAxis * distance),
            Transform.Translation(Vector3d.YAxis * distance),
            Transform.Translation(-Vector3d.XAxis * distance),
            Transform.Translation(Vector3d.XAxis * distance)
                };

                for (int i = 0; i < breps.Count; i++)
                {
                    breps[i].Transform(orient[i]);
                }
            }

            return breps;
        }
        private Brep CreateExtrusion(Curve curve, double dist)
        {
            Plane p;
            curve.TryGetPlane(out p);

            // The direction test only matches planes whose normal is exactly a world axis; for any
            // other plane the vector stays Vector3d.Unset.
            Vector3d vector = Vector3d.Unset;
            if (Math.Abs(p.ZAxis.X) == 1) vector = Vector3d.XAxis;
            if (Math.Abs(p.ZAxis.Y) == 1) vector = Vector3d.YAxis;
            if (Math.Abs(p.ZAxis.Z) == 1) vector = Vector3d.ZAxis;

            // Reversing curves that run clockwise seen along that axis gives every outline the
            // same winding before Extrusion.Create builds a capped solid of height dist. The
            // reversal changes the caller's curve.
            if (curve.ClosedCurveOrientation(vector) == CurveOrientation.Clockwise)
            {
                curve.Reverse();
            }
            Brep result = Extrusion.Create(curve, dist, true).ToBrep();

            return result;
        }

        /// <summary>
        /// Sides come from the lengths of the face's two iso curves at parameter 0. For a 10 by 4
        /// face this gives a 10 by 4 rectangle on WorldXY at the origin, or 4 by 10 when flip is
        /// set.
        /// </summary>
        private Rectangle3d CreateRect(BrepFace face, bool flip)
        {
            Rectangle3d rect = Rectangle3d.Unset;

            Curve a = face.IsoCurve(0, 0);
            Curve b = face.IsoCurve(1, 0);

            if (!flip) rect = new Rectangle3d(Plane.WorldXY, a.GetLength(), b.GetLength());
            else rect = new Rectangle3d(Plane.WorldXY, b.GetLength(), a.GetLength());

            return rect;
        }

        private Curve TransformFace(Curve curve, Curve edge, Transform orient, Vector3d vector, double thickness)
        {
            // Transforms the caller's curve itself, so the input curve ends up on the face. The
            // copy moves by vector times (edge length minus thickness), so edge 10 and thickness 1
            // give 9 units.
            curve.Transform(orient);
            Curve curve1 = curve.DuplicateCurve();
            Transform translate = Transform.Translation(vector * (edge.GetLength() - thickness));
            curve1.Transform(translate);
            return curve1;
        }

        private Transform CreateOrient(BrepFace face, Rectangle3d rect, double thickness, bool flipA, bool flipB, int n, double lenght)
        {
            // Face
            Plane fbfp;
            // The face plane is moved to the world origin, then either flipped (X and Y swapped,
            // normal reversed) or given a negated X axis.
            face.TryGetPlane(out fbfp);
            fbfp.Origin = Point3d.Origin;
            if (flipA) fbfp.Flip();
            if (flipB) fbfp = new Plane(Point3d.Origin, -fbfp.XAxis, fbfp.YAxis);

            // Rect
            Curve crv = rect.ToNurbsCurve().DuplicateSegments()[0];
            // Shifts the rectangle to slot n of the layout: with lenght 10 and thickness 1, slot 2
            // starts 22 units along X. The returned transform maps the plane fitted to this
            // shifted rectangle onto the face plane, so curves drawn in that slot land on the
            // face.
            Transform trans = Transform.Translation((double)n * Vector3d.XAxis * (lenght + thickness));
            rect.Transform(trans);
            Plane fbfr;
            rect.ToNurbsCurve().TryGetPlane(out fbfr);

            // Orient
            Transform t = Transform.PlaneToPlane(fbfr, fbfp);

            return t;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.lbox;

        public override GH_Exposure Exposure => GH_Exposure.octonary;

        public override Guid ComponentGuid => new Guid("70C8A6D5-8F3B-4877-AC77-E08EFB1FDEBD");
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
