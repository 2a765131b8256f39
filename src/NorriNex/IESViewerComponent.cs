/*
 * Turns the photometric data from an IES Data input into preview geometry: a normalised point
 * cloud, a fixed plane for the light and a tree of polyline curves. SolveInstance flattens the
 * candela table into a number tree, and Remap turns that tree into points on a radius-10 sphere
 * hung from z = 10. Those points feed the optional cloud and decide whether the data has one
 * horizontal plane or several. The curves are built separately, from ExtractProfileCurves through
 * FlipDataTree and the mirroring or revolving builders. The cloud, its toggle and a fixed bounding
 * box are kept in fields, so the drawing and clipping overrides can use them after a solve.
 */
using System;
using Wizard;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace NorriNex
{
    public class IESViewerComponent : GH_Component
    {
        /// <summary>
        /// Copy of the Show PCloud input from the last solve. DrawViewportMeshes draws the cloud
        /// only while this is true, so a cloud left from an earlier solve stays hidden once the
        /// toggle goes false.
        /// </summary>
        private bool showcloud = false;
        /// <summary>
        /// Cloud built by CloudNewMethod on the last solve that asked for one. It is kept between
        /// solves for drawing and is not cleared when the toggle is off.
        /// </summary>
        private PointCloud cloud;


        /// <summary>
        /// Initializes a new instance of the IESViewerComponent class.
        /// </summary>
        public IESViewerComponent() : base("IES Viewer", "IESViewer", "Preview IES file", "Wizard", "B | Extra")
        {
        }

        /// <summary>
        /// Extent returned by ClippingBox. SolveInstance sets it from BBox on each pass that gets
        /// past the input reads, so it never depends on the data.
        /// </summary>
        private BoundingBox bb;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("IES Data", "", "IES Data", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Show PCloud", "", "Show IES as pointcloud", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Base Profile", "", "True: Show single base profile curve, False: Show all curves", GH_ParamAccess.item, false);
            // All three inputs are optional. SolveInstance returns early only when the IES data is
            // absent, and the two toggles default to false.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_PointCloudParam(), "PointCloud", "", "PointCloud represent IES light", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "", "Plane of IES source light", GH_ParamAccess.item);
            pManager.AddGenericParameter("Polylines", "", "IES polylines", GH_ParamAccess.tree);

            // The point cloud and polyline outputs are hidden, so of the outputs only the plane
            // previews. The cloud is drawn by DrawViewportMeshes instead.
            pManager.HideParameter(0);
            pManager.HideParameter(2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IESData iesData = default(IESData);
            bool iscloud = false;
            bool breps = false;
            // The IES data is read as an IESData through the generic parameter. If that fails, the
            // solve ends quietly with no outputs and no runtime message.
            if (!DA.GetData(0, ref iesData)) return;
            DA.GetData(1, ref iscloud);
            DA.GetData(2, ref breps);
            // Stored before the try, so the viewport draw follows the toggle even when the rest of
            // the solve throws.
            this.showcloud = iscloud;
            try
            {

                // Each dictionary entry becomes one number branch, with its path taken from the
                // horizontal angle truncated to an int (22.5 becomes {22}). Branch order follows
                // the dictionary's enumeration order, which Remap pairs by position with
                // HorizontalAngles.
                GH_Structure<GH_Number> data = new GH_Structure<GH_Number>();
                foreach (var kvp in iesData.CandelaValues)
                {
                      GH_Path path = new GH_Path ((int)kvp.Key);
                    data.AppendRange(kvp.Value.Select(v => new GH_Number(v)), path);
                }



                GH_Structure<GH_Point> cloudData = new GH_Structure<GH_Point>();
                // The empty structure created above is replaced straight away by Remap's result.
                cloudData = Remap(data, iesData);
                // Remap keeps every point within radius 10 of (0, 0, 10), so the same box serves
                // every file.
                this.bb = BBox();

                if (iscloud)
                {
                    cloud = CloudNewMethod(cloudData, iesData);
                    // The output receives a duplicate, so the instance kept in the field for
                    // drawing is not the one handed downstream.
                    var output = cloud.Duplicate();
                    DA.SetData(0, output);
                }

                // The plane sits at the light origin that Remap and ExtractProfileCurves use,
                // where vertical angle 0 points down from z = 10 toward the world origin.
                DA.SetData(1, new Plane(new Point3d(0, 0, 10), Vector3d.ZAxis));



                GH_Structure<GH_Curve> structCurves = new GH_Structure<GH_Curve>();
                var polylines = new GH_Structure<GH_Curve>();
                // Item 0 of branch 0 of the revolved tree is the meridian at rotation angle 0, and
                // it is used as the single base profile. The whole revolved tree is built here
                // even when only this curve is kept.
                GH_Curve basecurve = new GH_Curve(PolylineCurvesRevTree(iesData).Branches[0][0]);
                polylines.Append(basecurve, new GH_Path(0));

                // Several branches mean several horizontal planes: the measured profiles are used
                // as they are when Base Profile is true, or mirrored into the full distribution
                // when false. A single plane is treated as rotationally symmetric: either the one
                // base curve is output or the profile is revolved around Z.
                if (cloudData.Branches.Count > 1)
                {
                    if (breps) structCurves = PolylineCurvesSideTree(iesData);
                    else structCurves = PolylineCurvesTree(iesData);
                }
                else
                {
                    if (breps) structCurves = polylines;
                    else structCurves = PolylineCurvesRevTree(iesData);
                }


                DA.SetDataTree(2, structCurves);
            }
            catch (Exception ex)
            {
                // Any exception in the block becomes an error message on the component. Examples
                // are a missing dictionary key, an index past an angle list, or Min and Max on
                // empty data.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error parsing IES file: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the preview cloud from Remap's points. TotalPoints supplies 101 samples of a
        /// degree-2 curve through all points, and the raw points are added after them. The largest
        /// horizontal angle then decides how the cloud is completed: 0 revolves it around Z, 90
        /// mirrors it into four quadrants, 180 mirrors it across the ZX plane, and any other value
        /// leaves it as measured. Exact duplicates are dropped, then alpha is set from distance to
        /// the light origin.
        /// </summary>
        private PointCloud CloudNewMethod(GH_Structure<GH_Point> ghpoints, IESData iesData)
        {
            /* ---------- 1. Carico tutti i punti ------------------------------------ */
            List<Point3d> pts = TotalPoints(ghpoints);
            foreach (var branch in ghpoints.Branches)
                pts.AddRange(branch.Select(pt => pt.Value));     // duplicati ammessi qui

            PointCloud cloud = new PointCloud(pts);

            Transform mirrorT = Transform.Mirror(Plane.WorldZX);
            Transform mirrorF = Transform.Mirror(Plane.WorldYZ);

            /* ---------- 2. Rotazione completa attorno a Z (un solo piano C) ------------- */
            if (iesData.HorizontalAngles.Max() == 0)
            {
                // The step is 7.5°. Each point's X is used as its radius. This fits a single plane
                // at horizontal angle 0, where Remap gives y = 0 and x ≥ 0 for vertical angles
                // between 0 and 180.
                double step = Math.PI / 24;

                for (double angle = 0.0; angle < 2 * Math.PI; angle += step)
                {
                    foreach (var pt in pts)
                    {
                        var (x, y) = ToCartesian(pt.X, angle);
                        cloud.Add(new Point3d(x, y, pt.Z), Color.White);
                    }
                }
            }

            /* ---------- 3. Simmetrie speculari ----------------- */
            if (iesData.HorizontalAngles.Max() == 90)
            {
                // Mirroring across WorldZX negates Y. The merged result is then mirrored across
                // WorldYZ, which negates X, so one 0–90 quadrant becomes four.
                var mirZX = (PointCloud)cloud.Duplicate();
                mirZX.Transform(mirrorT);
                cloud.Merge(mirZX);

                var mirYZ = (PointCloud)cloud.Duplicate();
                mirYZ.Transform(mirrorF);
                cloud.Merge(mirYZ);
            }

            // A 0–180 half needs only the Y mirror to fill the full turn.
            if (iesData.HorizontalAngles.Max() == 180)
            {
                var mirZX = (PointCloud)cloud.Duplicate();
                mirZX.Transform(mirrorT);
                cloud.Merge(mirZX);
            }

            /* ---------- 4. Pulizia duplicati -------------------- */
            cloud = RemoveDuplicatePoints(cloud);

            // Alpha is applied after culling, because RemoveDuplicatePoints rebuilds the cloud
            // with plain white points and would discard it.
            MapPointCloudAlpha(cloud);

            return cloud;
        }








        /// <summary>
        /// Keeps the first occurrence of each location, in order, using exact coordinate equality,
        /// so points that differ only by rounding all survive. Every kept point is re-added as
        /// white, which drops any colour or other per-point data from the input cloud.
        /// </summary>
        private PointCloud RemoveDuplicatePoints(PointCloud cloud)
        {
            // Usa un HashSet per mantenere solo punti unici
            HashSet<Point3d> uniquePoints = new HashSet<Point3d>();
            PointCloud filteredCloud = new PointCloud();

            for (int i = 0; i < cloud.Count; i++)
            {
                Point3d pt = cloud[i].Location;

                // Verifica se il punto è già presente nel hash set
                if (uniquePoints.Add(pt)) // Add restituisce true se il punto è effettivamente nuovo
                {
                    filteredCloud.Add(pt, System.Drawing.Color.White);
                }
            }

            return filteredCloud;
        }



        /// <summary>
        /// Produces one point branch per horizontal angle, with path {i} taken from its index in
        /// HorizontalAngles and one point per vertical angle. The radius is the candela value
        /// scaled to 0–10 over the whole table, and the vertical angle is measured from +Z. Each
        /// point is hung from z = 10 with Y negated. Example: the maximum value at v = 90, h = 0
        /// gives radius 10 and the point (10, 0, 10). Each list must hold at least as many values
        /// as there are vertical angles.
        /// </summary>
        public GH_Structure<GH_Point> ExtractProfileCurves(IESData iesData)
        {
            // Output: one branch per horizontal angle, each containing the points along the vertical angles
            GH_Structure<GH_Point> output = new GH_Structure<GH_Point>();

            var verticalAngles = iesData.VerticalAngles;
            var horizontalAngles = iesData.HorizontalAngles;
            // Min and max are taken over every list in the table, so all profiles share one scale.
            double minCandela = iesData.CandelaValues.Values.SelectMany(v => v).Min();
            double maxCandela = iesData.CandelaValues.Values.SelectMany(v => v).Max();

            for (int i = 0; i < horizontalAngles.Count; i++)
            {
                double hAngle = horizontalAngles[i];
                GH_Path path = new GH_Path(i);
                List<GH_Point> profilePoints = new List<GH_Point>();

                for (int j = 0; j < verticalAngles.Count; j++)
                {
                    double vAngle = verticalAngles[j];
                    // The dictionary is keyed by the angle value itself, so this needs a key
                    // exactly equal to the listed angle.
                    double candelaValue = iesData.CandelaValues[hAngle][j];

                    // Normalize candela value to [0, 10] range
                    double radius = (candelaValue - minCandela) / (maxCandela - minCandela) * 10;

                    // Convert to cartesian
                    double vRad = RhinoMath.ToRadians(vAngle);
                    double hRad = RhinoMath.ToRadians(hAngle);

                    double x = radius * Math.Sin(vRad) * Math.Cos(hRad);
                    double y = radius * Math.Sin(vRad) * Math.Sin(hRad);
                    double z = radius * Math.Cos(vRad);

                    // Unlike Remap, Y is negated here, so these profiles mirror the cloud points
                    // across the ZX plane.
                    profilePoints.Add(new GH_Point(new Point3d(x, -y, 10 - z)));
                }

                output.AppendRange(profilePoints, path);
            }

            return output;
        }



        /// <summary>
        /// Builds the measured, unmirrored curve set. Path {0} gets one polyline per horizontal
        /// angle, the vertical profile. Path {1} gets one polyline per vertical angle, running
        /// across the horizontal planes after FlipDataTree transposes the points. Points within
        /// 1e-6 of each other are culled first, and a branch left with fewer than two points gives
        /// no curve.
        /// </summary>
        private GH_Structure<GH_Curve> PolylineCurvesSideTree(IESData iesData)
        {

            List<PolylineCurve> polylines = new List<PolylineCurve>();
            List<PolylineCurve> polylines2 = new List<PolylineCurve>();

            GH_Structure<GH_Point> PointsOGTree = ExtractProfileCurves(iesData);
            GH_Structure<GH_Point> PointsFlipTree = FlipDataTree(ExtractProfileCurves(iesData));


            var treeStructures = new List<GH_Structure<GH_Point>> { PointsOGTree, PointsFlipTree };

            foreach (var structure in treeStructures)
            {
                foreach (var path in structure.Paths)
                {
                    // Converte i punti in lista di Point3d
                    List<Point3d> rawPoints = structure.get_Branch(path).Cast<GH_Point>().Select(pt => pt.Value).ToList();

                    // Rimuove duplicati (tollerando precisione float)
                    Point3d[] cleanedPoints = Point3d.CullDuplicates(rawPoints, 1e-6);

                    if (cleanedPoints.Length > 1)
                    {
                        PolylineCurve pc = new PolylineCurve(cleanedPoints);
                        // The curve's destination list is chosen by reference comparison against
                        // the two local trees.
                        if (structure == PointsOGTree)
                            polylines.Add(pc);
                        else if (structure == PointsFlipTree)
                            polylines2.Add(pc);
                    }
                }
            }


            GH_Structure <GH_Curve> outputTree = new GH_Structure<GH_Curve>();

            foreach (var crv in polylines)
            {
                outputTree.Append(new GH_Curve(crv), new GH_Path(0));
            }


            foreach (var crv in polylines2)
            {
                outputTree.Append(new GH_Curve(crv), new GH_Path(1));
            }

            return outputTree;
        }



        /// <summary>
        /// Gives the same curves as PolylineCurvesSideTree, profiles first and then the transposed
        /// ones, in one flat list with no branch split.
        /// </summary>
        private List<PolylineCurve> PolylineCurvesSide(IESData iesData)
        {

            List<PolylineCurve> polylines = new List<PolylineCurve>();

            GH_Structure<GH_Point> PointsOGTree = ExtractProfileCurves(iesData);
            GH_Structure<GH_Point> PointsFlipTree = FlipDataTree(ExtractProfileCurves(iesData));


            var treeStructures = new List<GH_Structure<GH_Point>> { PointsOGTree, PointsFlipTree };

            foreach (var structure in treeStructures)
            {
                foreach (var path in structure.Paths)
                {
                    // Converte i punti in lista di Point3d
                    List<Point3d> rawPoints = structure.get_Branch(path).Cast<GH_Point>().Select(pt => pt.Value).ToList();

                    // Rimuove duplicati (tollerando precisione float)
                    Point3d[] cleanedPoints = Point3d.CullDuplicates(rawPoints, 1e-6);

                    if (cleanedPoints.Length > 1)
                    {
                        PolylineCurve pc = new PolylineCurve(cleanedPoints);
                        polylines.Add(pc);
                    }
                }
            }

            return polylines;
        }

        /// <summary>
        /// Builds the mirrored curve set for multi-plane data. Each profile and each transposed
        /// curve is kept with a copy mirrored across the ZX plane (Y negated). When IsSymmetric is
        /// false, both are also mirrored across the YZ plane (X negated), giving four curves per
        /// source. Profiles go to path {0} and transposed curves to path {1}.
        /// </summary>
        private GH_Structure<GH_Curve> PolylineCurvesTree(IESData iesData)
        {
            List<PolylineCurve> polylines = new List<PolylineCurve>();
            List<PolylineCurve> polylines2 = new List<PolylineCurve>();

            GH_Structure<GH_Point> PointsOGTree = ExtractProfileCurves(iesData);
            GH_Structure<GH_Point> PointsFlipTree = FlipDataTree(ExtractProfileCurves(iesData));


            var treeStructures = new List<GH_Structure<GH_Point>> { PointsOGTree, PointsFlipTree };

            foreach (var structure in treeStructures)
            {
                foreach (var path in structure.Paths)
                {
                    // Converte i punti in lista di Point3d
                    List<Point3d> rawPoints = structure.get_Branch(path).Cast<GH_Point>().Select(pt => pt.Value).ToList();

                    // Rimuove duplicati (tollerando precisione float)
                    Point3d[] cleanedPoints = Point3d.CullDuplicates(rawPoints, 1e-6);

                    if (cleanedPoints.Length > 1)
                    {
                        PolylineCurve pc = new PolylineCurve(cleanedPoints);

                        // The casts back to PolylineCurve rely on DuplicateCurve of a
                        // PolylineCurve returning a PolylineCurve.
                        Transform mirror = Transform.Mirror(Plane.WorldZX);
                        Curve mirroreds = pc.DuplicateCurve();
                        mirroreds.Transform(mirror);

                        if (structure == PointsOGTree)
                        {
                            polylines.Add(pc);
                            polylines.Add((PolylineCurve)mirroreds);
                        }

                        else if (structure == PointsFlipTree)
                        {
                            polylines2.Add(pc);
                            polylines2.Add((PolylineCurve)mirroreds);
                        }

                        // IsSymmetric is evaluated again for every curve, although its result
                        // cannot change within one call.
                        if (!IsSymmetric(iesData))
                        {
                            Transform mirror2 = Transform.Mirror(Plane.WorldYZ);
                            Curve mirroreds2 = pc.DuplicateCurve();
                            Curve mirroreds3 = mirroreds.DuplicateCurve();
                            mirroreds2.Transform(mirror2);
                            mirroreds3.Transform(mirror2);

                            if (structure == PointsOGTree)
                            {
                                polylines.Add((PolylineCurve)mirroreds2);
                                polylines.Add((PolylineCurve)mirroreds3);
                            }

                            else if (structure == PointsFlipTree)
                            {
                                polylines2.Add((PolylineCurve)mirroreds2);
                                polylines2.Add((PolylineCurve)mirroreds3);
                            }
                        }
                    }
                }
            }


            GH_Structure<GH_Curve> outputTree = new GH_Structure<GH_Curve>();

            outputTree.AppendRange(polylines.Select(c => new GH_Curve(c)), new GH_Path(0));
            outputTree.AppendRange(polylines2.Select(c => new GH_Curve(c)), new GH_Path(1));

            return outputTree;
        }

        /// <summary>
        /// Builds the revolved curve set for single-plane data. TotalPoints resamples the profile
        /// to 101 points, which are rotated around Z in π/24 (7.5°) steps using each point's X as
        /// radius. Each step yields a meridian polyline for path {0}. The rotated points are also
        /// kept in a tree with one branch per step. FlipDataTree turns it into one branch per
        /// sampled point, and those branches become closed circles for path {1}.
        /// </summary>
        private GH_Structure<GH_Curve> PolylineCurvesRevTree(IESData iesData)
        {

            List<PolylineCurve> polylines = new List<PolylineCurve>();

            List<PolylineCurve> polylines2 = new List<PolylineCurve>();

            GH_Structure<GH_Point> structPoints = new GH_Structure<GH_Point>();

            List<Point3d> totalPoints = TotalPoints(this.ExtractProfileCurves(iesData));

            double angleStep = Math.PI / 24;
            // The bound 2π / (π/24) is about 48, so the steps cover one full turn. The circles are
            // closed explicitly below rather than by an extra step.
            for (int i = 0; i < 2 * Math.PI / angleStep; i++)
            {
                double delta = i * angleStep;
                var pointOrbit = new Polyline();
                List<GH_Point> GH_points = new List<GH_Point>();
                GH_Path path = new GH_Path(i);
                foreach (Point3d point in totalPoints)
                {
                    (double x, double y) = ToCartesian(point.X, delta);
                    Point3d pt3 = new Point3d(x, y, point.Z);
                    pointOrbit.Add(pt3);
                    GH_points.Add(new GH_Point(pt3));
                }


                structPoints.AppendRange(GH_points, path);

                // This holds whenever TotalPoints returns its 101 samples.
                if (pointOrbit.Count > 1)
                {
                    polylines.Add(pointOrbit.ToPolylineCurve());
                }

            }


            GH_Structure<GH_Point> struct2 = FlipDataTree(structPoints);

            foreach (var path in struct2.Paths)
            {
                List<Point3d> rawPoints = struct2.get_Branch(path).Cast<GH_Point>().Select(pt => pt.Value).ToList();
                // Repeating the first point closes the ring, and it also lets the count check
                // below pass for any non-empty branch.
                rawPoints.Add(rawPoints[0]);
                if (rawPoints.Count > 1)
                {
                    var pointOrbit2 = new Polyline(rawPoints);
                    polylines2.Add(pointOrbit2.ToPolylineCurve());
                }
            }

            GH_Structure<GH_Curve> outputTree = new GH_Structure<GH_Curve>();

            foreach (var crv in polylines)
            {
                outputTree.Append(new GH_Curve(crv), new GH_Path(0));
            }


            foreach (var crv in polylines2)
            {
                outputTree.Append(new GH_Curve(crv), new GH_Path(1));
            }

            return outputTree;
        }


        /// <summary>
        /// Flat-list version of PolylineCurvesTree: the same mirroring, with profiles and
        /// transposed curves mixed in build order.
        /// </summary>
        private List<PolylineCurve> PolylineCurves(IESData iesData)
        {

            List<PolylineCurve> polylines = new List<PolylineCurve>();

            GH_Structure<GH_Point> PointsOGTree = ExtractProfileCurves(iesData);
            GH_Structure<GH_Point> PointsFlipTree = FlipDataTree(ExtractProfileCurves(iesData));


            var treeStructures = new List<GH_Structure<GH_Point>> { PointsOGTree, PointsFlipTree };

            foreach (var structure in treeStructures)
            {
                foreach (var path in structure.Paths)
                {
                    // Converte i punti in lista di Point3d
                    List<Point3d> rawPoints = structure.get_Branch(path).Cast<GH_Point>().Select(pt => pt.Value).ToList();

                    // Rimuove duplicati (tollerando precisione float)
                    Point3d[] cleanedPoints = Point3d.CullDuplicates(rawPoints, 1e-6);

                    if (cleanedPoints.Length > 1)
                    {
                        PolylineCurve pc = new PolylineCurve(cleanedPoints);

                        Transform mirror = Transform.Mirror(Plane.WorldZX);
                        Curve mirroreds = pc.DuplicateCurve();
                        mirroreds.Transform(mirror);
                        polylines.Add(pc);
                        polylines.Add((PolylineCurve)mirroreds);

                        if (!IsSymmetric(iesData))
                        {
                            Transform mirror2 = Transform.Mirror(Plane.WorldYZ);
                            Curve mirroreds2 = pc.DuplicateCurve();
                            Curve mirroreds3 = mirroreds.DuplicateCurve();
                            mirroreds2.Transform(mirror2);
                            mirroreds3.Transform(mirror2);
                            polylines.Add((PolylineCurve)mirroreds2);
                            polylines.Add((PolylineCurve)mirroreds3);
                        }
                    }
                }
            }


            return polylines;
        }

        /// <summary>
        /// Flat-list version of PolylineCurvesRevTree: the meridians first, then the closed
        /// circles, in one list.
        /// </summary>
        private List<PolylineCurve> PolylineCurvesRev(IESData iesData)
        {

            List<PolylineCurve> polylines = new List<PolylineCurve>();

            GH_Structure<GH_Point> structPoints = new GH_Structure<GH_Point>();

            List<Point3d> totalPoints = TotalPoints(this.ExtractProfileCurves(iesData));

            double angleStep = Math.PI / 24;
            for (int i = 0; i < 2 * Math.PI / angleStep; i++)
            {
                double delta = i * angleStep;
                var pointOrbit = new Polyline();
                List<GH_Point> GH_points = new List<GH_Point>();
                GH_Path path = new GH_Path(i);
                foreach (Point3d point in totalPoints)
                {
                    (double x, double y) = ToCartesian(point.X, delta);
                    Point3d pt3 = new Point3d(x, y, point.Z);
                    pointOrbit.Add(pt3);
                    GH_points.Add(new GH_Point(pt3));
                }


                structPoints.AppendRange(GH_points, path);

                if (pointOrbit.Count > 1)
                {
                    polylines.Add(pointOrbit.ToPolylineCurve());
                }

            }


            GH_Structure<GH_Point> struct2 = FlipDataTree(structPoints);

            foreach (var path in struct2.Paths)
            {
                List<Point3d> rawPoints = struct2.get_Branch(path).Cast<GH_Point>().Select(pt => pt.Value).ToList();
                rawPoints.Add(rawPoints[0]);
                if (rawPoints.Count > 1)
                {
                    var pointOrbit2 = new Polyline(rawPoints);
                    polylines.Add(pointOrbit2.ToPolylineCurve());
                }
            }





            return polylines;
        }

        /// <summary>
        /// Transposes a point tree: output branch {i} holds item i of each input branch, in input
        /// branch order, and a shorter branch is skipped for indices it lacks. Example: {a, b, c}
        /// and {d, e} become {a, d}, {b, e} and {c}. Input paths are ignored; only branch order
        /// counts. The goo items are appended as they are. Max throws on a tree with no branches.
        /// </summary>
        private GH_Structure<GH_Point> FlipDataTree(GH_Structure<GH_Point> tree)
        {
            GH_Structure<GH_Point> flippedTree = new GH_Structure<GH_Point>();

            // Trova il branch più lungo
            int maxLength = tree.Branches.Max(branch => branch.Count);



            // Itera per ogni indice (colonna) fino al branch più lungo
            for (int i = 0; i < maxLength; i++)
            {
                GH_Path flippedPath = new GH_Path(i);

                foreach (var branch in tree.Branches)
                {
                    // Aggiunge solo se l'indice è valido per quel branch
                    if (i < branch.Count)
                    {
                        flippedTree.Append(branch[i], flippedPath);
                    }
                }
            }

            return flippedTree;
        }

        /// <summary>
        /// Wraps the curves in one GH_GeometryGroup after converting each with
        /// GH_Convert.ToGeometricGoo.
        /// </summary>
        private GH_GeometryGroup GroupGeos(List<PolylineCurve> curves)
        {
            var convs = curves.Select(g => GH_Convert.ToGeometricGoo(g)).ToList();


            var containerGeo = new GH_GeometryGroup();
            containerGeo.Objects.AddRange(convs);
            return containerGeo;
        }


        /// <summary>
        /// Converts the number tree into points, keeping each branch's path. Branch i is paired
        /// with HorizontalAngles[i] by position and item j with VerticalAngles[j], stopping at the
        /// shorter of the branch and the angle list. The radius is the value scaled to 0–10 over
        /// the whole tree, giving the point (r·sin v·cos h, r·sin v·sin h, 10 − r·cos v). Example:
        /// a value halfway between min and max at v = 0 gives r = 5 and the point (0, 0, 5).
        /// </summary>
        private GH_Structure<GH_Point> Remap(GH_Structure<GH_Number> data, IESData iesData)
        {
            // Ottieni il min e max dai dati originali
            List<double> data_MinMax = GetMinMax(data);
            GH_Structure<GH_Point> remappedData = new GH_Structure<GH_Point>();

            // Remap in coordinate cartesiane in base alla struttura di rami e sottoelementi
            var verticalAngles = iesData.VerticalAngles;
            var horizontalAngles = iesData.HorizontalAngles;

            for (int i = 0; i < data.Branches.Count; i++)
            {
                var branch = data.Branches[i];
                var path = data.Paths[i];
                var remappedBranch = new List<GH_Point>(branch.Count);

                // Ottieni l'angolo orizzontale corrispondente
                double hAngle = horizontalAngles[i];
                double hRad = RhinoMath.ToRadians(hAngle);

                for (int j = 0; j < branch.Count && j < verticalAngles.Count; j++)
                {
                    var d = branch[j];
                    double rRaw = (d.Value - data_MinMax[0]) / (data_MinMax[1] - data_MinMax[0]) * 10; // normalizzazione + scala

                    double vAngle = verticalAngles[j];
                    double vRad = RhinoMath.ToRadians(vAngle);

                    // Conversione in cartesiane
                    double x = rRaw * Math.Sin(vRad) * Math.Cos(hRad);
                    double y = rRaw * Math.Sin(vRad) * Math.Sin(hRad);
                    double z = rRaw * Math.Cos(vRad);

                    remappedBranch.Add(new GH_Point(new Point3d(x, y, 10 - z)));
                }

                remappedData.AppendRange(remappedBranch, path);
            }

            return remappedData;
        }




        /// <summary>
        /// Returns a two-item list, with min at index 0 and max at index 1, over every value in
        /// every branch. Min and Max throw when the tree holds no values.
        /// </summary>
        private List<double> GetMinMax(GH_Structure<GH_Number> data)
        {
            // Estrai tutti i valori numerici dalla struttura in una singola lista
            var allValues = data.Branches
                .SelectMany(branch => branch.Select(item => item.Value))
                .ToList();

            // Trova min e max da quella lista
            return new List<double> { allValues.Min(), allValues.Max() };
        }

        /// <summary>
        /// Reports the preview extent, so the viewport's clipping range takes in the cloud drawn by
        /// DrawViewportMeshes.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get { return this.bb; }
        }


        /// <summary>
        /// Draws the stored cloud at point size 2, only when the last solve's toggle was on and a
        /// cloud has been built.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (cloud != null && showcloud)
            {
                args.Display.DrawPointCloud(cloud, 2);
            }
        }

        /// <summary>
        /// The box spans −10..10 in X and Y and 0..20 in Z, which encloses every point within
        /// radius 10 of (0, 0, 10). Inflating by 2 extends each side, giving −12..12 and −2..22.
        /// </summary>
        private BoundingBox BBox()
        {
            var minPnt = new Point3d(-10, -10, 0);
            var maxPnt = new Point3d(10, 10, 20);
            var bb = new BoundingBox(minPnt, maxPnt);
            bb.Inflate(2); // Aggiunta di padding per artefatti

            return bb;
        }

        /// <summary>
        /// Converts polar to Cartesian in the XY plane, with delta in radians. Example: r = 2 at
        /// delta = π/2 gives (0, 2) up to rounding.
        /// </summary>
        private (double x, double y) ToCartesian(double r, double delta)
        {
            return (r * Math.Cos(delta), r * Math.Sin(delta));
        }

        /// <summary>
        /// Concatenates every branch's points in branch order and uses them as control points of a
        /// degree-2, non-periodic NURBS curve. The curve is divided into 100 equal-length segments,
        /// and the 101 points at those parameters, ends included, are returned. The result starts
        /// and ends on the first and last input points but need not pass through the others. With
        /// several branches, the path runs from the end of one profile into the start of the next.
        /// </summary>
        private List<Point3d> TotalPoints(GH_Structure<GH_Point> points)
        {
            List<Point3d> pts1 = new List<Point3d>();
            List<Point3d> pts2 = new List<Point3d>();

            foreach (var branch in points.Branches)
            {
                pts1.AddRange(branch.Select(pt => pt.Value));
            }

            NurbsCurve crv = NurbsCurve.Create(false, 2, pts1);
            double[] div = crv.DivideByCount(100, true);

            foreach (var t in div)
            {
                pts2.Add(crv.PointAt(t));
            }

            return pts2;
        }

        /// <summary>
        /// Counts as symmetric when the angles include 0 and either 180 or 360, and every angle
        /// whose mirror 360 − angle is also a key has candela lists equal within 0.001 item by
        /// item. Example: angles 0, 90, 180, 270 compare 90 with 270, while 180 maps to itself and
        /// 0 is checked only when 360 is a key. Zip stops at the shorter list, so extra values go
        /// unchecked.
        /// </summary>
        private bool IsSymmetric(IESData iesData)
        {
            var horizontalAngles = iesData.HorizontalAngles;

            bool symmetricOrtogonalPlanes = horizontalAngles.Contains(0.0) &&
                                            (horizontalAngles.Contains(180.0) || horizontalAngles.Contains(360.0));

            bool symmetricCandelaValues = true;

            foreach (var angle in horizontalAngles)
            {
                double mirroredAngle = 360.0 - angle;

                if (iesData.CandelaValues.ContainsKey(mirroredAngle))
                {
                    var currentCandelaValues = iesData.CandelaValues[angle];
                    var mirroredCandelaValues = iesData.CandelaValues[mirroredAngle];

                    symmetricCandelaValues &= currentCandelaValues
                        .Zip(mirroredCandelaValues, (a, b) => Math.Abs(a - b) < 0.001)
                        .All(x => x);
                }
            }

            return symmetricOrtogonalPlanes && symmetricCandelaValues;
        }


        /// <summary>
        /// Sets each point's alpha from its distance to the light origin (0, 0, 10): the nearest
        /// point gets 255 and the farthest 0, and RGB is kept. Example: with distances from 0 to
        /// 10, a point at 5 gets (int)(255 × 0.5) = 127. Distances are cached in the first pass so
        /// the second pass only indexes them.
        /// </summary>
        private void MapPointCloudAlpha(PointCloud pointCloud)
        {
            Point3d referencePoint = new Point3d(0, 0, 10);

            // A null or empty cloud is returned untouched.
            if (pointCloud == null || pointCloud.Count == 0)
                return;

            double minDistance = double.MaxValue;
            double maxDistance = double.MinValue;

            List<double> distances = new List<double>(pointCloud.Count);

            // Calcolo min e max distanza
            foreach (var point in pointCloud)
            {
                double dist = point.Location.DistanceTo(referencePoint);
                distances.Add(dist);
                minDistance = Math.Min(minDistance, dist);
                maxDistance = Math.Max(maxDistance, dist);
            }

            for (int i = 0; i < pointCloud.Count; i++)
            {
                double normDist = (distances[i] - minDistance) / (maxDistance - minDistance);
                int alpha = (int)(255 * (1 - normDist));

                Color originalColor = pointCloud[i].Color;
                pointCloud[i].Color = Color.FromArgb(alpha, originalColor.R, originalColor.G, originalColor.B);
            }
        }




        /// <summary>
        /// The embedded resource bytes are decoded into a new bitmap on every access.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var ms = new MemoryStream(Properties.Resources.ies2))
                {
                    return new Bitmap(ms);
                }
            }
        }


        /// <summary>
        /// Places the component in the third section of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("57E7D743-C2AF-426A-AA7B-6CACA5E32029"); }
        }
    }
}
