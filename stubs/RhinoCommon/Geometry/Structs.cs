// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): the value types of its geometry, with their real math.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point2d
    {
        public double X, Y;
        public Point2d(double x, double y) { X = x; Y = y; }
        public double DistanceTo(Point2d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        public static Point2d operator +(Point2d a, Point2d b) => new Point2d(a.X + b.X, a.Y + b.Y);
        public static Point2d operator *(Point2d p, double t) => new Point2d(p.X * t, p.Y * t);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Vector2d
    {
        public double X, Y;
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Point3f
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Vector3f
    {
        public float X, Y, Z;
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }

    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        /// <summary>
        /// Unset here holds NaN at both ends, and IsValid tests only for NaN, unlike RhinoCommon,
        /// whose Interval.Unset uses RhinoMath.UnsetValue and whose IsValid rejects that value as
        /// well.
        /// </summary>
        public static Interval Unset => new Interval(double.NaN, double.NaN);
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public double Mid => (T0 + T1) / 2;
        public bool IsValid => !double.IsNaN(T0) && !double.IsNaN(T1);
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} To {1}", T0, T1);
    }

    /// <summary>A 4x4 transformation matrix, row-major, acting on column vectors.</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public Transform(double diagonal) : this()
        {
            M00 = M11 = M22 = diagonal;
            M33 = 1;
        }

        public static Transform Identity => new Transform(1);

        /// <summary>
        /// The cell index is row * 4 + column, so an out-of-range pair here lands on the wrong cell
        /// without error: (0, 5) reads or writes M11, and any index above 14 goes to M33.
        /// RhinoCommon instead throws IndexOutOfRangeException when the row or column is outside 0
        /// to 3.
        /// </summary>
        public double this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }

        /// <summary>
        /// In this stub only M00 is tested for NaN, so a matrix with NaN in any other cell still
        /// counts as valid, unlike RhinoCommon, whose IsValid requires every entry to be a valid
        /// number.
        /// </summary>
        public bool IsValid => !double.IsNaN(M00);

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.M03 = dx; t.M13 = dy; t.M23 = dz;
            return t;
        }

        public static Transform Scale(Point3d anchor, double factor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), factor, factor, factor);

        public static Transform Scale(Plane plane, double xScale, double yScale, double zScale)
        {
            var s = Identity;
            s.M00 = xScale; s.M11 = yScale; s.M22 = zScale;
            return ChangeBasis(plane, Plane.WorldXY) * s * ChangeBasis(Plane.WorldXY, plane);
        }

        public static Transform Rotation(double angle, Point3d center) => Rotation(angle, Vector3d.ZAxis, center);

        /// <summary>Rotation by an angle in radians about an axis through a centre (right-hand rule).</summary>
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            axis.Unitize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = axis.X, y = axis.Y, z = axis.Z;
            var r = Identity;
            r.M00 = t * x * x + c; r.M01 = t * x * y - s * z; r.M02 = t * x * z + s * y;
            r.M10 = t * x * y + s * z; r.M11 = t * y * y + c; r.M12 = t * y * z - s * x;
            r.M20 = t * x * z - s * y; r.M21 = t * y * z + s * x; r.M22 = t * z * z + c;
            return Translation(new Vector3d(center)) * r * Translation(-new Vector3d(center));
        }

        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d center)
        {
            startDirection.Unitize();
            endDirection.Unitize();
            var axis = Vector3d.CrossProduct(startDirection, endDirection);
            double angle = Vector3d.VectorAngle(startDirection, endDirection);
            if (axis.Length < 1e-12)
            {
                if (angle < 1e-12) return Identity;
                axis = Math.Abs(startDirection.X) < 0.9 ? Vector3d.CrossProduct(startDirection, Vector3d.XAxis) : Vector3d.CrossProduct(startDirection, Vector3d.YAxis);
            }
            return Rotation(angle, axis, center);
        }

        public static Transform Mirror(Plane mirrorPlane) => Mirror(mirrorPlane.Origin, mirrorPlane.ZAxis);

        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            var n = normalToMirrorPlane;
            n.Unitize();
            var m = Identity;
            m.M00 = 1 - 2 * n.X * n.X; m.M01 = -2 * n.X * n.Y; m.M02 = -2 * n.X * n.Z;
            m.M10 = -2 * n.Y * n.X; m.M11 = 1 - 2 * n.Y * n.Y; m.M12 = -2 * n.Y * n.Z;
            m.M20 = -2 * n.Z * n.X; m.M21 = -2 * n.Z * n.Y; m.M22 = 1 - 2 * n.Z * n.Z;
            var p = new Vector3d(pointOnMirrorPlane);
            return Translation(p) * m * Translation(-p);
        }

        /// <summary>Maps coordinates in plane0's frame to the same coordinates in plane1's frame.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => ChangeBasis(plane1, Plane.WorldXY) * ChangeBasis(Plane.WorldXY, plane0);

        /// <summary>Maps world points given in plane0 coordinates to plane1 coordinates.</summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            var toWorld = Identity;
            toWorld.M00 = plane0.XAxis.X; toWorld.M01 = plane0.YAxis.X; toWorld.M02 = plane0.ZAxis.X; toWorld.M03 = plane0.Origin.X;
            toWorld.M10 = plane0.XAxis.Y; toWorld.M11 = plane0.YAxis.Y; toWorld.M12 = plane0.ZAxis.Y; toWorld.M13 = plane0.Origin.Y;
            toWorld.M20 = plane0.XAxis.Z; toWorld.M21 = plane0.YAxis.Z; toWorld.M22 = plane0.ZAxis.Z; toWorld.M23 = plane0.Origin.Z;
            var toPlane1 = Identity;
            toPlane1.M00 = plane1.XAxis.X; toPlane1.M01 = plane1.XAxis.Y; toPlane1.M02 = plane1.XAxis.Z;
            toPlane1.M10 = plane1.YAxis.X; toPlane1.M11 = plane1.YAxis.Y; toPlane1.M12 = plane1.YAxis.Z;
            toPlane1.M20 = plane1.ZAxis.X; toPlane1.M21 = plane1.ZAxis.Y; toPlane1.M22 = plane1.ZAxis.Z;
            var o = new Vector3d(plane1.Origin);
            toPlane1.M03 = -(plane1.XAxis * o); toPlane1.M13 = -(plane1.YAxis * o); toPlane1.M23 = -(plane1.ZAxis * o);
            return toPlane1 * toWorld;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i, j] = sum;
                }
            return r;
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33;
            if (w == 0) w = 1;
            return new Point3d((t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03) / w,
                               (t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13) / w,
                               (t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23) / w);
        }

        public static Vector3d operator *(Transform t, Vector3d v) =>
            new Vector3d(t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z, t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z, t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);

        public override string ToString()
        {
            var m = this;
            return string.Join(";", Enumerable.Range(0, 16).Select(i => m[i / 4, i % 4].ToString(CultureInfo.InvariantCulture)));
        }
    }

    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal;
            ZAxis.Unitize();
            XAxis = Math.Abs(ZAxis.Z) > 0.9999 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, ZAxis);
            XAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection;
            XAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(xDirection, yDirection);
            ZAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = new Vector3d(double.NaN, double.NaN, double.NaN) };

        public Vector3d Normal => ZAxis;
        public bool IsValid => Origin.IsValid && !double.IsNaN(XAxis.X) && ZAxis.Length > 0.5;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        public bool ClosestParameter(Point3d point, out double u, out double v)
        {
            var d = point - Origin;
            u = d * XAxis;
            v = d * YAxis;
            return true;
        }

        public Point3d ClosestPoint(Point3d point)
        {
            ClosestParameter(point, out double u, out double v);
            return PointAt(u, v);
        }

        public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;

        /// <summary>Swaps the X and Y axes and reverses the Z axis.</summary>
        public void Flip()
        {
            var x = XAxis;
            XAxis = YAxis;
            YAxis = x;
            ZAxis = -ZAxis;
        }

        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var x = xform * (Origin + XAxis) - o;
            var y = xform * (Origin + YAxis) - o;
            this = new Plane(o, x, y);
            return true;
        }

        public override string ToString() => $"O({Origin}) Z({ZAxis})";
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;

        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ) : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z && Min.IsValid;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d point)
        {
            if (!IsValid) { Min = Max = point; return; }
            Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
            Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.Min);
            Union(other.Max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            a.Union(b);
            return a;
        }

        public bool Contains(Point3d point) => IsValid && point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;

        public Brep ToBrep() => Brep.CreateFromBox(this);

        public Point3d[] GetCorners() => new[]
        {
            new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
            new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z)
        };

        public void Inflate(double amount)
        {
            Min -= new Vector3d(amount, amount, amount);
            Max += new Vector3d(amount, amount, amount);
        }

        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            this = new BoundingBox(GetCorners().Select(c => xform * c));
            return true;
        }

        public override string ToString() => $"{Min} - {Max}";
    }

    public struct Line
    {
        public Point3d From, To;

        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }

        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public bool IsValid => From.IsValid && To.IsValid;
        public Point3d PointAt(double t) => From + (To - From) * t;

        public double ClosestParameter(Point3d point)
        {
            var d = Direction;
            double l2 = d * d;
            return l2 == 0 ? 0 : ((point - From) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d point, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(point);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        public double DistanceTo(Point3d point, bool limitToFiniteSegment) => ClosestPoint(point, limitToFiniteSegment).DistanceTo(point);

        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return true;
        }

        public LineCurve ToNurbsCurve() => new LineCurve(this);
        public override string ToString() => $"{From} -> {To}";
    }

    public struct Circle
    {
        public Plane Plane;
        public double Radius;

        public Circle(double radius) : this(Plane.WorldXY, radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
        public Circle(Plane plane, Point3d center, double radius) { Plane = plane; Plane.Origin = center; Radius = radius; }

        public Point3d Center { get => Plane.Origin; set => Plane.Origin = value; }
        public Vector3d Normal => Plane.ZAxis;
        public double Diameter => 2 * Radius;
        public bool IsValid => Radius > 0 && Plane.IsValid;
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

        /// <summary>The angle (0 to 2π) of the circle point nearest to the test point.</summary>
        public bool ClosestParameter(Point3d testPoint, out double t)
        {
            Plane.ClosestParameter(testPoint, out double u, out double v);
            t = Math.Atan2(v, u);
            if (t < 0) t += 2 * Math.PI;
            return u != 0 || v != 0;
        }

        public bool Transform(Transform xform) { Radius *= (xform * Plane.XAxis).Length; Plane.Transform(xform); return true; }
        public ArcCurve ToNurbsCurve() => new ArcCurve(this);
    }

    public struct Arc
    {
        public Plane Plane;
        public double Radius;
        public Interval AngleDomain;

        public Arc(Plane plane, double radius, double angleRadians) { Plane = plane; Radius = radius; AngleDomain = new Interval(0, angleRadians); }
        public Arc(Circle circle, Interval angleIntervalRadians) { Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians; }

        /// <summary>The arc through three points.</summary>
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            var a = pointOnInterior - startPoint;
            var b = endPoint - startPoint;
            var n = Vector3d.CrossProduct(a, b);
            double n2 = n * n;
            var centerOffset = (Vector3d.CrossProduct(n, a) * (b * b) + Vector3d.CrossProduct(b, n) * (a * a)) / (2 * n2);
            var center = startPoint + centerOffset;
            Radius = centerOffset.Length;
            Plane = new Plane(center, startPoint - center, Vector3d.CrossProduct(n, startPoint - center));
            Plane.ClosestParameter(endPoint, out double eu, out double ev);
            double end = Math.Atan2(ev, eu);
            if (end < 0) end += 2 * Math.PI;
            AngleDomain = new Interval(0, end);
        }

        public Point3d Center => Plane.Origin;
        public double Angle => AngleDomain.Length;
        public double Length => Radius * Math.Abs(Angle);
        public bool IsValid => Radius > 0 && Plane.IsValid;
        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d EndPoint => PointAt(AngleDomain.T1);
        public Point3d MidPoint => PointAt(AngleDomain.Mid);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public bool Transform(Transform xform) { Radius *= (xform * Plane.XAxis).Length; Plane.Transform(xform); return true; }
        public ArcCurve ToNurbsCurve() => new ArcCurve(this);
    }

    public struct Rectangle3d
    {
        public Plane Plane;
        public Interval X, Y;

        public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }

        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            Plane = plane;
            plane.ClosestParameter(cornerA, out double u0, out double v0);
            plane.ClosestParameter(cornerB, out double u1, out double v1);
            X = new Interval(u0, u1);
            Y = new Interval(v0, v1);
        }

        public static Rectangle3d Unset => new Rectangle3d(Plane.Unset, Interval.Unset, Interval.Unset);
        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);
        public double Area => Width * Height;
        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid;
        public Point3d Center => Plane.PointAt(X.Mid, Y.Mid);
        public Point3d Corner(int index) => Plane.PointAt(index == 0 || index == 3 ? X.T0 : X.T1, index < 2 ? Y.T0 : Y.T1);
        public BoundingBox BoundingBox => new BoundingBox(Enumerable.Range(0, 4).Select(Corner));
        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
        public PolylineCurve ToNurbsCurve() => new PolylineCurve(ToPolyline());

        /// <summary>Moves the plane and both opposite corners, so a scale changes the size.</summary>
        public bool Transform(Transform xform)
        {
            Point3d a = xform * Corner(0), c = xform * Corner(2);
            Plane.Transform(xform);
            this = new Rectangle3d(Plane, a, c);
            return true;
        }
    }

    public struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }
        public Box(BoundingBox bbox) : this(Plane.WorldXY, new Interval(bbox.Min.X, bbox.Max.X), new Interval(bbox.Min.Y, bbox.Max.Y), new Interval(bbox.Min.Z, bbox.Max.Z)) { }

        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid;
        public Point3d Center => Plane.PointAt(X.Mid, Y.Mid, Z.Mid);
        public BoundingBox BoundingBox => new BoundingBox(GetCorners());

        public Point3d[] GetCorners() => new[]
        {
            Plane.PointAt(X.T0, Y.T0, Z.T0), Plane.PointAt(X.T1, Y.T0, Z.T0), Plane.PointAt(X.T1, Y.T1, Z.T0), Plane.PointAt(X.T0, Y.T1, Z.T0),
            Plane.PointAt(X.T0, Y.T0, Z.T1), Plane.PointAt(X.T1, Y.T0, Z.T1), Plane.PointAt(X.T1, Y.T1, Z.T1), Plane.PointAt(X.T0, Y.T1, Z.T1)
        };

        /// <summary>Moves the box's plane and scales its intervals by the stretch of each axis.</summary>
        public bool Transform(Transform xform)
        {
            double sx = (xform * Plane.XAxis).Length, sy = (xform * Plane.YAxis).Length, sz = (xform * Plane.ZAxis).Length;
            Plane.Transform(xform);
            X = new Interval(X.T0 * sx, X.T1 * sx);
            Y = new Interval(Y.T0 * sy, Y.T1 * sy);
            Z = new Interval(Z.T0 * sz, Z.T1 * sz);
            return true;
        }
    }

    public struct Sphere
    {
        public Point3d Center;
        public double Radius;

        public Plane EquatorialPlane;

        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; EquatorialPlane = new Plane(center, Vector3d.ZAxis); }
        public Sphere(Plane equatorialPlane, double radius) { Center = equatorialPlane.Origin; Radius = radius; EquatorialPlane = equatorialPlane; }
        public bool IsValid => Radius > 0;
        public BoundingBox BoundingBox => new BoundingBox(Center - new Vector3d(Radius, Radius, Radius), Center + new Vector3d(Radius, Radius, Radius));

        public bool Rotate(double angleRadians, Vector3d axis)
        {
            EquatorialPlane.Transform(Transform.Rotation(angleRadians, axis, Center));
            return true;
        }

        /// <summary>A faceted Brep: one planar face for each quad of a 24 x 12 latitude/longitude mesh.</summary>
        public Brep ToBrep()
        {
            // This stub gives a faceted approximation built from mesh quads, unlike RhinoCommon,
            // whose Sphere.ToBrep returns a smooth spherical surface.
            var mesh = Mesh.CreateFromSphere(new Sphere(Center, Radius), 24, 12);
            mesh.Transform(Transform.PlaneToPlane(new Plane(Center, Vector3d.ZAxis), EquatorialPlane));
            var brep = new Brep();
            foreach (var f in mesh.Faces)
                brep.AddFace(new Polyline(new[] { f.A, f.B, f.C, f.D, f.A }.Select(i => (Point3d)mesh.Vertices[i])));
            return brep;
        }

        /// <summary>The parallel at a latitude: a circle in a plane parallel to the equator.</summary>
        public Circle LatitudeDegrees(double degrees)
        {
            double a = degrees * Math.PI / 180.0;
            var plane = EquatorialPlane;
            plane.Origin = plane.Origin + plane.ZAxis * (Radius * Math.Sin(a));
            return new Circle(plane, Radius * Math.Cos(a));
        }

        /// <summary>The meridian at a longitude: a great circle through both poles.</summary>
        public Circle LongitudeDegrees(double degrees)
        {
            double a = degrees * Math.PI / 180.0;
            var dir = EquatorialPlane.XAxis * Math.Cos(a) + EquatorialPlane.YAxis * Math.Sin(a);
            return new Circle(new Plane(EquatorialPlane.Origin, dir, EquatorialPlane.ZAxis), Radius);
        }
    }
}
