/*
 * Turns Rhino points and curves lying inside a boundary's bounding box into the text lines of an
 * AutoCAD .PAT hatch pattern, with that box, scaled, as the repeating tile. GetPatternLines breaks
 * each curve into straight segments and measures them from the tile's lower-left corner. It uses
 * ApproximateFraction to snap each segment's slope to a small whole-tile ratio, so every pattern
 * line lands back on itself after a whole number of tiles. The remaining helpers supply the unit
 * tag, a cleaned pattern name and a representative point for callers.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;

namespace NorriNex
{
    public static class HatchPatternUtils
    {
        /// <summary>
        /// Clean Farey fraction approximation.
        /// </summary>
        public static (int num, int den) ApproximateFraction(double val, int maxDen = 12)
        {
            // Zero returns 0/1 at once; the sign is set aside and restored, so the search below
            // only sees positive values.
            if (val == 0) return (0, 1);
            int sign = val < 0 ? -1 : 1;
            val = Math.Abs(val);
            // Values above 1 are approximated through their reciprocal, then numerator and
            // denominator are swapped, e.g. 2 gives 1/2 and returns (2, 1).
            if (val > 1)
            {
                var (inv_num, inv_den) = ApproximateFraction(1.0 / val, maxDen);
                return (sign * inv_den, inv_num);
            }
            // Stern–Brocot search: l/r starts at 0/1 and p/q at 1/0, and the mediant of the two is
            // tested each round. For 0.5, the first mediant is 1/1, so p/q becomes 1/1, and the
            // next mediant, 1/2, matches exactly.
            int l = 0, r = 1, p = 1, q = 0;
            while (true)
            {
                int mid = l + p;
                int den = r + q;
                // Once the next denominator would exceed maxDen, the nearer of the two bounds is
                // returned.
                if (den > maxDen)
                {
                    double diffL = Math.Abs(val - (double)l / r);
                    double diffR = Math.Abs(val - (double)p / q);
                    return diffL < diffR ? (sign * l, r) : (sign * p, q);
                }
                double midVal = (double)mid / den;
                if (Math.Abs(val - midVal) < 1e-12) return (sign * mid, den);
                if (val < midVal) { p = mid; q = den; }
                else { l = mid; r = den; }
            }
        }

        /// <summary>
        /// Converts curves, polylines, and points into AutoCAD .PAT pattern lines.
        /// </summary>
        public static List<string> GetPatternLines(List<object> objects, Rhino.Geometry.Curve boundary, string cleanName, string description, string unitStr, double scale = 1.0, double patScaleInfo = 1.0)
        {
            var patLines = new List<string>();
            // Without an active document the tolerance falls back to 0.001.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            var bbox = boundary.GetBoundingBox(true);
            Point3d bMin = bbox.Min;
            Point3d bMax = bbox.Max;

            double tileW = (bMax.X - bMin.X) * scale;
            double tileH = (bMax.Y - bMin.Y) * scale;

            // A degenerate tile yields an empty list, with no header lines.
            if (tileW <= tol || tileH <= tol) return patLines;

            // The header needs a description, so the name is reused when none is given.
            string finalDesc = string.IsNullOrWhiteSpace(description) ? cleanName : description;
            patLines.Add($"*{cleanName},{finalDesc}");
            patLines.Add($";%UNITS={unitStr}");
            patLines.Add($";%SCALE={patScaleInfo:F5}");

            foreach (var obj in objects)
            {
                if (obj is Point3d pt)
                {
                    if (pt.X < bMin.X - tol || pt.X > bMax.X + tol || pt.Y < bMin.Y - tol || pt.Y > bMax.Y + tol) continue;
                    
                    double dsX = (pt.X - bMin.X) * scale;
                    double dsY = (pt.Y - bMin.Y) * scale;

                    // Each point becomes a line at angle 0 with a zero-length dash followed by a
                    // gap of tileW, and lines spaced tileH apart, which gives one dot per tile.
                    patLines.Add($"0.00000,{dsX:F5},{dsY:F5},0.00000,{tileH:F5},0.00000,{-tileW:F5}");
                    continue;
                }

                Curve? curve = obj as Curve;
                if (curve == null) continue;

                var sourcePoints = new List<Point3d>();
                // Polylines keep their vertices. Other curves are flattened with a 0.4 radian
                // angle tolerance, or split into 16 equal parameter spans if that fails.
                if (curve.TryGetPolyline(out Polyline polyline))
                {
                    sourcePoints.AddRange(polyline);
                }
                else if (curve.IsLinear(tol))
                {
                    sourcePoints.Add(curve.PointAtStart);
                    sourcePoints.Add(curve.PointAtEnd);
                }
                else
                {
                    var polyCrv = curve.ToPolyline(0, 0.4, 0, 0);
                    if (polyCrv != null)
                    {
                        for (int i = 0; i < polyCrv.PointCount; i++) sourcePoints.Add(polyCrv.Point(i));
                    }
                    else
                    {
                        var parts = curve.DivideByCount(16, true);
                        if (parts != null)
                        {
                            foreach (var t in parts) sourcePoints.Add(curve.PointAt(t));
                        }
                    }
                }

                if (sourcePoints.Count < 2) continue;

                for (int i = 0; i < sourcePoints.Count - 1; i++)
                {
                    // Only each segment's start point is tested against the padded box; the end
                    // point may lie outside it.
                    if (sourcePoints[i].X < bMin.X - tol || sourcePoints[i].X > bMax.X + tol || sourcePoints[i].Y < bMin.Y - tol || sourcePoints[i].Y > bMax.Y + tol) continue;

                    double x1 = (sourcePoints[i].X - bMin.X) * scale;
                    double y1 = (sourcePoints[i].Y - bMin.Y) * scale;
                    double x2 = (sourcePoints[i + 1].X - bMin.X) * scale;
                    double y2 = (sourcePoints[i + 1].Y - bMin.Y) * scale;

                    double dx = x2 - x1;
                    double dy = y2 - y1;
                    double segLen = Math.Sqrt(dx*dx + dy*dy);
                    if (segLen < 1e-6) continue;

                    double rawAngle = Math.Atan2(dy, dx);
                    // Dividing by tile size gives the segment's extent in tiles, so the slope
                    // ratio is measured in tile units.
                    double dxNorm = dx / tileW;
                    double dyNorm = dy / tileH;

                    int numN, numM;
                    double normAngle;

                    // Near-vertical and near-horizontal segments skip the fraction search and
                    // repeat after one tile in Y or X.
                    if (Math.Abs(dxNorm) < 1e-6) 
                    { 
                        numN = 0; numM = 1; 
                        normAngle = dy > 0 ? Math.PI/2 : -Math.PI/2; 
                    }
                    else if (Math.Abs(dyNorm) < 1e-6) 
                    { 
                        numN = 1; numM = 0; 
                        normAngle = dx > 0 ? 0.0 : Math.PI; 
                    }
                    else
                    {
                        // The fraction is dy/dx in tiles, so its denominator becomes the X tile
                        // count and its numerator the Y count. With a 10×10 tile and a segment
                        // with dx=5, dy=10, the ratio is 2, which gives numN=1 and numM=2.
                        var (numNVal, numMVal) = ApproximateFraction(Math.Abs(dyNorm / dxNorm), 12);
                        numN = dx > 0 ? numMVal : -numMVal;
                        numM = dy > 0 ? numNVal : -numNVal;
                        // The angle is rebuilt from the snapped ratio rather than rawAngle, so the
                        // line meets a tile corner exactly.
                        normAngle = Math.Atan2(numM * tileH, numN * tileW);
                    }

                    int offsetX = Math.Abs(numN);
                    int offsetY = Math.Abs(numM);

                    double patAngleDeg = (normAngle * 180.0 / Math.PI) % 360.0;
                    if (patAngleDeg < 0) patAngleDeg += 360.0;

                    // stepSq is the length of one full repeat along the line. In the example it is
                    // sqrt(10²+20²) ≈ 22.36.
                    double stepSq = Math.Sqrt(Math.Pow(numN * tileW, 2) + Math.Pow(numM * tileH, 2));

                    // The line family is shifted along whichever tile axis it crosses fewer times.
                    // One copy is emitted per tile crossed on that axis.
                    if (offsetX > 0 && (offsetY == 0 || offsetX <= offsetY))
                    {
                        // The offset (0, tileH) is expressed in the line's own frame: along the
                        // line it is tileH·sin, and across the line it is tileH·cos.
                        double stepDeltaX_Y = tileH * Math.Sin(normAngle);
                        double stepDeltaY_Y = tileH * Math.Cos(normAngle);

                        for (int k = 0; k < offsetX; k++)
                        {
                            double startX = x1 + k * tileW;
                            double startY = y1;

                            // The segment is drawn as a dash, followed by a gap of the rest of the
                            // repeat. In the example that is 11.18 drawn and 11.18 gap. A segment
                            // that fills the whole repeat is written as a continuous line.
                            double dash = Math.Max(0.0, stepSq - segLen);
                            if (dash < 1e-6)
                                patLines.Add($"{patAngleDeg:F5},{startX:F5},{startY:F5},{stepDeltaX_Y:F5},{stepDeltaY_Y:F5}");
                            else
                                patLines.Add($"{patAngleDeg:F5},{startX:F5},{startY:F5},{stepDeltaX_Y:F5},{stepDeltaY_Y:F5},{segLen:F5},{-dash:F5}");
                        }
                    }
                    else
                    {
                        // The offset (tileW, 0) is expressed in the line's frame: along the line
                        // it is tileW·cos, and across the line it is −tileW·sin.
                        double stepDelta_X = tileW * Math.Cos(normAngle);
                        double stepDelta_X_Y = -tileW * Math.Sin(normAngle);

                        for (int k = 0; k < offsetY; k++)
                        {
                            double startX = x1;
                            double startY = y1 + k * tileH;

                            double dash = Math.Max(0.0, stepSq - segLen);
                            if (dash < 1e-6)
                                patLines.Add($"{patAngleDeg:F5},{startX:F5},{startY:F5},{stepDelta_X:F5},{stepDelta_X_Y:F5}");
                            else
                                patLines.Add($"{patAngleDeg:F5},{startX:F5},{startY:F5},{stepDelta_X:F5},{stepDelta_X_Y:F5},{segLen:F5},{-dash:F5}");
                        }
                    }
                }
            }
            return patLines;
        }

        public static string GetUnitString()
        {
            var doc = RhinoDoc.ActiveDoc;
            // Inch and foot models both report INCH; every other unit system, and no document,
            // reports MM.
            if (doc != null && doc.ModelUnitSystem == UnitSystem.Inches)
                return "INCH";
            if (doc != null && doc.ModelUnitSystem == UnitSystem.Feet) 
                return "INCH";
            return "MM";
        }

        public static string CleanPatternName(string raw, string fallback = "CustomHatch")
        {
            if (string.IsNullOrWhiteSpace(raw)) return fallback;
            // These characters and spaces are stripped. If nothing is left, the fallback name is
            // used.
            string invalidChars = "<>:\"/\\|?* ";
            foreach (char c in invalidChars) 
                raw = raw.Replace(c.ToString(), "");
            return string.IsNullOrWhiteSpace(raw) ? fallback : raw;
        }

        public static Point3d GetMidPoint(object obj)
        {
            // Curves use the middle of their parameter domain, which need not be the middle of
            // their length. Unrecognised objects give Point3d.Unset.
            if (obj is Curve crv) return crv.PointAt(crv.Domain.Mid);
            if (obj is Point3d pt) return pt;
            if (obj is Point p) return p.Location;
            return Point3d.Unset;
        }
    }
}
