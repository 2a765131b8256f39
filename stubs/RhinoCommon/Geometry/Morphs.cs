// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): Rhino.Geometry.Morphs, the space morphs, each moving points for real.
using System;

namespace Rhino.Geometry.Morphs
{
    /// <summary>Rotates points about an axis by an angle growing from 0 at the axis start to the full angle at its end.</summary>
    public class TwistSpaceMorph : SpaceMorph
    {
        public Line TwistAxis { get; set; }
        public double TwistAngleRadians { get; set; }
        public bool InfiniteTwist { get; set; }

        public override Point3d MorphPoint(Point3d point)
        {
            double t = TwistAxis.ClosestParameter(point);
            if (!InfiniteTwist) t = Math.Max(0, Math.Min(1, t));
            return Transform.Rotation(TwistAngleRadians * t, TwistAxis.Direction, TwistAxis.From) * point;
        }
    }

    /// <summary>Stretches the region between the axis ends to a new length; points past the end move along.</summary>
    public class StretchSpaceMorph : SpaceMorph
    {
        private readonly Point3d _start;
        private readonly Vector3d _dir;
        private readonly double _oldLength, _newLength;

        public StretchSpaceMorph(Point3d start, Point3d end, double length)
        {
            _start = start;
            _dir = end - start;
            _oldLength = _dir.Length;
            _dir.Unitize();
            _newLength = length;
        }

        public bool IsValid => _oldLength > 0 && _newLength > 0;

        public override Point3d MorphPoint(Point3d point)
        {
            double d = (point - _start) * _dir;
            if (d <= 0) return point;
            double moved = d <= _oldLength ? d * _newLength / _oldLength : d + _newLength - _oldLength;
            return point + _dir * (moved - d);
        }
    }

    /// <summary>Bends the spine into a circular arc of the given angle, toward the given point.</summary>
    public class BendSpaceMorph : SpaceMorph
    {
        private readonly Plane _frame;
        private readonly double _length, _angle;
        private readonly bool _straight, _symmetric;

        public BendSpaceMorph(Point3d start, Point3d end, Point3d point, double angle, bool straight, bool symmetric)
        {
            var x = end - start;
            _length = x.Length;
            x.Unitize();
            var y = (point - start) - x * ((point - start) * x);
            _frame = new Plane(start, x, y);
            _angle = angle;
            _straight = straight;
            _symmetric = symmetric;
        }

        public bool IsValid => _length > 0 && _angle != 0 && _frame.IsValid;

        public override Point3d MorphPoint(Point3d point)
        {
            _frame.ClosestParameter(point, out double x, out double y);
            double z = _frame.DistanceTo(point);
            if (x < 0 && !_symmetric) return point;
            double sign = x < 0 ? -1 : 1;
            double ax = Math.Abs(x);
            double radius = _length / _angle;
            double along = _straight ? Math.Min(ax, _length) : ax;
            double theta = along / radius;
            double r = radius - y;
            double nx = r * Math.Sin(theta), ny = radius - r * Math.Cos(theta);
            if (_straight && ax > _length)
            {
                nx += Math.Cos(theta) * (ax - _length);
                ny += Math.Sin(theta) * (ax - _length);
            }
            return _frame.PointAt(sign * nx, ny, z);
        }
    }

    /// <summary>Moves points from a frame along the base curve to the frame at the same length along the target curve.</summary>
    public class FlowSpaceMorph : SpaceMorph
    {
        private readonly Curve _base, _target;
        private readonly double _ratio;

        public FlowSpaceMorph(Curve curve0, Curve curve1, bool reverseCurve0, bool reverseCurve1, bool preventStretching)
        {
            _base = curve0.DuplicateCurve();
            _target = curve1.DuplicateCurve();
            if (reverseCurve0) _base.Reverse();
            if (reverseCurve1) _target.Reverse();
            _ratio = preventStretching ? 1 : _target.GetLength() / _base.GetLength();
        }

        public bool IsValid => _base.GetLength() > 0 && _target.GetLength() > 0;

        private static Plane Frame(Curve curve, double t)
        {
            var x = curve.TangentAt(t);
            var y = Vector3d.CrossProduct(Vector3d.ZAxis, x);
            if (y.Length < 1e-9) y = Vector3d.CrossProduct(Vector3d.XAxis, x);
            return new Plane(curve.PointAt(t), x, y);
        }

        public override Point3d MorphPoint(Point3d point)
        {
            _base.ClosestPoint(point, out double t);
            var from = Frame(_base, t);
            double length = LengthAt(_base, t);
            var to = Frame(_target, _target.ParameterAtLength(length * _ratio));
            from.ClosestParameter(point, out double u, out double v);
            return to.PointAt(u, v, from.DistanceTo(point));
        }

        private static double LengthAt(Curve curve, double t)
        {
            var start = curve.Domain.T0;
            var pts = new Polyline();
            for (int i = 0; i <= 64; i++) pts.Add(curve.PointAt(start + (t - start) * i / 64.0));
            return pts.Length;
        }
    }

    /// <summary>Rotates points about the plane's normal: the full angle inside the first radius, falling to none at the second.</summary>
    public class MaelstromSpaceMorph : SpaceMorph
    {
        private readonly Plane _plane;
        private readonly double _radius0, _radius1, _angle;

        public MaelstromSpaceMorph(Plane plane, double radius0, double radius1, double angle)
        {
            _plane = plane;
            _radius0 = radius0;
            _radius1 = radius1;
            _angle = angle;
        }

        public bool IsValid => _plane.IsValid && _radius0 != _radius1 && _radius0 >= 0 && _radius1 >= 0;

        public override Point3d MorphPoint(Point3d point)
        {
            _plane.ClosestParameter(point, out double u, out double v);
            double r = Math.Sqrt(u * u + v * v);
            double f = Math.Max(0, Math.Min(1, (r - _radius0) / (_radius1 - _radius0)));
            return Transform.Rotation(_angle * (1 - f), _plane.ZAxis, _plane.Origin) * point;
        }
    }
}
