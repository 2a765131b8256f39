// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): hatches, annotations and text dots as document
// geometry, and the hatch patterns (read from real .pat files) and dimension styles of the document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Rhino.Geometry
{
    public class Hatch : GeometryBase
    {
        private Polyline _boundary;
        private List<Polyline> _holes = new List<Polyline>();

        public int PatternIndex { get; set; }
        public double PatternRotation { get; set; }
        public double PatternScale { get; set; } = 1;
        /// <summary>
        /// In this stub the boundaries are kept only as polylines, so an arc or NURBS boundary
        /// comes back as its sampled polyline. Rhino instead returns the loop curves themselves.
        /// </summary>
        public Curve[] Get3dCurves(bool outer) => outer ? new Curve[] { new PolylineCurve(_boundary) } : _holes.Select(h => (Curve)new PolylineCurve(h)).ToArray();

        /// <summary>One hatch for a closed planar boundary curve.</summary>
        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            if (curve == null || !curve.IsClosed || !curve.IsPlanar(Math.Max(tolerance, 1e-6))) return new Hatch[0];
            return new[] { new Hatch { _boundary = curve.ToPolyline(), PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale } };
        }

        /// <summary>One hatch for each closed planar curve that lies in no other; the curves inside it are its holes.</summary>
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            var loops = curves.Where(c => c != null && c.IsClosed && c.IsPlanar(Math.Max(tolerance, 1e-6))).ToList();
            bool Inside(Curve inner, Curve outer) => inner != outer && outer.TryGetPlane(out var plane) && outer.Contains(inner.PointAtStart, plane, tolerance) == PointContainment.Inside;
            return loops.Where(c => !loops.Any(o => Inside(c, o)))
                .Select(c => new Hatch
                {
                    _boundary = c.ToPolyline(), PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale,
                    _holes = loops.Where(h => Inside(h, c)).Select(h => h.ToPolyline()).ToList()
                }).ToArray();
        }

        public override BoundingBox GetBoundingBox(bool accurate) => _boundary.BoundingBox;

        public override bool Transform(Transform xform)
        {
            // In this stub only the outer boundary is moved and the hole polylines stay where they
            // were. Rhino transforms the whole hatch, holes included.
            _boundary.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate() => new Hatch { _boundary = _boundary.Duplicate(), _holes = _holes.Select(h => h.Duplicate()).ToList(), PatternIndex = PatternIndex, PatternRotation = PatternRotation, PatternScale = PatternScale };
    }

    public abstract class AnnotationBase : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";
        public double TextHeight { get; set; } = 1;
        public Guid DimensionStyleId { get; set; }

        public override bool Transform(Transform xform)
        {
            var p = Plane;
            p.Transform(xform);
            Plane = p;
            return true;
        }
    }

    /// <summary>A dimension between two points of its plane, its line through a third.</summary>
    public class LinearDimension : AnnotationBase
    {
        public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
        {
            Plane = dimensionPlane;
            ExtensionLine1End = extensionLine1End;
            ExtensionLine2End = extensionLine2End;
            DimensionLinePoint = pointOnDimensionLine;
        }

        public Point2d ExtensionLine1End { get; set; }
        public Point2d ExtensionLine2End { get; set; }
        public Point2d DimensionLinePoint { get; set; }
        public double NumericValue => ExtensionLine1End.DistanceTo(ExtensionLine2End);

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { ExtensionLine1End, ExtensionLine2End, DimensionLinePoint }.Select(p => Plane.PointAt(p.X, p.Y)));

        public override GeometryBase Duplicate() => new LinearDimension(Plane, ExtensionLine1End, ExtensionLine2End, DimensionLinePoint) { DimensionStyleId = DimensionStyleId, PlainText = PlainText, TextHeight = TextHeight };
    }

    public class TextEntity : AnnotationBase
    {
        /// <summary>
        /// This box is an estimate: it allows 0.6 text heights of width per character and one text
        /// height of height. Rhino measures the laid-out glyphs instead.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) =>
            new BoundingBox(new[] { Plane.Origin, Plane.PointAt(PlainText.Length * TextHeight * 0.6, TextHeight) });

        /// <summary>
        /// DimensionStyleId is not copied to the duplicate here. Rhino's duplicate keeps all of the
        /// annotation's properties.
        /// </summary>
        public override GeometryBase Duplicate() => new TextEntity { Plane = Plane, PlainText = PlainText, TextHeight = TextHeight };
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }

        public string Text { get; set; }
        public Point3d Point { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);

        public override bool Transform(Transform xform)
        {
            Point = xform * Point;
            return true;
        }

        public override GeometryBase Duplicate() => new TextDot(Text, Point);
    }
}

