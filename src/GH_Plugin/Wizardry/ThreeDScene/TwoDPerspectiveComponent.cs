/*
 * Projects a tree of 3D points into a 2D view and estimates vanishing points for them.
 * SolveInstance converts each point to polar form (angle, radius, height), then to rotated screen
 * coordinates through either the perspective or the orthographic formula. It then projects the
 * corners of a shrunken bounding box around all points and intersects the projected edges to find
 * vanishing points. The withz flag, toggled from the context menu and saved with the document,
 * flattens output z to 0 and decides whether vanishing points are output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NorriNex
{
    public class TwoDPerspectiveComponent : GH_Component
    {
        /// <summary>
        /// When true, projected points get z = 0 and vanishing points are output; when false, the
        /// rotated depth is kept as z and the vanishing-point output stays empty.
        /// </summary>
        public Boolean withz = true;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.persp;
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        public override Guid ComponentGuid => new Guid("B91EDF2C-D7EB-46B1-9811-86F710C7D150");

        public TwoDPerspectiveComponent() : base ("2D Perspective", "2DPersp", "", "Wizard", "A | Legacy") {
        }

		public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			GH_DocumentObject.Menu_AppendSeparator(menu);
            

			// The item's checked state mirrors withz, so a checked "Flat" means z is zeroed.
			var item = GH_DocumentObject.Menu_AppendItem(menu, "Flat", ZValue, true, withz);
        }

        public void ZValue(object sender, EventArgs e)
		{
            withz = !withz;
            // Re-solving is needed because withz changes both the projected z values and whether
            // vanishing points are emitted.
            this.ExpireSolution(true);
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "", "", GH_ParamAccess.tree);
            pManager.AddNumberParameter("XZ Angle", "", "Rotation around Y axis, angle in radians (-pi to pi)", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("YZ Angle", "", "Rotation around X axis, angle in radians (-pi to pi)", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Focal Length", "", "Represents distance from camera", GH_ParamAccess.item, 100.0);
            // In SolveInstance this value lands in the variable persp, where true selects Ortho
            // and false selects Persp.
            pManager.AddBooleanParameter("View Type", "", "False: Perspective, True: Orthographic", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Perspective", "", "", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Vanishing Points", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double xz = 1.0, yz = 1.0, focal = 100.0;
            bool persp = false;
            GH_Structure<GH_Point> output = new GH_Structure<GH_Point>();
            if (!DA.GetDataTree(0, out GH_Structure<GH_Point> pts)) return;
            if (!DA.GetData(1, ref xz)) return;
            if (!DA.GetData(2, ref yz)) return;
            if (!DA.GetData(3, ref focal)) return;
            if (!DA.GetData(4, ref persp)) return;
            if (pts == null || pts.Branches.Count == 0) return;
            // A zero focal length would make every perspective scale factor d / (d - z') zero, so
            // it falls back to 100.
            if (focal == 0) focal = 100;

            for (int branch = 0; branch < pts.Branches.Count; branch++)
            {

                List<GH_Point> pointList = pts.Branches[branch];

                for (int i = 0; i < pointList.Count; i++)
                {
                    // The angles are passed unnormalized here, unlike the vanishing-point call
                    // below.
                    Point3d point = pointList[i].Value;
                    Point3d point2 = CreateView(point, xz, yz, focal, persp);

                    // Persp returns null for points at or behind the camera, which CreateView
                    // turns into Unset, so such points are dropped and branches may shrink.
                    if (point2 != Point3d.Unset)
                    {
                        GH_Point gHPoint = new GH_Point(point2);
                        // The output path is built from the branch index, not the input path, so
                        // an input path like {3;1} in the first branch comes out as {0}.
                        output.Append(gHPoint, new GH_Path(branch));
                    }
                }
            }

            DA.SetDataTree(0, output);


            double scaleFactor = 0.001;
            // Flattening a copy gathers every point into one branch so the bounding box covers all
            // of them without altering the input tree.
            GH_Structure<GH_Point> pts2 = pts.Duplicate();
            pts2.Flatten(null);
            List<Point3d> vanishingPoints = CreatePoints(pts2.Branches[0].ConvertAll(pt => pt.Value), NormalizeAngle(xz), NormalizeAngle(yz), focal, persp, scaleFactor);
            if(withz) DA.SetDataList(1, vanishingPoints);
        }

        private double NormalizeAngle(double angle)
        {
            // The % operator keeps the sign, so the result lies in (-2π, 2π) before folding; e.g.
            // 7 becomes 0.717 and -4 becomes -4 + 2π = 2.283.
            double normalizedAngle = angle % (2 * Math.PI);

            if (normalizedAngle < -Math.PI)
            {
                normalizedAngle += 2 * Math.PI;
            }
            else if (normalizedAngle > Math.PI)
            {
                normalizedAngle -= 2 * Math.PI;
            }
            return normalizedAngle;
        }

        #region math
        /// <summary>
        /// Converts Cartesian coordinates to cylindrical ones: theta from Atan2 in (-π, π], r as
        /// the distance from the z axis, and z unchanged.
        /// </summary>
        private Tuple<double, double, double> c_toc(double x0, double y0, double z0)
        {
            double theta = Math.Atan2(y0, x0);
            double r = Math.Sqrt(x0 * x0 + y0 * y0);
            double z = z0;
            return Tuple.Create(theta, r, z);
        }

        /// <summary>
        /// Depth after rotation: a is added to the polar angle, and a2 tilts that result against
        /// the height h.
        /// </summary>
        private double Z(double theta, double r, double h, double a, double a2)
        {
            // Calculate Z
            return Math.Cos(a2) * r * Math.Sin(a + theta) - Math.Sin(a2) * h;
        }

        /// <summary>
        /// Perspective divide with scale d / (d - z'); e.g. d = 100 and z' = 50 gives a factor of
        /// 2, so x and y are doubled.
        /// </summary>
        private Tuple<double, double, double> Persp(double theta, double r, double h, double a, double a2, double d = 1)
        {
            // Calculate Z'
            double zprime = Z(theta, r, h, a, a2);

            // Prevent division by zero (as zprime becomes d)
            if (d - zprime > 0)
            {
                // Calculate X', Y'
                double x = d / (d - zprime) * r * Math.Cos(a + theta);
                double y = d / (d - zprime) * (r * Math.Sin(a2) * Math.Sin(a + theta) + h * Math.Cos(a2));
                double z = zprime;
                if (withz) z = 0;
                return Tuple.Create(x, y, z);
            }
            else
            {
                return null; // Point lies at or behind the camera
            }
        }

        /// <summary>
        /// Same rotation as Persp without the divide, so it never returns null and the focal length
        /// has no effect.
        /// </summary>
        private Tuple<double, double, double> Ortho(double theta, double r, double h, double a, double a2)
        {
            double zprime = Z(theta, r, h, a, a2);

            double x = r * Math.Cos(a + theta);
            double y = r * Math.Sin(a2) * Math.Sin(a + theta) + h * Math.Cos(a2);
            double z = zprime;
            if (withz) z = 0;
            return Tuple.Create(x, y, z);
        }
        #endregion

        #region toptree
        /// <summary>
        /// Returns Point3d.Unset when the projection is null, so callers test against Unset rather
        /// than null.
        /// </summary>
        private Point3d CreateView(Point3d point, double a, double a2, double d, bool persp)
        {
            Point3d ptPersp = Point3d.Unset;

            double x0 = point.X;
            double y0 = point.Y;
            double z0 = point.Z;

            Tuple<double, double, double> cToc = c_toc(x0, y0, z0);

            double theta = cToc.Item1;
            double r = cToc.Item2;
            double h = cToc.Item3;

            Tuple<double, double, double> coordsPersp;
            if (persp)
                coordsPersp = Ortho(theta, r, h, a, a2);
            else
                coordsPersp = Persp(theta, r, h, a, a2, d);

            if (coordsPersp != null)
            {
                // Access the values of xprime, yprime, and zprime
                double xprime = coordsPersp.Item1;
                double yprime = coordsPersp.Item2;
                double zprime = coordsPersp.Item3;

                ptPersp = new Point3d(xprime, yprime, zprime);
            }

            return ptPersp;
        }

        private List<Point3d> CreatePoints(List<Point3d> points, double a, double a2, double d, bool persp, double scaleFactor)
        {
            // The box is shrunk around its center, so its corners sit close to the centroid of the
            // points.
            BoundingBox unionBox = CreateUnionBoundingBox(points, scaleFactor);
            BrepFaceList faceList = unionBox.ToBrep().Faces;
            List<Point3d> vanishingPoints = new List<Point3d>();
            // Faces 4 and 0 of the box Brep are turned into single-face Breps whose four vertices
            // become the corners that get projected.
            BrepVertexList caseList1 = ((Surface)faceList[4]).ToBrep().Vertices;
            BrepVertexList caseList2 = ((Surface)faceList[0]).ToBrep().Vertices;
            List<Point3d> caseOne = new List<Point3d>();
            List<Point3d> caseTwo = new List<Point3d>(); ;

            for (int i = 0; i < caseList1.Count; i++)
            {
                Point3d ptPersp = CreateView(caseList1[i].Location, a, a2, d, persp);
                caseOne.Add(ptPersp);
            }

            for (int i = 0; i < caseList2.Count; i++)
            {
                Point3d ptPersp = CreateView(caseList2[i].Location, a, a2, d, persp);
                caseTwo.Add(ptPersp);
            }

            Line line1 = new Line(caseOne[0], caseOne[1]);
            Line line2 = new Line(caseOne[1], caseOne[2]);
            Line line3 = new Line(caseOne[2], caseOne[3]);
            Line line4 = new Line(caseOne[0], caseOne[3]);

            Line line5 = new Line(caseTwo[0], caseTwo[3]);
            Line line6 = new Line(caseTwo[1], caseTwo[2]);

            // LineLine gives the closest-point parameters of the infinite lines, so the crossing
            // can lie outside both segments, as a vanishing point usually does.
            Intersection.LineLine(line1, line3, out double t, out double t2);
            Point3d p1 = line1.PointAt(t);

            Intersection.LineLine(line2, line4, out double t3, out double t4);
            Point3d p2 = line2.PointAt(t3);

            Intersection.LineLine(line5, line6, out double t5, out double t6);
            Point3d p3 = line5.PointAt(t5);

            // Which points are kept depends on exact zero angles: 0 and 0 gives one point, one
            // zero angle gives two, and two non-zero angles give all three.
            if (a == 0 && a2 == 0) vanishingPoints.Add(p1);
            else if (a2 == 0)
            {
                vanishingPoints.Add(p1);
                vanishingPoints.Add(p2);
            }
            else if (a == 0)
            {
                vanishingPoints.Add(p1);
                vanishingPoints.Add(p3);
            }
            else
            {
                vanishingPoints.Add(p1);
                vanishingPoints.Add(p2);
                vanishingPoints.Add(p3);
            }

            // With the orthographic view, parallel edges stay parallel, so there are no vanishing
            // points and the list is nulled.
            if (persp) vanishingPoints = null;

            return vanishingPoints;
        }

        private BoundingBox CreateUnionBoundingBox(List<Point3d> points, double scaleFactor)
        {
            // Create a bounding box enclosing all the given points
            BoundingBox unionBox = BoundingBox.Empty;
            foreach (Point3d pt in points)
            {
                // Starting from BoundingBox.Empty, the first Union sets the box to that point
                // alone, and later ones grow it.
                unionBox.Union(pt);
            }

            // Scale the bounding box to avoid out-of-range vanishing points
            Transform scale = Transform.Scale(unionBox.Center, scaleFactor);
            // For example, a box 1000 units wide becomes 1 unit wide around the same center with
            // the factor 0.001.
            unionBox.Transform(scale);

            return unionBox;
        }
        #endregion

        #region saving/reading
        public override void CreateAttributes()
		{
			m_attributes = new AttributesCustomGorComp(this);
		}

		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			// Files without the key keep the default withz = true.
			if (reader.ItemExists("WithZValue")) withz=reader.GetBoolean("WithZValue");
			return base.Read(reader);
		}

		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			// Saving withz keeps the Flat menu state when the document is reopened.
			writer.SetBoolean("WithZValue", withz);
			return base.Write(writer);
        }
        #endregion
    }
}
