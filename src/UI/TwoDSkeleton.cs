/*
 * Grasshopper component that computes the straight skeleton of a closed polyline outline, with
 * optional holes. It outputs the skeleton face polygons, the interior skeleton vertices, their
 * roof heights and their distances to the boundary. SolveInstance validates the input and, when
 * Fix Regions is on, jitters the outline vertices. SkeletonPoly and EdgeToLine then fill the
 * shared result lists, which are cleared at the start of every solve. A context-menu toggle
 * enables the jitter and a tolerance control that sets its size. Both settings are saved by Write,
 * restored by Read, and any change triggers a new solution.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using StraightSkeletonNet;
using StraightSkeletonNet.Primitives;
using GH_IO.Serialization;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel.Types;
using Grasshopper;
using Rhino;
using System.Data.SqlTypes;
using Rhino.Geometry.Intersect;
using Rhino.Display;
using System.Dynamic;
using Vector2d = StraightSkeletonNet.Primitives.Vector2d;

namespace NorriNex
{
    public class TwoDSkeleton : GH_Component
    {
        /// <summary>
        /// When true, outline vertices are jittered before the skeleton is built, and results
        /// without holes are rebuilt as boolean regions.
        /// </summary>
        bool fixAngles = false;
        /// <summary>
        /// Exponent of the jitter size: the largest offset is 10^-tolerance, so 6 gives 0.000001;
        /// the menu limits it to 4..9.
        /// </summary>
        int tolerance = 6;
        /// <summary>
        /// Kept equal to fixAngles by RightAngles, so the tolerance control is usable only while
        /// Fix Regions is on.
        /// </summary>
        bool tableenabled = false;

        /// <summary>
        /// Results shared by SkeletonPoly, EdgeToLine and SolveInstance; roofPoints, heights and
        /// distances stay index-aligned.
        /// </summary>
        List<Curve> regions = new List<Curve>();
        List<double> heights = new List<double>();
        List<double> distances = new List<double>();
        List<Point3d> roofPoints = new List<Point3d>();
        
        public TwoDSkeleton()
          : base("Straight Skeleton", "StrSkel",
            "",
            "Wizard", "A | Legacy")
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);

            var fixAngleOption = Menu_AppendItem(menu, "Fix Regions", RightAngles, true, fixAngles);

            var numericPanel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent

            };

            var numericLabel = new Label
            {
                Text = "Tolerance ",
                AutoSize = true,
                Anchor = AnchorStyles.Right

            };

            var numericUpDown = new NumericUpDown
            {
                Minimum = 4,
                Maximum = 9,
                DecimalPlaces = 0,
                Value = tolerance,
                Increment = 1,
                Width = 60,
                Anchor = AnchorStyles.Left
            };

            numericPanel.Controls.Add(numericLabel, 0, 0);
            numericPanel.Controls.Add(numericUpDown, 1, 0);

            // Enabled state comes from tableenabled, so the tolerance box is greyed out while Fix
            // Regions is off.
            Menu_AppendCustomItem(menu, numericPanel, null, tableenabled, 140);

            // Marking wheel events as handled stops scrolling over the open menu from changing the
            // tolerance.
            numericUpDown.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;
            numericUpDown.ValueChanged += (sender, e) =>
            {
                tolerance = (int)numericUpDown.Value;
                // Recomputes immediately so the new jitter size takes effect.
                ExpireSolution(true);
            };

        }

        /// <summary>
        /// Menu handler: flips Fix Regions and keeps the tolerance control's enabled state in step
        /// before re-solving.
        /// </summary>
        public void RightAngles(Object sender, EventArgs e)
        {
            fixAngles = !fixAngles;
            if (fixAngles == false)
            {
                tableenabled = false;
            }
            else
                tableenabled = true;

            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Outline", "", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Holes", "", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Roof Angle", "", "", GH_ParamAccess.item, 45);
            pManager.AddIntegerParameter("Fix Regions Seed", "", "When Fix Boundary is enabled, use randomization when needed to adjust the angles until a satisfactory result is achieved", GH_ParamAccess.item, 1);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("2D Regions", "", "", GH_ParamAccess.list);
            pManager.AddPointParameter("Top Points", "", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Heights", "", "Z values of Top points, used to create 3D Roof", GH_ParamAccess.list);
            pManager.AddNumberParameter("Distances", "", "Radius of the tangent circles with Top points as centers", GH_ParamAccess.list);

            // Hides the viewport preview of the Top Points output.
            pManager.HideParameter(1);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve outline = null;
            List<Curve> holes = new List<Curve>();
            double roofAngle = 45;
            int FixSeed = 1;


            if (!DA.GetData(0, ref outline)) return;
            DA.GetDataList(1, holes);
            if (!DA.GetData(2, ref roofAngle)) return;

            // Only closed, valid polylines can be split into the vertex list the skeleton builder
            // needs.
            if (outline.IsPolyline() == false || outline.IsClosed == false || outline.IsValid == false)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Choose a valid polyline");
                return;
            }

            DA.GetData(3, ref FixSeed);
            // A seed of 0 is treated as 1, so both give identical jitter.
            if (FixSeed == 0)
                FixSeed = 1;

            Message = "";

            if (fixAngles == true)
            {
                // The jittered copy replaces the input outline for everything that follows.
                outline = UpdatedCurve(outline, FixSeed);
                Message = "Fix Regions";
            }

            Polyline poly;
            outline.TryGetPolyline(out poly);

            
            // Clearing here prevents results from piling up across solves.
            roofPoints.Clear();
            distances.Clear();
            heights.Clear();
            regions.Clear();

            // Drops the repeated closing point, so a closed square of 5 points becomes 4 vertices.
            var onlypoints = PolyToPoints(poly);

            SkeletonPoly(onlypoints, holes, roofAngle);

            // Face polygons are exploded into segments and recombined as boolean regions. This
            // runs on every solve, but its result is output only with Fix Regions on and no holes.
            var segmentslist = CurveSegs(regions);

            var curveRegions = CurveRegions(segmentslist);

            if (fixAngles == false)
            {
                DA.SetDataList(0, regions);
            }
            else
            {
                if (holes != null && holes.Count > 0)
                {
                    DA.SetDataList(0, regions);
                }
                else
                {
                    // AllData flattens the one-branch-per-region tree into a single list.
                    DA.SetDataList(0, curveRegions.AllData());
                }

            }

            DA.SetDataList(1, roofPoints);
            DA.SetDataList(2, heights);
            DA.SetDataList(3, distances);

        }

        private void SkeletonPoly(List<Point3d> points, List<Curve> curves, double angle)
        {
            //Default Values
            List<Vector2d> vectorVertices = new List<Vector2d>();

            // Any failure becomes a warning; the lists keep whatever was added before the
            // exception.
            try
            {

                var vertices = ConvertPoint(points);

                Skeleton skeleton;

                if (curves.Count > 0 && curves != null)
                {
                    var holeVertices = Vectors2dPoints(curves);

                    skeleton = SkeletonBuilder.Build(vertices, holeVertices);

                }
                else
                {
                    skeleton = SkeletonBuilder.Build(vertices);


                }

                var edges = skeleton.Edges;
                var values = skeleton.Distances;

                // The distances field is replaced by a new list, and the dictionary's Values and
                // Keys enumerate in matching order, so index i pairs a vertex with its distance.
                distances = new List<double>(values.Values);
                vectorVertices = new List<Vector2d>(values.Keys);

                var angleRads = angle * (Math.PI / 180);


                for (int i = 0; i < distances.Count; i++)
                {

                    var pt = vectorVertices[i];
                    // Height is distance times the tangent of the roof angle: a distance of 2 at
                    // 45° gives 2, and at 30° gives about 1.155.
                    var newZ = distances[i] * Math.Tan(angleRads);

                    roofPoints.Add(new Point3d(pt.X, pt.Y, 0));
                    heights.Add(newZ);
                }


                // Walks backwards so each removal does not shift indices still to be checked.
                // Entries with distance exactly zero are dropped from all three lists together.
                for (int i = distances.Count - 1; i >= 0; i--)
                {
                    if (distances[i] == 0)
                    {
                        distances.RemoveAt(i);
                        roofPoints.RemoveAt(i);
                        heights.RemoveAt(i);
                    }
                }


                // Turns every skeleton face into a closed curve in regions.
                EdgeToLine(edges);


            }
            catch (Exception)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Enable or Disable Right Angles");
            }




        }

        /// <summary>
        /// Converts each hole to a vertex list the same way as the outline: closing point dropped,
        /// Z discarded.
        /// </summary>
        private List<List<Vector2d>> Vectors2dPoints(List<Curve> curves)
        {
            var vectors2dlist = new List<List<Vector2d>>();

            foreach (var curve in curves)
            {
                Polyline poly;
                curve.TryGetPolyline(out poly);

                var points = PolyToPoints(poly);

                var sublist = ConvertPoint(points);

                vectors2dlist.Add(sublist);
            }

            return vectors2dlist;
        }


        //Convert EdgeResult to Polyline to PolylineCurve
        private void EdgeToLine(List<EdgeResult> edges)
        {
            foreach (var edge in edges)
            {

                // One closed polyline per skeleton face, at z = 0.
                Polyline segment = new Polyline();

                List<Vector2d> coords = edge.Polygon;

                foreach (var c in coords)
                {
                    HashSet<Point3d> hashPt = new HashSet<Point3d>();

                    var x = c.X;
                    var y = c.Y;
                    var pt = new Point3d(x, y, 0);

                    hashPt.Add(pt);
                    segment.AddRange(hashPt);
                }

                // Repeats the first vertex so the polyline is closed.
                segment.Add(segment.PointAt(0));

                var polySeg = segment.ToPolylineCurve();

                regions.Add(polySeg);


            }
        }
        /// <summary>
        /// Keeps only X and Y; any Z value is lost.
        /// </summary>
        private List<Vector2d> ConvertPoint(List<Point3d> points)
        {

            var output = new List<Vector2d>();

            foreach (var p in points)
            {
                Vector2d vector2 = new Vector2d(p.X, p.Y);
                output.Add(vector2);
            }

            return output;
        }

        /// <summary>
        /// Expects a closed polyline whose last point repeats the first, and omits that last point.
        /// </summary>
        private List<Point3d> PolyToPoints(Polyline polyline)
        {
            List<Point3d> output = new List<Point3d>();

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                var pt = polyline[i];

                output.Add(pt);
            }

            return output;
        }

        /// <summary>
        /// Returns a closed copy of the outline with every vertex shifted by a small seeded random
        /// amount, flattened to z = 0.
        /// </summary>
        private Curve UpdatedCurve(Curve curve, int s)
        {

            // With tolerance 6, distanceMax is 1e-6.
            double distanceMax = 1 * Math.Pow(10, -tolerance);

            var points = CurvePoints(curve);

            var randomNum = RandomNum(distanceMax, points.Count, s);

            var newPoints = new List<Point3d>();

            for (int i = 0; i < points.Count; i++)
            {
                // Both coordinates use the same random value, so each vertex moves along the (1,1)
                // direction by up to distanceMax on each axis.
                var num1 = randomNum[i];
                var num2 = randomNum[i];

                var pt = points[i];

                Point3d newPoint = new Point3d(pt.X + num1, pt.Y + num2, 0);

                newPoints.Add(newPoint);

            }

            // Re-closes the polyline by appending the first shifted point.
            newPoints.Add(newPoints[0]);

            Polyline polyline = new Polyline(newPoints);

            return polyline.ToPolylineCurve();
        }

        /// <summary>
        /// Vertex list of the polyline without its closing duplicate, so the count matches the
        /// number of distinct corners.
        /// </summary>
        private List<Point3d> CurvePoints(Curve curve)
        {
            Polyline poly;

            curve.TryGetPolyline(out poly);

            var points = poly.ToList();

            points.RemoveAt(points.Count - 1);

            return points;
        }

        /// <summary>
        /// Seeded generator: the same seed, count and max reproduce the same n values, each in [0,
        /// max).
        /// </summary>
        private List<double> RandomNum(double max, int n, int s)
        {

            var random = new Random(s);

            List<double> numbers = new List<double>();

            for (int i = 0; i < n; i++)
            {
                var num = max * random.NextDouble();

                numbers.Add(num);
            }
            return numbers;
        }

        /// <summary>
        /// Flattens the segments of all curves into one list for the boolean region step.
        /// </summary>
        private List<Curve> CurveSegs(List<Curve> crvs)
        {

            var segs = crvs.SelectMany(crv => crv.DuplicateSegments().ToList()).ToList();

            return segs;
        }

        /// <summary>
        /// Builds regions on the world XY plane with combineRegions false, placing each region's
        /// curves in its own branch {i}. A null result gives an empty tree.
        /// </summary>
        private DataTree<Curve> CurveRegions(List<Curve> crvs)
        {

            var pln = Plane.WorldXY;
            // Uses the active document's absolute tolerance, so the result depends on the open
            // model's units.
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            CurveBooleanRegions cbr = Curve.CreateBooleanRegions(crvs, pln, false, tol);

            DataTree<Curve> crvRegions = new DataTree<Curve>();

            if (cbr != null)
            {
                for (int i = 0; i < cbr.RegionCount; i++)
                {
                    crvRegions.AddRange(cbr.RegionCurves(i), new GH_Path(i));
                }
            }

            return crvRegions;

        }

        /// <summary>
        /// Keys absent from the file leave the current field values unchanged.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {

            if (reader.ItemExists("TolerancePrecision")) tolerance = reader.GetInt32("TolerancePrecision");

            if (reader.ItemExists("RightAngles")) fixAngles = reader.GetBoolean("RightAngles");

            if (reader.ItemExists("TableEnabled")) tableenabled = reader.GetBoolean("TableEnabled");

            return base.Read(reader);

        }

        /// <summary>
        /// Writes the same three keys that Read looks for.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {


            writer.SetInt32("TolerancePrecision", tolerance);

            writer.SetBoolean("RightAngles", fixAngles);

            writer.SetBoolean("TableEnabled", tableenabled);

            return base.Write(writer);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("2570A833-95A4-401A-A084-0AEA813A7D7D"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.septenary;

        protected override System.Drawing.Bitmap Icon
        {
            get { return (System.Drawing.Bitmap)Properties.Resources.strsk; }
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes with the custom component attributes class.
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