namespace Rhino.DocObjects
{
    public class HatchPattern
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Index { get; internal set; } = -1;
        internal List<double[]> Lines { get; } = new List<double[]>();

        private static HatchPattern Make(string name, params double[][] lines)
        {
            var p = new HatchPattern { Name = name, Description = name };
            p.Lines.AddRange(lines);
            return p;
        }

        /// <summary>Rhino's built-in patterns; lines are "angle, x-origin, y-origin, delta-x, delta-y[, dashes...]".</summary>
        public static class Defaults
        {
            public static HatchPattern Solid => Make("Solid");
            public static HatchPattern Hatch1 => Make("Hatch1", new[] { 0, 0, 0, 0, 0.125 });
            public static HatchPattern Hatch2 => Make("Hatch2", new[] { 0, 0, 0, 0, 0.25 }, new[] { 0, 0, 0.0625, 0, 0.25 });
            public static HatchPattern Hatch3 => Make("Hatch3", new[] { 0, 0, 0, 0, 0.25 }, new[] { 90, 0, 0, 0, 0.25 }, new[] { 45, 0, 0, 0, 0.176777 });
            public static HatchPattern Dash => Make("Dash", new[] { 0, 0, 0, 0.0625, 0.125, 0.125, -0.0625 });
            public static HatchPattern Grid => Make("Grid", new[] { 0, 0, 0, 0, 0.125 }, new[] { 90, 0, 0, 0, 0.125 });
            public static HatchPattern Grid60 => Make("Grid60", new[] { 0, 0, 0, 0, 0.125 }, new[] { 60, 0, 0, 0, 0.125 }, new[] { 120, 0, 0, 0, 0.125 });
            public static HatchPattern Plus => Make("Plus", new[] { 0, 0, 0, 0.25, 0.25, 0.125, -0.125 }, new[] { 90, 0.0625, -0.0625, 0.25, 0.25, 0.125, -0.125 });
            public static HatchPattern Squares => Make("Squares", new[] { 0, 0, 0, 0, 0.25, 0.125, -0.125 }, new[] { 90, 0, 0, 0, 0.25, 0.125, -0.125 });
        }

