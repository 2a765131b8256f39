// Stand-in for Accord.NET's geometry (Accord.Math.Geometry): a small working replacement for the shape checks
// (circle, quadrilateral) and the corner finding of a cloud of edge points, as AForge/Accord do them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Accord.Math.Geometry
{
    public static class PointsCloud
    {
        private const float QuadrilateralRelativeDistortionLimit = 0.1f;

        internal static void GetBoundingRectangle(IEnumerable<IntPoint> cloud, out IntPoint min, out IntPoint max)
        {
            min = new IntPoint(cloud.Min(p => p.X), cloud.Min(p => p.Y));
            max = new IntPoint(cloud.Max(p => p.X), cloud.Max(p => p.Y));
        }

        private static IntPoint Furthest(List<IntPoint> cloud, Point from) =>
            cloud.OrderByDescending(p => new Point(p.X, p.Y).DistanceTo(from)).First();

        /// <summary>The furthest points on either side of the line through a and b, with their distances.</summary>
        private static void FurthestFromLine(List<IntPoint> cloud, IntPoint a, IntPoint b, out IntPoint left, out float leftDistance, out IntPoint right, out float rightDistance)
        {
            left = right = a;
            leftDistance = rightDistance = 0;
            float dx = b.X - a.X, dy = b.Y - a.Y, length = (float)System.Math.Sqrt(dx * dx + dy * dy);
            if (length == 0) return;
            foreach (var p in cloud)
            {
                float d = (dx * (p.Y - a.Y) - dy * (p.X - a.X)) / length;
                if (d > leftDistance) { leftDistance = d; left = p; }
                if (-d > rightDistance) { rightDistance = -d; right = p; }
            }
        }

        /// <summary>Four corners of the cloud, or three when it is a triangle, ordered around its centre.</summary>
        public static List<IntPoint> FindQuadrilateralCorners(IEnumerable<IntPoint> cloud)
        {
            var points = cloud.ToList();
            GetBoundingRectangle(points, out var min, out var max);
            var center = new Point(min.X + (max.X - min.X) / 2f, min.Y + (max.Y - min.Y) / 2f);
            float limit = QuadrilateralRelativeDistortionLimit * ((max.X - min.X) + (max.Y - min.Y)) / 2;
            var p1 = Furthest(points, center);
            var p2 = Furthest(points, new Point(p1.X, p1.Y));
            var corners = new List<IntPoint> { p1, p2 };
            FurthestFromLine(points, p1, p2, out var p3, out var d3, out var p4, out var d4);
            if (d3 >= limit && d4 >= limit) corners.AddRange(new[] { p3, p4 });
            else corners.Add(d3 > d4 ? p3 : p4);
            return corners.OrderBy(c => System.Math.Atan2(c.Y - center.Y, c.X - center.X)).ToList();
        }
    }

    public class SimpleShapeChecker
    {
        public float MinAcceptableDistortion { get; set; } = 0.5f;
        public float RelativeDistortionLimit { get; set; } = 0.03f;

        public bool IsCircle(List<IntPoint> edgePoints, out Point center, out float radius)
        {
            center = new Point();
            radius = 0;
            if (edgePoints.Count < 8) return false;
            PointsCloud.GetBoundingRectangle(edgePoints, out var min, out var max);
            float sizeX = max.X - min.X, sizeY = max.Y - min.Y;
            center = new Point(min.X + sizeX / 2, min.Y + sizeY / 2);
            radius = (sizeX + sizeY) / 4;
            var c = center;
            var r = radius;
            float meanDistance = edgePoints.Sum(p => System.Math.Abs(new Point(p.X, p.Y).DistanceTo(c) - r)) / edgePoints.Count;
            return meanDistance <= System.Math.Max(MinAcceptableDistortion, (sizeX + sizeY) / 2 * RelativeDistortionLimit);
        }

        public bool IsQuadrilateral(List<IntPoint> edgePoints, out List<IntPoint> corners)
        {
            corners = RemoveFlatAngles(PointsCloud.FindQuadrilateralCorners(edgePoints));
            return corners.Count == 4 && PointsFitShape(edgePoints, corners);
        }

        /// <summary>Drops corners whose angle is flatter than 160 degrees.</summary>
        private static List<IntPoint> RemoveFlatAngles(List<IntPoint> corners)
        {
            var result = new List<IntPoint>(corners);
            for (int i = 0; result.Count > 3 && i < result.Count;)
            {
                var prev = result[(i + result.Count - 1) % result.Count];
                var next = result[(i + 1) % result.Count];
                var p = result[i];
                double a1 = System.Math.Atan2(prev.Y - p.Y, prev.X - p.X), a2 = System.Math.Atan2(next.Y - p.Y, next.X - p.X);
                double angle = System.Math.Abs(a1 - a2) * 180 / System.Math.PI;
                if (angle > 180) angle = 360 - angle;
                if (angle > 160) result.RemoveAt(i); else i++;
            }
            return result;
        }

        /// <summary>The mean distance of the edge points to the nearest side stays within the allowed distortion.</summary>
        private bool PointsFitShape(List<IntPoint> edgePoints, List<IntPoint> corners)
        {
            float total = 0;
            foreach (var p in edgePoints)
            {
                float best = float.MaxValue;
                for (int i = 0; i < corners.Count; i++)
                {
                    IntPoint a = corners[i], b = corners[(i + 1) % corners.Count];
                    float dx = b.X - a.X, dy = b.Y - a.Y, length = (float)System.Math.Sqrt(dx * dx + dy * dy);
                    float d = length == 0 ? p.DistanceTo(a) : System.Math.Abs(dx * (p.Y - a.Y) - dy * (p.X - a.X)) / length;
                    best = System.Math.Min(best, d);
                }
                total += best;
            }
            PointsCloud.GetBoundingRectangle(corners, out var min, out var max);
            return total / edgePoints.Count <= System.Math.Max(MinAcceptableDistortion, ((max.X - min.X) + (max.Y - min.Y)) / 2f * RelativeDistortionLimit);
        }
    }
}
