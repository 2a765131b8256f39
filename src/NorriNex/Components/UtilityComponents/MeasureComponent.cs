/*
 * Grasshopper component that casts lines through each probe point along the two in-plane axes of a
 * measurement plane, intersects them with the input curves, and turns the hits into linear
 * dimensions. SolveInstance reads the eight inputs, rebuilds the clipping box, clears the shared
 * dimension list, picks axis descriptors for the plane and sets the document's current dimension
 * style. Then, for every probe point and allowed axis, it calls either the all-intersections or
 * the nearest-intersections routine. Both routines go through CreateAndStore methods into
 * _coloredDimensionsToDraw. That list feeds both the Dim output and DrawViewportWires.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects.Tables;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel.Geometry;

namespace NorriNex
{
    /// <summary>
    /// Component whose solve results are kept in instance fields, so the viewport preview draws
    /// whatever the most recent solve stored.
    /// </summary>
    public class CurveMeasureComponent : GH_Component
    {
        /// <summary>
        /// Union of all analysis curve boxes, inflated by 1 unit, rebuilt in each solve and
        /// returned through ClippingBox so the previewed dimensions are not clipped by the
        /// viewport.
        /// </summary>
        private BoundingBox _clippingBox = BoundingBox.Empty;

        /// <summary>
        /// Pairs a built dimension with the colour used to preview it and a label taken from the
        /// axis descriptor.
        /// </summary>
        private class ColoredLinearDimension
        {
            public LinearDimension Dimension { get; set; }
            public Color Color { get; set; }
            public string AxisName { get; set; }
        }

        /// <summary>
        /// Cleared at the start of each solve and then filled by CreateAndStoreDimension and
        /// CreateAndStoreOverallDimension; SolveInstance wraps these for output and
        /// DrawViewportWires draws them.
        /// </summary>
        private readonly List<ColoredLinearDimension> _coloredDimensionsToDraw = new List<ColoredLinearDimension>();

        /// <summary>
        /// Registers the display name, nickname, description, and the "Wizard" tab with the "D |
        /// Utils" panel.
        /// </summary>
        public CurveMeasureComponent()
            : base("Measure", "Measure",
                  "Measures distances from a point to the nearest curves in 2 directions based on input plane.",
                  "Wizard", "D | Utils")
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to match saved definitions to the component, so it must stay
        /// constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("503CBE71-0B6F-4D6C-AA80-0FF58268D1C3");
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.measure;

        /// <summary>
        /// Inputs are read by position in SolveInstance (0 curves to 7 offset), so the registration
        /// order here must match those indices.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Analysis Curves", "C", "The curves to measure within.", GH_ParamAccess.list);
            pManager.AddPointParameter("Probe Points", "P", "The points to measure from.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Measurement Plane", "Pl", "The plane defining measurement directions (XY by default).", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddIntegerParameter("Dimension Filter", "DF", "Select which dimensions to display", GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("Dimension Style", "DS", "Select exist dimension style", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("All Intersections", "AI", "Find all intersection points and create dimensions between all pairs", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Show Overall Dimension", "SOD", "Show overall dimension from start to end of polyline (when All Intersections is enabled)", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Overall Dimension Offset", "ODo", "Offset distance of overall dimension", GH_ParamAccess.item, 1.0);
            
            // Index 3 is the filter input; its named values 0 and 1 match the Index field of the
            // axis descriptors, and 2 lets both axes through.
            if (pManager[3] is Grasshopper.Kernel.Parameters.Param_Integer filterParam)
            {
                filterParam.AddNamedValue("Axis 1 Only", 0);
                filterParam.AddNamedValue("Axis 2 Only", 1);
                filterParam.AddNamedValue("All", 2);
            }
        }

        /// <summary>
        /// Output 0 holds plain lines and is hidden from preview, because output 1 carries the same
        /// measurements as annotation objects.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Dimension Lines", "L", "The lines representing the measured dimensions.", GH_ParamAccess.list);
            pManager.AddParameter(new GH_AnnotationBaseParam(), "Dimensions", "Dim", "All dimensions.", GH_ParamAccess.list);
            pManager.HideParameter(0);
        }

        /// <summary>
        /// Returns two anonymous descriptors (Direction, Color, Name, Index) as object[], so
        /// callers must read them through dynamic. Direction is always the plane's own X and Y
        /// axes; only the label and colour depend on which world axis the plane normal matches
        /// within 1e-6 radians. For example, a plane whose normal lies along world Y labels its X
        /// axis "X" in red and its Y axis "Z" in blue.
        /// </summary>
        private object[] GetAxisInfoForPlane(Plane measurementPlane)
        {
            // Both +Z and -Z are tested, so a flipped XY plane gets the same X/Y labelling.
            if (Vector3d.VectorAngle(measurementPlane.ZAxis, Vector3d.ZAxis) < 1e-6 || 
                Vector3d.VectorAngle(measurementPlane.ZAxis, -Vector3d.ZAxis) < 1e-6)
            {
                return new[] { 
                    new { Direction = measurementPlane.XAxis, Color = Color.Red, Name = "X", Index = 0 },
                    new { Direction = measurementPlane.YAxis, Color = Color.Green, Name = "Y", Index = 1 }
                };
            }
            else if (Vector3d.VectorAngle(measurementPlane.ZAxis, Vector3d.YAxis) < 1e-6 || 
                     Vector3d.VectorAngle(measurementPlane.ZAxis, -Vector3d.YAxis) < 1e-6)
            {
                return new[] { 
                    new { Direction = measurementPlane.XAxis, Color = Color.Red, Name = "X", Index = 0 },
                    new { Direction = measurementPlane.YAxis, Color = Color.Blue, Name = "Z", Index = 1 }
                };
            }
            else if (Vector3d.VectorAngle(measurementPlane.ZAxis, Vector3d.XAxis) < 1e-6 || 
                     Vector3d.VectorAngle(measurementPlane.ZAxis, -Vector3d.XAxis) < 1e-6)
            {
                return new[] { 
                    new { Direction = measurementPlane.XAxis, Color = Color.Green, Name = "Y", Index = 0 },
                    new { Direction = measurementPlane.YAxis, Color = Color.Blue, Name = "Z", Index = 1 }
                };
            }
            else
            {
                // A tilted plane matches no world axis and falls back to neutral U/V labels.
                return new[] { 
                    new { Direction = measurementPlane.XAxis, Color = Color.Red, Name = "U", Index = 0 },
                    new { Direction = measurementPlane.YAxis, Color = Color.Green, Name = "V", Index = 1 }
                };
            }
        }

        /// <summary>
        /// Runs the whole measurement. Dimensions depend on the document's current style, so the
        /// style is set before any dimension is built.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> analysisCurves = new List<Curve>();
            // A missing or empty curve list ends the solve before any state is reset or output is
            // set.
            if (!DA.GetDataList(0, analysisCurves) || analysisCurves.Count == 0) return;

            List<Point3d> probePoints = new List<Point3d>();
            if (!DA.GetDataList(1, probePoints) || probePoints.Count == 0) return;

            Plane measurementPlane = Plane.WorldXY;
            // The return value is ignored, so an unreadable plane leaves the WorldXY default in
            // place; inputs 3 to 7 work the same way.
            DA.GetData(2, ref measurementPlane);

            int dimensionFilter = 2;
            DA.GetData(3, ref dimensionFilter);

            int dimensionStyleIndex = 0;
            DA.GetData(4, ref dimensionStyleIndex);

            bool findAllIntersections = false;
            DA.GetData(5, ref findAllIntersections);

            bool showOverallDimension = false;
            DA.GetData(6, ref showOverallDimension);

            double overallDimensionOffset = 1.0;
            DA.GetData(7, ref overallDimensionOffset);

            // Unioning into an empty box yields the first curve's box. Inflating by 1.0 grows
            // every side by one unit.
            _clippingBox = BoundingBox.Empty;
            foreach (Curve curve in analysisCurves) { _clippingBox.Union(curve.GetBoundingBox(false)); }
            _clippingBox.Inflate(1.0);

            // Clearing here stops dimensions from earlier solves from piling up in the preview and
            // output.
            _coloredDimensionsToDraw.Clear();
            var allDistances = new List<double>();
            var allDimLines = new List<Line>();
            var allIntersectionPoints = new List<Point3d>();

            var axisInfos = GetAxisInfoForPlane(measurementPlane);

            // Changes the active document's current dimension style to the input index. The
            // component Message then shows its name, and CreateLinearDimension later reads
            // Current.Id.
            var docTable = Rhino.RhinoDoc.ActiveDoc.DimStyles;
            docTable.SetCurrent(dimensionStyleIndex, true);
            Message = docTable.Current.Name;

            // Results are appended in probe-point order, and within each point in axis order
            // (index 0, then 1).
            foreach (var point in probePoints)
            {
                // Use dynamic types to avoid explicit type issues
                foreach (dynamic axisInfo in axisInfos)
                {
                    // A filter of 2 passes both axes, and 0 or 1 passes only the matching axis.
                    // Any other value, such as 3, passes neither, so no dimensions are made.
                    if (!(dimensionFilter == 2 || axisInfo.Index == dimensionFilter)) continue;
                    
                    // which filter measurement here
                    if (findAllIntersections)
                    {
                        ProcessAllIntersections(point, axisInfo, analysisCurves, measurementPlane, 
                            allDistances, allDimLines, allIntersectionPoints, showOverallDimension, overallDimensionOffset);
                    }
                    else
                    {
                        ProcessNearestIntersections(point, axisInfo, analysisCurves, measurementPlane, 
                            allDistances, allDimLines);
                    }
                }
            }

            // Each stored LinearDimension is wrapped as a GH_Annotation so it can leave through
            // the annotation output.
            var documentDimensions = new List<GH_Annotation>();
            foreach (var coloredDim in _coloredDimensionsToDraw)
            {
                documentDimensions.Add(new GH_Annotation(coloredDim.Dimension));
            }

            DA.SetDataList(0, allDimLines);
            DA.SetDataList(1, documentDimensions);
        }

        /// <summary>
        /// Measures every crossing along one axis. The probe line reaches 10000 units each way
        /// along Direction, so curves farther out are not hit.
        /// </summary>
        private void ProcessAllIntersections(Point3d point, dynamic axis, List<Curve> analysisCurves, 
            Plane measurementPlane, List<double> allDistances, List<Line> allDimLines, List<Point3d> allIntersectionPoints,
            bool showOverallDimension, double offset)
        {
            // Create a line through the probe point along the axis in both directions
            Line analysisLine = new Line(point - (axis.Direction * 10000), point + (axis.Direction * 10000));

            var intersectionPoints = new List<Point3d>();
            
            // Find all intersection points along the line
            foreach (var curve in analysisCurves)
            {
                // Uses 1e-3 for both intersection and overlap tolerance. Overlap events are
                // dropped by the IsPoint check below, so a curve lying along the line adds no
                // points.
                var intersections = Intersection.CurveLine(curve, analysisLine, 1e-3, 1e-3);
                if (intersections != null)
                {
                    foreach (var intersectionCurve in intersections)
                    {
                        if (intersectionCurve.IsPoint)
                        {
                            var intersectionPoint = intersectionCurve.PointA;
                            var distance = point.DistanceTo(intersectionPoint);
                            // Hits within 1e-3 of the probe point are ignored.
                            if (distance > 1e-3) // Skip points at the probe point
                            {
                                intersectionPoints.Add(intersectionPoint);
                            }
                        }
                    }
                }
            }

            // Sort intersection points by distance from the probe point along the axis
            intersectionPoints.Sort((p1, p2) => {
                // Orders hits by their signed projection on the axis, so the negative side comes
                // first. For example, hits at -3, 5 and 2 sort to -3, 2, 5.
                var vector1 = p1 - point;
                var vector2 = p2 - point;
                double dist1 = vector1 * axis.Direction;
                double dist2 = vector2 * axis.Direction;
                return dist1.CompareTo(dist2);
            });

            // Store all intersection points
            allIntersectionPoints.AddRange(intersectionPoints);

            // Create dimensions between consecutive intersection points
            if (intersectionPoints.Count > 1)
            {
                // Create a polyline from all intersection points
                Polyline polyline = new Polyline(intersectionPoints);
                
                // Get all segments from the polyline
                Line[] segments = polyline.GetSegments();
                
                // Create dimensions for each segment
                foreach (Line segment in segments)
                {
                    // Each segment joins neighbouring sorted hits. With hits at -3, 2 and 5, this
                    // gives lengths 5 and 3. Two curves crossing at the same spot give a
                    // zero-length segment; its line is still added, but CreateDimensionPlane
                    // rejects it and no dimension is stored.
                    double segmentDistance = segment.Length;
                    allDistances.Add(segmentDistance);
                    allDimLines.Add(segment);

                    CreateAndStoreDimension(
                        segment.From,
                        segment.To,
                        segmentDistance,
                        axis,
                        measurementPlane
                    );
                }

                // Create overall dimension from start to end of polyline if requested
                if (showOverallDimension && intersectionPoints.Count > 1)
                {
                    // After sorting, the first and last hits are the extreme crossings. In the -3,
                    // 2, 5 example the overall length is 8.
                    Point3d startPoint = intersectionPoints[0];
                    Point3d endPoint = intersectionPoints[intersectionPoints.Count - 1];
                    double overallDistance = startPoint.DistanceTo(endPoint);
                    
                    allDistances.Add(overallDistance);
                    allDimLines.Add(new Line(startPoint, endPoint));
                    
                    CreateAndStoreOverallDimension(
                        startPoint,
                        endPoint,
                        overallDistance,
                        axis,
                        measurementPlane,
                        offset
                    );
                }
            }
            else if (intersectionPoints.Count == 1)
            {
                // Only one intersection point, create dimension from probe point to intersection point
                Point3d intersectionPoint = intersectionPoints[0];
                // With only one crossing, the dimension runs from the probe point itself to that
                // hit; no crossings produce nothing.
                double distance = point.DistanceTo(intersectionPoint);
                allDistances.Add(distance);
                allDimLines.Add(new Line(point, intersectionPoint));

                CreateAndStoreDimension(point, intersectionPoint, distance, axis, measurementPlane);
            }
        }

        /// <summary>
        /// Measures only the closest crossing on each side of the probe point, using two separate
        /// 10000-unit rays.
        /// </summary>
        private void ProcessNearestIntersections(Point3d point, dynamic axis, List<Curve> analysisCurves, 
            Plane measurementPlane, List<double> allDistances, List<Line> allDimLines)
        {
            // Create rays in both directions along the axis
            Line analysisRayPositive = new Line(point, point + (axis.Direction * 10000));
            Line analysisRayNegative = new Line(point, point - (axis.Direction * 10000));

            double minDistPositive = double.MaxValue;
            double minDistNegative = double.MaxValue;
            Point3d closestPointPositive = Point3d.Unset;
            Point3d closestPointNegative = Point3d.Unset;
            bool foundIntersectionPositive = false;
            bool foundIntersectionNegative = false;

            // Find closest intersections in both directions
            foreach (var curve in analysisCurves)
            {
                // Check positive direction
                var intersectionsPositive = Intersection.CurveLine(curve, analysisRayPositive, 1e-3, 1e-3);
                if (intersectionsPositive != null)
                {
                    foreach (var intersectionCurve in intersectionsPositive)
                    {
                        if (intersectionCurve.IsPoint)
                        {
                            var currentPoint = intersectionCurve.PointA;
                            var vecToInter = currentPoint - point;
                            
                            // An angle under 90 degrees keeps only hits whose offset from the
                            // probe points along +Direction.
                            if (Vector3d.VectorAngle(vecToInter, axis.Direction) < Math.PI / 2) // Only count positive direction intersections
                            {
                                double dist = point.DistanceTo(currentPoint);
                                // The strict comparison keeps the first of several equally near
                                // hits; hits within 1e-3 of the probe are skipped.
                                if (dist > 1e-3 && dist < minDistPositive)
                                {
                                    minDistPositive = dist;
                                    closestPointPositive = currentPoint;
                                    foundIntersectionPositive = true;
                                }
                            }
                        }
                    }
                }

                // Check negative direction
                var intersectionsNegative = Intersection.CurveLine(curve, analysisRayNegative, 1e-3, 1e-3);
                if (intersectionsNegative != null)
                {
                    foreach (var intersectionCurve in intersectionsNegative)
                    {
                        if (intersectionCurve.IsPoint)
                        {
                            var currentPoint = intersectionCurve.PointA;
                            var vecToInter = currentPoint - point;
                            
                            // Mirrors the positive check against -Direction, so each side keeps
                            // its own nearest hit.
                            if (Vector3d.VectorAngle(vecToInter, -axis.Direction) < Math.PI / 2) // Only count negative direction intersections
                            {
                                double dist = point.DistanceTo(currentPoint);
                                if (dist > 1e-3 && dist < minDistNegative)
                                {
                                    minDistNegative = dist;
                                    closestPointNegative = currentPoint;
                                    foundIntersectionNegative = true;
                                }
                            }
                        }
                    }
                }
            }

            // Create dimension between closest intersection points in both directions
            if (foundIntersectionPositive && foundIntersectionNegative)
            {
                // With hits on both sides the dimension spans across the probe point. For example,
                // hits 4 units behind and 6 ahead give 10.
                Point3d startPoint = closestPointNegative;
                Point3d endPoint = closestPointPositive;
                double distance = startPoint.DistanceTo(endPoint);
                
                allDistances.Add(distance);
                allDimLines.Add(new Line(startPoint, endPoint));

                CreateAndStoreDimension(startPoint, endPoint, distance, axis, measurementPlane);
            }
            else if (foundIntersectionPositive)
            {
                // Only positive direction intersection found
                Point3d startPoint = point;
                // With a hit on one side only, the probe point becomes the other end, and the
                // stored distance is that single ray distance.
                Point3d endPoint = closestPointPositive;
                double distance = minDistPositive;
                
                allDistances.Add(distance);
                allDimLines.Add(new Line(startPoint, endPoint));

                CreateAndStoreDimension(startPoint, endPoint, distance, axis, measurementPlane);
            }
            else if (foundIntersectionNegative)
            {
                // Only negative direction intersection found
                Point3d startPoint = closestPointNegative;
                Point3d endPoint = point;
                double distance = minDistNegative;
                
                allDistances.Add(distance);
                allDimLines.Add(new Line(startPoint, endPoint));

                CreateAndStoreDimension(startPoint, endPoint, distance, axis, measurementPlane);
            }
            else
            {
                // Records -1.0 as a no-hit marker in the distance list; no line or dimension is
                // added.
                allDistances.Add(-1.0);
            }
        }
        
        /// <summary>
        /// Builds a dimension on a plane aligned with the segment and stores it with the axis
        /// colour. Coincident endpoints yield an invalid plane, and the call silently adds nothing.
        /// </summary>
        private void CreateAndStoreDimension(Point3d startPoint, Point3d endPoint, double distance, dynamic axis, Plane measurementPlane)
        {
            Plane dimensionPlane = CreateDimensionPlane(startPoint, endPoint, measurementPlane);
            if (!dimensionPlane.IsValid) return;

            LinearDimension tempDimension = CreateLinearDimension(
                dimensionPlane, startPoint, endPoint, distance,
                axis.Name);

            var coloredDimension = new ColoredLinearDimension
            {
                Dimension = tempDimension,
                Color = axis.Color,
                AxisName = axis.Name
            };

            _coloredDimensionsToDraw.Add(coloredDimension);
        }

        /// <summary>
        /// Same as CreateAndStoreDimension, but the dimension line is pushed out by the user offset
        /// and the stored label gets an "_Overall" suffix.
        /// </summary>
        private void CreateAndStoreOverallDimension(Point3d startPoint, Point3d endPoint, double distance, dynamic axis, 
            Plane measurementPlane, double offset)
        {
            Plane dimensionPlane = CreateDimensionPlane(startPoint, endPoint, measurementPlane);
            if (!dimensionPlane.IsValid) return;

            LinearDimension tempDimension = CreateLinearDimensionWithOffset(
                dimensionPlane, startPoint, endPoint, distance,
                axis.Name, offset);

            // Semi-transparent axis color to distinguish the overall dimension
            var overallColor = Color.FromArgb(128, axis.Color.R, axis.Color.G, axis.Color.B);

            var coloredDimension = new ColoredLinearDimension
            {
                Dimension = tempDimension,
                Color = overallColor,
                AxisName = $"{axis.Name}_Overall"
            };

            _coloredDimensionsToDraw.Add(coloredDimension);
        }

        /// <summary>
        /// Builds a plane whose origin is startPoint and whose X axis runs toward endPoint. The Y
        /// direction is the measurement normal crossed with that X axis. On WorldXY with direction
        /// (5,0,0), this gives (0,5,0), so the dimension offset lies in the measurement plane
        /// beside the segment.
        /// </summary>
        private Plane CreateDimensionPlane(Point3d startPoint, Point3d endPoint, Plane measurementPlane)
        {
            Vector3d dimDirection = endPoint - startPoint;
            // Returns Plane.Unset when the endpoints coincide; callers test IsValid and skip.
            if (dimDirection.Length < RhinoMath.ZeroTolerance) 
            {
                return Plane.Unset;
            }
            
            Vector3d planeNormal = Vector3d.CrossProduct(measurementPlane.ZAxis, dimDirection);
            // The cross product vanishes when the segment runs along the measurement normal, so
            // any perpendicular vector is used instead.
            if (planeNormal.Length < RhinoMath.ZeroTolerance)
            {
                planeNormal = GetArbitraryPerpendicular(dimDirection);
            }
            
            return new Plane(startPoint, dimDirection, planeNormal);
        }

        /// <summary>
        /// Crosses v with world Y when v is parallel or antiparallel to world X (IsParallelTo gives
        /// 1 or -1), and with world X otherwise. This keeps the result non-zero and perpendicular
        /// to v.
        /// </summary>
        private Vector3d GetArbitraryPerpendicular(Vector3d v)
        {
            if (v.IsParallelTo(Vector3d.XAxis, 1e-9) != 0)
            {
                return Vector3d.CrossProduct(v, Vector3d.YAxis);
            }
            else
            {
                return Vector3d.CrossProduct(v, Vector3d.XAxis);
            }
        }

        /// <summary>
        /// Converts both endpoints to plane coordinates. The plane starts at startPoint with X
        /// toward endPoint, so a segment of length 5 maps to (0,0) and (5,0). The dimension line
        /// then sits at (2.5, 0.1), a fixed 0.1 units to the side.
        /// </summary>
        private LinearDimension CreateLinearDimension(Plane plane, Point3d startPoint, Point3d endPoint, 
            double distance, string axisName)
        {
            plane.ClosestParameter(startPoint, out double u1, out double v1);
            plane.ClosestParameter(endPoint, out double u2, out double v2);

            Point2d point1 = new Point2d(u1, v1);
            Point2d point2 = new Point2d(u2, v2);
            Point2d dimLinePoint = (point1 + point2) * 0.5;
            dimLinePoint.Y += 0.1;

            var dim = new LinearDimension(plane, point1, point2, dimLinePoint);
            // Uses whichever style SolveInstance made current, so every dimension from one solve
            // shares that style.
            dim.DimensionStyleId = Rhino.RhinoDoc.ActiveDoc.DimStyles.Current.Id;
            return dim;
        }

        /// <summary>
        /// Same layout as CreateLinearDimension, but the midpoint is shifted by the given offset in
        /// plane Y. For a length of 8 and an offset of 1.0, the line sits at (4, 1); a negative
        /// offset puts it on the opposite side.
        /// </summary>
        private LinearDimension CreateLinearDimensionWithOffset(Plane plane, Point3d startPoint, Point3d endPoint, 
            double distance, string axisName, double offset)
        {
            plane.ClosestParameter(startPoint, out double u1, out double v1);
            plane.ClosestParameter(endPoint, out double u2, out double v2);

            Point2d point1 = new Point2d(u1, v1);
            Point2d point2 = new Point2d(u2, v2);
            Point2d dimLinePoint = (point1 + point2) * 0.5;
            dimLinePoint.Y += offset;

            var dim = new LinearDimension(plane, point1, point2, dimLinePoint);
            dim.DimensionStyleId = Rhino.RhinoDoc.ActiveDoc.DimStyles.Current.Id;
            return dim;
        }

        /// <summary>
        /// Exposes the box computed in SolveInstance so Grasshopper keeps the previewed dimensions
        /// visible.
        /// </summary>
        public override BoundingBox ClippingBox { get { return _clippingBox; } }

        /// <summary>
        /// Draws each stored dimension in its own colour; between solves this repeats the last
        /// solve's results.
        /// </summary>
        public override void DrawViewportWires(Grasshopper.Kernel.IGH_PreviewArgs args)
        {
            foreach (var coloredDim in _coloredDimensionsToDraw)
            {
                args.Display.DrawAnnotation(coloredDim.Dimension, coloredDim.Color);
            }
        }
    }
}