        /// <summary>Reads the patterns of an AutoCAD .pat file: "*NAME,description" headers, each followed by
        /// "angle, x-origin, y-origin, delta-x, delta-y[, dashes...]" lines; ';' starts a comment.</summary>
        public static HatchPattern[] ReadFromFile(string filename, bool quiet)
        {
            var patterns = new List<HatchPattern>();
            HatchPattern current = null;
            foreach (var raw in File.ReadAllLines(filename))
            {
                var line = raw.Trim();
                int comment = line.IndexOf(';');
                if (comment >= 0) line = line.Substring(0, comment).Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("*"))
                {
                    int comma = line.IndexOf(',');
                    current = new HatchPattern
                    {
                        Name = (comma < 0 ? line.Substring(1) : line.Substring(1, comma - 1)).Trim(),
                        Description = comma < 0 ? "" : line.Substring(comma + 1).Trim()
                    };
                    patterns.Add(current);
                    continue;
                }
                var numbers = line.Split(',').Select(n => double.TryParse(n.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (double?)d : null).ToList();
                if (current == null || numbers.Count < 5 || numbers.Any(n => n == null))
                {
                    if (!quiet) Console.Error.WriteLine("Bad hatch pattern line: " + raw);
                    return new HatchPattern[0];
                }
                current.Lines.Add(numbers.Select(n => n.Value).ToArray());
            }
            return patterns.Where(p => p.Lines.Count > 0).ToArray();
        }
    }

    public class DimensionStyle
    {
        public enum ArrowType { None = 0, UserBlock = 1, SolidTriangle = 2, Dot = 3, Tick = 4, ShortTriangle = 5, OpenArrow = 6, Rectangle = 7, LongTriangle = 8, LongerTriangle = 9 }
        public enum TextLocation { AboveDimLine = 0, InDimLine = 1, BelowDimLine = 2 }
        public enum ArrowFit { Auto = 0, ArrowsInside = 1, ArrowsOutside = 2 }

        public string Name { get; set; } = "Default";
        public int Index { get; internal set; }
        public Guid Id { get; } = Guid.NewGuid();
        public double DimensionScale { get; set; } = 1;
        public double TextHeight { get; set; } = 1;
        public TextLocation DimTextLocation { get; set; }
        public string Suffix { get; set; } = "";
        public double ArrowLength { get; set; } = 1;
        public ArrowType ArrowType1 { get; set; } = ArrowType.SolidTriangle;
        public ArrowType ArrowType2 { get; set; } = ArrowType.SolidTriangle;
        public ArrowType LeaderArrowType { get; set; } = ArrowType.SolidTriangle;
        public ArrowFit FitArrow { get; set; }
        public Guid LeaderArrowBlockId { get; set; }
        public Guid ArrowBlockId1 { get; set; }
        public Guid ArrowBlockId2 { get; set; }

        public DimensionStyle Duplicate() => (DimensionStyle)MemberwiseClone();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class HatchPatternTable
    {
        private readonly List<HatchPattern> _patterns = new List<HatchPattern>();

        public int Count => _patterns.Count(p => p != null);
        public HatchPattern this[int index] => index >= 0 && index < _patterns.Count ? _patterns[index] : null;

        public int Add(HatchPattern pattern)
        {
            if (pattern == null || FindName(pattern.Name) != null) return -1;
            pattern.Index = _patterns.Count;
            _patterns.Add(pattern);
            return pattern.Index;
        }

        public HatchPattern FindName(string name) => _patterns.FirstOrDefault(p => p != null && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Puts the pattern in place of the one at the index, which it keeps.</summary>
        public bool Modify(HatchPattern pattern, int hatchPatternIndex, bool quiet)
        {
            if (pattern == null || this[hatchPatternIndex] == null) return false;
            pattern.Index = hatchPatternIndex;
            _patterns[hatchPatternIndex] = pattern;
            return true;
        }

        public bool Delete(int index)
        {
            if (index < 0 || index >= _patterns.Count || _patterns[index] == null) return false;
            _patterns[index] = null;
            return true;
        }
    }

    /// <summary>The document's dimension styles; Current hands out a copy that Modify writes back.</summary>
    public class DimStyleTable
    {
        private readonly List<DimensionStyle> _styles = new List<DimensionStyle> { new DimensionStyle() };

        public int CurrentIndex { get; set; }
        public DimensionStyle Current => _styles[CurrentIndex].Duplicate();

        public bool SetCurrent(int index, bool quiet)
        {
            if (index < 0 || index >= _styles.Count) return false;
            CurrentIndex = index;
            return true;
        }
        public DimensionStyle this[int index] => _styles[index].Duplicate();

        public bool Modify(DimensionStyle newSettings, int dimstyleIndex, bool quiet)
        {
            if (dimstyleIndex < 0 || dimstyleIndex >= _styles.Count) return false;
            var copy = newSettings.Duplicate();
            copy.Index = dimstyleIndex;
            _styles[dimstyleIndex] = copy;
            return true;
        }
    }
}
