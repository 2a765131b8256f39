// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): points and vectors with their real math.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        /// <summary>
        /// Only X is tested against the unset value here, and infinities pass. RhinoCommon's
        /// Point3d.IsValid rejects unset, infinite and NaN values in every coordinate.
        /// </summary>
        public bool IsValid => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z) && X > -1e308;

        public double DistanceTo(Point3d other) => (this - other).Length;

        public void Transform(Transform xform) => this = xform * this;

        /// <summary>The points less those within tolerance of an earlier one, in their order.</summary>
        public static Point3d[] CullDuplicates(System.Collections.Generic.IEnumerable<Point3d> points, double tolerance)
        {
            var kept = new System.Collections.Generic.List<Point3d>();
            foreach (var p in points)
                if (!kept.Exists(k => k.DistanceTo(p) <= tolerance)) kept.Add(p);
            return kept.ToArray();
        }

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator +(Point3d p, Point3d q) => new Point3d(p.X + q.X, p.Y + q.Y, p.Z + q.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d p, Point3d q) => new Vector3d(p.X - q.X, p.Y - q.Y, p.Z - q.Z);
        public static Point3d operator *(Point3d p, double t) => new Point3d(p.X * t, p.Y * t, p.Z * t);
        public static Point3d operator *(double t, Point3d p) => p * t;
        public static Point3d operator /(Point3d p, double t) => new Point3d(p.X / t, p.Y / t, p.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Vector3d(Vector3f v) { X = v.X; Y = v.Y; Z = v.Z; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        public bool Unitize()
        {
            double l = Length;
            if (l <= 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public void Transform(Transform xform) => this = xform * this;

        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            this = Rhino.Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin) * this;
            return true;
        }

        public static double Multiply(Vector3d a, Vector3d b) => a * b;

        /// <summary>1 when parallel, -1 when anti-parallel, 0 otherwise (within the angle in radians).</summary>
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double angle = VectorAngle(this, other);
            return Length == 0 || other.Length == 0 ? 0 : angle <= angleTolerance ? 1 : Math.PI - angle <= angleTolerance ? -1 : 0;
        }

        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            // A zero-length vector gives 0 in this stub, unlike RhinoCommon, which returns
            // RhinoMath.UnsetValue.
            if (la == 0 || lb == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, (a * b) / (la * lb))));
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => a * t;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);

        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
