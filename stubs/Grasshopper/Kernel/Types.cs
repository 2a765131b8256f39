// Stand-in for Grasshopper's goo: the wrappers that carry values through parameters, with their casts.
using System;
using System.Drawing;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T m_value;

        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }

        public virtual T Value { get => m_value; set => m_value = value; }
        public virtual bool IsValid => m_value != null;
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public virtual object ScriptVariable() => m_value;

        /// <summary>
        /// In Grasshopper, each goo type overrides CastFrom with its own conversions. In this stub,
        /// every goo that does not override it shares this one generic path: unwrap to a plain
        /// value, take it if it is already a T, and otherwise try GH_Convert.TryConvert.
        /// </summary>
        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is GH_Goo<T>)) source = goo.ScriptVariable();
            if (source is GH_Goo<T> same) source = same.m_value;
            if (source is T value) { m_value = value; return true; }
            if (GH_Convert.TryConvert(source, out T converted)) { m_value = converted; return true; }
            return false;
        }

        public virtual bool CastTo<Q>(out Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            return GH_Convert.TryConvert(m_value, out target);
        }

        public override string ToString() => Convert.ToString(m_value, CultureInfo.InvariantCulture);
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean value";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A whole number";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override bool IsValid => !double.IsNaN(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }
        public override string TypeName => "Text";
        public override string TypeDescription => "A text string";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid() { }
        public GH_Guid(Guid value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Guid";
        public override string TypeDescription => "A globally unique identifier";
        public override IGH_Goo Duplicate() => new GH_Guid(m_value);
    }

    public class GH_Time : GH_Goo<DateTime>
    {
        public GH_Time() { }
        public GH_Time(DateTime value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Time";
        public override string TypeDescription => "A date and time";
        public override IGH_Goo Duplicate() => new GH_Time(m_value);
        public override string ToString() => m_value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => $"{m_value.A},{m_value.R},{m_value.G},{m_value.B}";
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { }
        public GH_Point(Point3d value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(xform * m_value, xform * m_value);
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Point(xform * m_value);
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => new GH_Point(xmorph.MorphPoint(m_value));
        public override string ToString() => "{" + m_value + "}";
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override IGH_Goo Duplicate() => new GH_Vector(m_value);
        public override string ToString() => "{" + m_value + "}";
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }
        public override string TypeName => m_value?.GetType().Name ?? "Null";
        public override string TypeDescription => "A wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override bool CastFrom(object source)
        {
            m_value = source is IGH_Goo goo ? goo.ScriptVariable() : source;
            return true;
        }
    }
}

namespace Grasshopper.Kernel
{
    using Grasshopper.Kernel.Types;

    /// <summary>Primary conversions keep the value's own type; secondary ones cast between types (a number to a domain).</summary>
    public enum GH_Conversion { Primary, Secondary, Both }

    public static class GH_Convert
    {
        public static bool ToDouble(object data, out double target, GH_Conversion type) => ConvertAs(data, out target, type);

        public static bool ToInterval(object data, ref Interval target, GH_Conversion type)
        {
            if (!ConvertAs(data, out Interval value, type)) return false;
            target = value;
            return true;
        }

        private static bool ConvertAs<Q>(object data, out Q target, GH_Conversion type)
        {
            var value = data is IGH_Goo goo ? goo.ScriptVariable() : data;
            if (type == GH_Conversion.Primary && !(value is Q)) { target = default; return false; }
            if (type == GH_Conversion.Secondary && value is Q) { target = default; return false; }
            return TryConvert(value, out target);
        }

