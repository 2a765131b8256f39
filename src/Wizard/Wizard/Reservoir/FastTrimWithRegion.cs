using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorriNex
{
    /// <summary>
    /// All methods share one static boundary cache. It holds only the most recently used rectangle.
    /// </summary>
    public static class FastTrimWithRegion
    {
        // CACHE: Store the mathematical boundary curves of the rectangle. 
        // We only recalculate these if the rectangle changes, saving massive CPU time per frame.
        private static Curve[] _cachedRectBoundaries = null;
        /// <summary>
        /// The tolerance is read once, from the active document, when the class is first used.
        /// Later tolerance changes are not seen.
        /// </summary>
        private static readonly double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        public static List<Curve> SplitCurvesFast(List<Curve> inputCurves, Rectangle3d region)
        {
            if (!inputCurves.Any()) return new List<Curve>();

            List<Curve> finalCurves = new List<Curve>();

            // 1. Move Bounding Box calculation OUTSIDE the loop.
            // The rectangle doesn't change while looping, so retrieving its bounding box 
            // once is far faster than re-verifying it for every single curve.
            BoundingBox regionBBox = region.BoundingBox;

            List<Curve> overlappingCandidates = new List<Curve>();

            foreach (var curve in inputCurves)
            {
                // This is a world-aligned box. The overlap and containment helpers compare only X
                // and Y, so height never excludes a curve.
                BoundingBox curveBBox = curve.GetBoundingBox(false);

                // Curves with an invalid box are dropped from the result.
                if (!curveBBox.IsValid) continue;

                // Check if the curve is completely OUTSIDE the rectangle
                if (!BoundingBoxesOverlap(curveBBox, regionBBox))
                {
                    // Outside: Completely discard. Do not add to final or processing list.
                    continue; 
                }

                // Check if the curve is completely INSIDE the rectangle (optimization)
                if (BoundingBoxContains(regionBBox, curveBBox) &&
                    curveBBox.GetCorners().All(p => IsPointInRectangleFast(p, region)))
                {
                    // Inside: Add directly to final result without math calculations.
                    finalCurves.Add(curve);
                }
                else
                {
                    // INTERSECTING: Boundary box touches the rectangle, but might stick out.
                    // We collect these to send for actual geometric processing.
                    overlappingCandidates.Add(curve);
                }
            }

            // 2. Process only the curves that need math (Spiral lines, partial arcs, etc.)
            if (overlappingCandidates.Any())
            {
                // Curves fully inside are added first, then the trimmed pieces, so the result is
                // not in input order.
                var trimmedCandidates = ProcessIntersectionCandidates(overlappingCandidates, region);
                finalCurves.AddRange(trimmedCandidates);
            }

            return finalCurves;
        }

        /// <summary>
        /// parallel version for maximum speed. 
        /// Note: Slightly higher overhead for tiny lists, but significantly faster for lists > 50 items.
        /// </summary>
        public static List<Curve> SplitCurvesParallel(List<Curve> inputCurves, Rectangle3d region)
        {
            if (!inputCurves.Any()) return new List<Curve>();

            BoundingBox regionBBox = region.BoundingBox;
            object lockObj = new object();
            List<Curve> result = new List<Curve>();

            // Build the boundaries before the parallel loop so that all threads only read them
            Curve[] boundaries = GetRectangleBoundaries(region);

            // The output order depends on thread scheduling, not on input order.
            Parallel.ForEach(inputCurves, curve =>
            {
                BoundingBox curveBBox = curve.GetBoundingBox(false);
                if (!curveBBox.IsValid || !BoundingBoxesOverlap(curveBBox, regionBBox)) return;

                if (BoundingBoxContains(regionBBox, curveBBox) &&
                    curveBBox.GetCorners().All(p => IsPointInRectangleFast(p, region)))
                {
                    // List<T> is not thread-safe, so every add is done under the shared lock.
                    lock (lockObj) { result.Add(curve); }
                    return;
                }

                // The prebuilt boundaries are passed in, so worker threads never call
                // GetRectangleBoundaries or write the cache.
                var processed = ProcessSingleCurve(curve, region, boundaries);

                if (processed.Any())
                {
                    lock (lockObj) { result.AddRange(processed); }
                }
            });

            return result;
        }

        #region Helper Methods

        /// <summary>
        /// The four edges run corner 0→1→2→3→0. Alternating between two regions rebuilds the edges
        /// on every call.
        /// </summary>
        private static Curve[] GetRectangleBoundaries(Rectangle3d rectangle)
        {
            // OPTIMIZATION: Return cached curves if rectangle hasn't changed.
            // Creating NurbsCurves and Point3ds is expensive (Heap Allocation).
            if (_cachedRectBoundaries == null || !rectangle.Equals(_cachedRect))
            {
                Point3d[] vertices = new Point3d[4];
                vertices[0] = rectangle.Corner(0);
                vertices[1] = rectangle.Corner(1);
                vertices[2] = rectangle.Corner(2);
                vertices[3] = rectangle.Corner(3);

                _cachedRectBoundaries = new Curve[4];
                _cachedRectBoundaries[0] = new LineCurve(vertices[0], vertices[1]);
                _cachedRectBoundaries[1] = new LineCurve(vertices[1], vertices[2]);
                _cachedRectBoundaries[2] = new LineCurve(vertices[2], vertices[3]);
                _cachedRectBoundaries[3] = new LineCurve(vertices[3], vertices[0]);

                _cachedRect = rectangle;
            }
            return _cachedRectBoundaries;
        }
        /// <summary>
        /// Unset never matches a real rectangle, and the null check also forces a build on the
        /// first call.
        /// </summary>
        private static Rectangle3d _cachedRect = Rectangle3d.Unset;

        private static bool BoundingBoxesOverlap(BoundingBox box1, BoundingBox box2)
        {
            // Touching boxes count as overlapping because the comparisons are strict.
            return !(box1.Max.X < box2.Min.X || box2.Max.X < box1.Min.X ||
                     box1.Max.Y < box2.Min.Y || box2.Max.Y < box1.Min.Y);
        }

        private static bool BoundingBoxContains(BoundingBox outer, BoundingBox inner)
        {
            // Containment is inclusive, so a curve box sharing an edge with the region box counts
            // as contained.
            return (outer.Min.X <= inner.Min.X && outer.Max.X >= inner.Max.X &&
                    outer.Min.Y <= inner.Min.Y && outer.Max.Y >= inner.Max.Y);
        }

        /// <summary>
        /// Orchestrates processing of multiple overlapping curves
        /// </summary>
        private static List<Curve> ProcessIntersectionCandidates(List<Curve> candidates, Rectangle3d region)
        {
            List<Curve> result = new List<Curve>();

            // Get boundaries once for all candidates
            Curve[] boundaries = GetRectangleBoundaries(region);

            foreach (var curve in candidates)
            {
                result.AddRange(ProcessSingleCurve(curve, region, boundaries));
            }

            return result;
        }

        /// <summary>
        /// Processes a single curve: Calculates intersections -> Splits -> Filters segments
        /// </summary>
        private static List<Curve> ProcessSingleCurve(Curve curve, Rectangle3d region, Curve[] rectangleBoundary = null)
        {
            // Allow passing boundary cache, or fetch it if called individually
            if (rectangleBoundary == null) rectangleBoundary = GetRectangleBoundaries(region);

            List<Curve> localResult = new List<Curve>();
            List<double> parameters = new List<double>();

            // 1. Check intersections with all 4 rectangle edges
            foreach (var boundary in rectangleBoundary)
            {
                // ParameterA is on the input curve. A curve passing exactly through a corner hits
                // two edges and adds the same parameter twice.
                var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, boundary, tol, tol);

                if (intersections != null)
                {
                    for (int i = 0; i < intersections.Count; i++)
                    {
                        parameters.Add(intersections[i].ParameterA);
                    }
                }
            }

            // 2. If no intersections were found on the boundaries, the curve is either
            // fully inside or fully outside; decide by testing its mid-domain point.
            if (!parameters.Any())
            {
                // The curve crosses no edge, so one mid-domain point decides whether the whole
                // curve is kept.
                if (IsCurveInsideRegionFast(curve, region))
                {
                    localResult.Add(curve);
                }
                return localResult;
            }

            // 3. Split curve at intersection points
            parameters.Sort();
            // Split can return null, and then no piece is kept.
            Curve[] splitCurves = curve.Split(parameters);

            // 4. Filter split segments (keep only those inside)
            if (splitCurves != null)
            {
                foreach (var segment in splitCurves)
                {
                    // A piece is kept when its parameter midpoint, not its arc-length midpoint,
                    // lies inside the region.
                    if (IsCurveInsideRegionFast(segment, region))
                    {
                        localResult.Add(segment);
                    }
                }
            }

            return localResult;
        }

        private static bool IsCurveInsideRegionFast(Curve curve, Rectangle3d region)
        {
            // Evaluate at the middle of the curve domain
            Point3d testPoint = curve.PointAt(curve.Domain.Mid);
            return IsPointInRectangleFast(testPoint, region);
        }

        private static bool IsPointInRectangleFast(Point3d point, Rectangle3d rectangle)
        {
            // Offsets are measured in the rectangle's plane, so distance along the normal is
            // ignored. For a 10×4 rectangle centred at the origin on world XY, (5, 2, 7) projects
            // to 5 and 2, which equal the half sizes, so it counts as inside.
            Vector3d relativePoint = point - rectangle.Center;

            // Dot product projection
            double projectionX = Vector3d.Multiply(relativePoint, rectangle.Plane.XAxis);
            double projectionY = Vector3d.Multiply(relativePoint, rectangle.Plane.YAxis);

            double halfWidth = rectangle.Width * 0.5;
            double halfHeight = rectangle.Height * 0.5;

            return Math.Abs(projectionX) <= halfWidth &&
                   Math.Abs(projectionY) <= halfHeight;
        }
        #endregion
    }
}
