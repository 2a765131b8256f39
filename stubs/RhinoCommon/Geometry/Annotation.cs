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

        public int PatternIndex { get; set; }
        public double PatternRotation { get; set; }
        public double PatternScale { get; set; } = 1;
        public Curve[] Get3dCurves(bool outer) => outer ? new Curve[] { new PolylineCurve(_boundary) } : new Curve[0];

        /// <summary>One hatch for a closed planar boundary curve.</summary>
        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            if (curve == null || !curve.IsClosed || !curve.IsPlanar(Math.Max(tolerance, 1e-6))) return new Hatch[0];
            return new[] { new Hatch { _boundary = curve.ToPolyline(), PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale } };
        }

        public override BoundingBox GetBoundingBox(bool accurate) => _boundary.BoundingBox;

        public override bool Transform(Transform xform)
        {
            _boundary.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate() => new Hatch { _boundary = _boundary.Duplicate(), PatternIndex = PatternIndex, PatternRotation = PatternRotation, PatternScale = PatternScale };
    }

    public abstract class AnnotationBase : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";
        public double TextHeight { get; set; } = 1;
    }

    public class TextEntity : AnnotationBase
    {
        public override BoundingBox GetBoundingBox(bool accurate) =>
            new BoundingBox(new[] { Plane.Origin, Plane.PointAt(PlainText.Length * TextHeight * 0.6, TextHeight) });

        public override bool Transform(Transform xform)
        {
            var p = Plane;
            p.Transform(xform);
            Plane = p;
            return true;
        }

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

        public int Add(HatchPattern pattern)
        {
            if (pattern == null || FindName(pattern.Name) != null) return -1;
            pattern.Index = _patterns.Count;
            _patterns.Add(pattern);
            return pattern.Index;
        }

        public HatchPattern FindName(string name) => _patterns.FirstOrDefault(p => p != null && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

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