        /// <summary>Wraps a plain value in the goo that carries it.</summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case bool b: return new GH_Boolean(b);
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case string s: return new GH_String(s);
                case DateTime t: return new GH_Time(t);
                case Guid g: return new GH_Guid(g);
                case Color c: return new GH_Colour(c);
                case Point3d p: return new GH_Point(p);
                case Vector3d v: return new GH_Vector(v);
                case Curve c: return new GH_Curve(c);
                case Mesh m: return new GH_Mesh(m);
                case Brep b: return new GH_Brep(b);
                case Line l: return new GH_Line(l);
                case Plane pl: return new GH_Plane(pl);
                case Circle ci: return new GH_Circle(ci);
                case Arc a: return new GH_Arc(a);
                case Rectangle3d r: return new GH_Rectangle(r);
                case Box bx: return new GH_Box(bx);
                case Interval iv: return new GH_Interval(iv);
                case Transform x: return new GH_Transform(x);
                case Polyline pl: return new GH_Curve(new PolylineCurve(pl));
                case Rhino.Geometry.Point pt: return new GH_Point(pt.Location);
                case GeometryBase g: return new GH_GeometryGoo(g);
                default: return new GH_ObjectWrapper(data);
            }
        }

        /// <summary>The conversions that Grasshopper makes between the common value types.</summary>
        public static bool TryConvert<Q>(object source, out Q target)
        {
            target = default;
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source == null) return false;
            if (source is Q q) { target = q; return true; }
            var to = typeof(Q);
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (to == typeof(string)) { target = (Q)(object)(ToGoo(source)?.ToString() ?? Convert.ToString(source, inv)); return true; }
                if (to == typeof(double) || to == typeof(float) || to == typeof(int) || to == typeof(long))
                {
                    double d;
                    if (source is string s) { if (!double.TryParse(s, NumberStyles.Float, inv, out d)) return false; }
                    else if (source is bool b) d = b ? 1 : 0;
                    else if (source is IConvertible) d = Convert.ToDouble(source, inv);
                    else return false;
                    if (to == typeof(int) || to == typeof(long)) d = Math.Round(d);
                    target = (Q)Convert.ChangeType(d, to, inv);
                    return true;
                }
                if (to == typeof(bool))
                {
                    if (source is string s)
                    {
                        s = s.Trim().ToLowerInvariant();
                        if (s == "true" || s == "yes" || s == "1") { target = (Q)(object)true; return true; }
                        if (s == "false" || s == "no" || s == "0") { target = (Q)(object)false; return true; }
                        return false;
                    }
                    if (source is IConvertible) { target = (Q)(object)(Convert.ToDouble(source, inv) != 0); return true; }
                    return false;
                }
                if (to == typeof(DateTime) && source is string ts && DateTime.TryParse(ts, inv, DateTimeStyles.None, out var time))
                {
                    target = (Q)(object)time;
                    return true;
                }
                if (to == typeof(Guid) && source is string gs) { if (!Guid.TryParse(gs, out var id)) return false; target = (Q)(object)id; return true; }
                if (to == typeof(Point3d) && source is Vector3d v) { target = (Q)(object)new Point3d(v); return true; }
                if (to == typeof(Point3d) && source is Rhino.Geometry.Point pt) { target = (Q)(object)pt.Location; return true; }
                if (typeof(Curve).IsAssignableFrom(to) || to == typeof(GeometryBase))
                {
                    var curve = ToCurve(source);
                    if (curve is Q qc) { target = qc; return true; }
                    if (to == typeof(GeometryBase) && source is Box gb) { target = (Q)(object)Brep.CreateFromBox(gb); return true; }
                    if (to == typeof(GeometryBase) && source is Point3d gp) { target = (Q)(object)new Rhino.Geometry.Point(gp); return true; }
                }
                if (to == typeof(Polyline) && ToCurve(source) is Curve pc && pc.TryGetPolyline(out var polyline)) { target = (Q)(object)polyline; return true; }
                if (to == typeof(Line) && source is LineCurve lc) { target = (Q)(object)lc.Line; return true; }
                if (to == typeof(Line) && source is PolylineCurve plc && plc.PointCount == 2) { target = (Q)(object)new Line(plc.Point(0), plc.Point(1)); return true; }
                if (to == typeof(Circle) && source is ArcCurve ac && ac.IsCompleteCircle) { target = (Q)(object)new Circle(ac.Arc.Plane, ac.Radius); return true; }
                if (to == typeof(Arc) && source is ArcCurve arc) { target = (Q)(object)arc.Arc; return true; }
                if (to == typeof(Brep) && source is Box box) { target = (Q)(object)Brep.CreateFromBox(box); return true; }
                if (to == typeof(Brep) && source is Curve closed && Brep.CreatePlanarBreps(closed, 1e-6) is Brep[] regions) { target = (Q)(object)regions[0]; return true; }
                if (to == typeof(Mesh) && (source as Brep ?? (source is Box meshBox ? Brep.CreateFromBox(meshBox) : null)) is Brep brep)
                {
                    var mesh = new Mesh();
                    mesh.Append(Mesh.CreateFromBrep(brep, MeshingParameters.Default));
                    target = (Q)(object)mesh;
                    return true;
                }
                if (to == typeof(Plane) && source is Point3d origin) { target = (Q)(object)new Plane(origin, Vector3d.ZAxis); return true; }
                if (to == typeof(Interval) && source is IConvertible && !(source is string)) { target = (Q)(object)new Interval(0, Convert.ToDouble(source, inv)); return true; }
                if (to == typeof(Vector3d) && source is Point3d p) { target = (Q)(object)new Vector3d(p); return true; }
            }
            catch (Exception) { }
            return false;
        }

        public static IGH_GeometricGoo ToGeometricGoo(object data) => ToGoo(data) as IGH_GeometricGoo;

        /// <summary>Carries document geometry that has no goo of its own (hatches, annotations, text dots).</summary>
        private class GH_GeometryGoo : GH_GeometryBaseGoo<GeometryBase>
        {
            public GH_GeometryGoo(GeometryBase geometry) : base(geometry) { }
            protected override GH_GeometryBaseGoo<GeometryBase> Wrap(GeometryBase value) => new GH_GeometryGoo(value);
            public override string TypeName => m_value?.GetType().Name ?? "Geometry";
            public override string TypeDescription => "Rhino geometry";
        }

        private static Curve ToCurve(object source)
        {
            switch (source)
            {
                case Curve c: return c;
                case Line l: return new LineCurve(l);
                case Polyline p: return new PolylineCurve(p);
                case Circle c: return new ArcCurve(c);
                case Arc a: return new ArcCurve(a);
                case Rectangle3d r: return r.ToNurbsCurve();
                default: return null;
            }
        }

        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);
        public static System.Drawing.Point ToPoint(PointF point) => System.Drawing.Point.Round(point);
    }
}
