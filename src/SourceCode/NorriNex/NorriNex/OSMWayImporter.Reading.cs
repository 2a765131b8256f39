/*
 * Turns an OSM XML file into Grasshopper geometry. SolveInstance reads the inputs, decides whether
 * the cached geometry is stale, and only then calls ReadOsmFile, which parses nodes and ways,
 * projects them into one UTM coordinate system and refills the shared cache fields. Each solve
 * then builds outputs from those caches: it can drop buildings outside the bounds rectangle, clip
 * road and other polylines through TrimToRegion and Clip, and shift everything so the bounds
 * centre sits at the world origin. Output curves pass through Moved, which transforms a duplicate,
 * so the cached curves stay in UTM coordinates.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NorriNex
{
    public partial class OSMImporter
    {
        /// <summary>
        /// Inputs used by the last read attempt, compared with the current inputs to decide whether
        /// the file must be read again.
        /// </summary>
        private double _lastLat, _lastLon;
        private bool _lastHasLatLon;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = null;
            double lat = 0, lon = 0;
            bool center = false, trim = false, show = false, run = false;
            double fallbackHeight = 5.0, heightPerLevel = 3.0;

            DA.GetData(0, ref path);
            // The non-short-circuit & makes both GetData calls run; hasLatLon is true only when
            // both latitude and longitude were supplied.
            bool hasLatLon = DA.GetData(1, ref lat) & DA.GetData(2, ref lon);
            DA.GetData(3, ref center);
            DA.GetData(4, ref fallbackHeight);
            DA.GetData(5, ref heightPerLevel);
            DA.GetData(6, ref trim);
            DA.GetData(7, ref show);
            DA.GetData(8, ref run);

            _showInBackground = show;

            if (run)
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please provide a valid path to an .osm file.");
                    _lastRunState = run;
                    return;
                }

                DateTime writeTime = File.GetLastWriteTimeUtc(path);
                // Only inputs that change parsing or projection are compared; center and trim are
                // applied to the cached data on every solve. A false-to-true switch of run also
                // forces a read.
                bool changed = !_lastRunState || path != _lastFilePath || writeTime != _lastFileWriteTime
                    || fallbackHeight != _lastFallbackHeight || heightPerLevel != _lastHeightPerLevel
                    || hasLatLon != _lastHasLatLon || lat != _lastLat || lon != _lastLon;
                // A null cache, as left by a failed read, also forces a new read.
                if (changed || _cachedBuildingsUTM == null)
                {
                    try
                    {
                        ReadOsmFile(path, hasLatLon, lat, lon, fallbackHeight, heightPerLevel);
                    }
                    catch (Exception ex)
                    {
                        // Clearing the building cache makes the null check further down stop all
                        // output for this failed file.
                        _cachedBuildingsUTM = null;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to read the OSM file: " + ex.Message);
                    }
                    // The last-used inputs are stored even after a failure, so the same failing
                    // inputs are retried only because the cache is null.
                    _lastFilePath = path;
                    _lastFileWriteTime = writeTime;
                    _lastFallbackHeight = fallbackHeight;
                    _lastHeightPerLevel = heightPerLevel;
                    _lastHasLatLon = hasLatLon;
                    _lastLat = lat;
                    _lastLon = lon;
                    UpdateTraceImage();
                }
            }
            _lastRunState = run;

            // A toggle of the background option refreshes the trace image even when nothing is
            // read again.
            if (show != _lastShowInBackgroundState)
            {
                UpdateTraceImage();
                _lastShowInBackgroundState = show;
            }

            if (_cachedBuildingsUTM == null)
            {
                // While running, the message is left empty so any warning or error stands alone;
                // otherwise it shows Idle.
                Message = run ? "" : "Idle";
                return;
            }

            // Centering moves the bounds centre to the origin, so a centre at (500100, 4649950)
            // gives a translation of (-500100, -4649950).
            var xform = center ? Transform.Translation(Point3d.Origin - _cachedBoundsUTM.Center) : Transform.Identity;
            var region = _cachedBoundsUTM;
            var buildings = new List<Curve>();
            var heights = new List<double>();
            for (int i = 0; i < _cachedBuildingsUTM.Count; i++)
            {
                // Buildings are filtered by their bounding-box centre, not clipped; the height at
                // the same index is kept or dropped with each one so both lists stay aligned.
                if (trim && !region.BoundingBox.Contains(_cachedBuildingsUTM[i].GetBoundingBox(true).Center)) continue;
                buildings.Add(_cachedBuildingsUTM[i]);
                heights.Add(_cachedBuildingHeights[i]);
            }
            var highways = trim ? _cachedHighwaysUTM.SelectMany(c => TrimToRegion(c, region)).ToList() : _cachedHighwaysUTM;
            var others = trim ? _cachedOtherWaysUTM.SelectMany(c => TrimToRegion(c, region)).ToList() : _cachedOtherWaysUTM;
            // Rectangle3d is a struct, so this moves only the local copy, and it happens after
            // trimming so clipping uses UTM coordinates.
            region.Transform(xform);

            DA.SetDataList(0, buildings.Select(c => Moved(c, xform)));
            DA.SetDataList(1, heights);
            DA.SetDataList(2, highways.Select(c => Moved(c, xform)));
            DA.SetDataList(3, others.Select(c => Moved(c, xform)));
            DA.SetData(4, region);
            DA.SetData(5, _cachedCoordinateSystem);
            DA.SetData(6, xform);
            DA.SetData(7, _cachedOriginUtmPoint);
            Message = $"{buildings.Count} buildings";
        }

        /// <summary>Reads nodes and ways, projects them to the UTM zone of the origin and fills the caches.</summary>
        private void ReadOsmFile(string path, bool hasLatLon, double lat, double lon, double fallbackHeight, double heightPerLevel)
        {
            // Invariant culture keeps the decimal point readable on any system locale; a missing
            // or malformed attribute throws, and SolveInstance reports the exception.
            var osm = XDocument.Load(path).Root;
            double Attr(XElement e, string name) => double.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture);

            // Nodes are keyed by id, a repeated id keeps the later coordinates, and nodes lacking
            // lat or lon are skipped.
            var nodes = new Dictionary<string, (double lat, double lon)>();
            foreach (var n in osm.Elements("node"))
                if (n.Attribute("lat") != null && n.Attribute("lon") != null)
                    nodes[(string)n.Attribute("id")] = (Attr(n, "lat"), Attr(n, "lon"));

            double south, west, north, east;
            var bounds = osm.Element("bounds");
            // A bounds element overrides the Latitude and Longitude inputs: minlat 40.0 and maxlat
            // 40.2 put the origin at latitude 40.1.
            if (bounds != null)
            {
                south = Attr(bounds, "minlat"); west = Attr(bounds, "minlon"); north = Attr(bounds, "maxlat"); east = Attr(bounds, "maxlon");
                lat = (south + north) / 2.0;
                lon = (west + east) / 2.0;
            }
            else if (hasLatLon && nodes.Count > 0)
            {
                // Without bounds, the extent comes from all nodes while the origin stays at the
                // supplied latitude and longitude.
                south = nodes.Values.Min(v => v.lat); north = nodes.Values.Max(v => v.lat);
                west = nodes.Values.Min(v => v.lon); east = nodes.Values.Max(v => v.lon);
            }
            else
            {
                throw new InvalidDataException(nodes.Count == 0 ? "the file holds no nodes." : "it has no <bounds>; supply Latitude and Longitude.");
            }

            // The zone comes from the origin longitude and the hemisphere from the latitude sign;
            // every point in the file is projected into this single zone.
            _cachedCoordinateSystem = CreateUtmWkt(GeoUtils.UtmZone(lon), lat >= 0);
            var toUtm = GeoUtils.FromWgs84(_cachedCoordinateSystem);
            Point3d Project(double la, double lo)
            {
                // Longitude goes first, then latitude, and every projected point lies at Z = 0.
                double[] xy = toUtm.Transform(new[] { lo, la });
                return new Point3d(xy[0], xy[1], 0);
            }

            _cachedOriginUtmPoint = Project(lat, lon);
            // The bounds rectangle spans the projected south-west and north-east corners.
            _cachedBoundsUTM = new Rectangle3d(Plane.WorldXY, Project(south, west), Project(north, east));
            _cachedBuildingsUTM = new List<Curve>();
            _cachedBuildingHeights = new List<double>();
            _cachedHighwaysUTM = new List<Curve>();
            _cachedOtherWaysUTM = new List<Curve>();
            _imageFilePath = Path.ChangeExtension(path, ".png");

            foreach (var way in osm.Elements("way"))
            {
                // References to unknown nodes are dropped silently, and a way with fewer than two
                // resolved points is skipped.
                var points = way.Elements("nd").Select(nd => (string)nd.Attribute("ref")).Where(nodes.ContainsKey)
                    .Select(id => Project(nodes[id].lat, nodes[id].lon)).ToList();
                if (points.Count < 2) continue;
                // A repeated tag key keeps its first value.
                var tags = way.Elements("tag").GroupBy(t => (string)t.Attribute("k")).ToDictionary(g => g.Key, g => (string)g.First().Attribute("v"));

                // A building tag takes precedence over highway when a way has both.
                if (tags.ContainsKey("building"))
                {
                    if (points.Count < 3) continue;
                    // The ring is closed by repeating the first point when the ends are more than
                    // 1e-9 apart.
                    if (points[0].DistanceTo(points[points.Count - 1]) > 1e-9) points.Add(points[0]);
                    // A height tag is tried first; only when that leaves height null does
                    // building:levels count, scaled by heightPerLevel, so 4 levels at 3.0 give 12,
                    // and any remaining null falls back to fallbackHeight.
                    double? height = tags.TryGetValue("height", out string h) ? ParseHeightValue(h) : null;
                    if (height == null && tags.TryGetValue("building:levels", out string levels))
                        height = ParseHeightValue(levels) * heightPerLevel;
                    _cachedBuildingsUTM.Add(new PolylineCurve(points));
                    _cachedBuildingHeights.Add(height ?? fallbackHeight);
                }
                else if (tags.ContainsKey("highway"))
                    _cachedHighwaysUTM.Add(new PolylineCurve(points));
                else
                    _cachedOtherWaysUTM.Add(new PolylineCurve(points));
            }
        }

        private static Curve Moved(Curve curve, Transform xform)
        {
            // Transforming a duplicate leaves the cached UTM curve unchanged for the next solve.
            var copy = curve.DuplicateCurve();
            copy.Transform(xform);
            return copy;
        }

        /// <summary>The pieces of a polyline that lie inside the region (each segment clipped to the rectangle).</summary>
        private static IEnumerable<Curve> TrimToRegion(Curve curve, Rectangle3d region)
        {
            var box = region.BoundingBox;
            // A curve that is not a polyline yields no pieces.
            if (!curve.TryGetPolyline(out Polyline pl)) yield break;
            var piece = new List<Point3d>();
            for (int i = 0; i + 1 < pl.Count; i++)
            {
                Point3d a = pl[i], b = pl[i + 1];
                double t0 = 0, t1 = 1;
                // These four tests cover the left, right, bottom and top sides in X and Y only,
                // narrowing [t0, t1] to the visible span of segment a-b.
                bool visible = Clip(b.X - a.X, box.Min.X - a.X, ref t0, ref t1) && Clip(a.X - b.X, a.X - box.Max.X, ref t0, ref t1)
                    && Clip(b.Y - a.Y, box.Min.Y - a.Y, ref t0, ref t1) && Clip(a.Y - b.Y, a.Y - box.Max.Y, ref t0, ref t1);
                if (!visible)
                {
                    // A hidden segment ends the current piece and emits it if it holds at least
                    // two points.
                    if (piece.Count > 1) yield return new PolylineCurve(piece);
                    piece = new List<Point3d>();
                    continue;
                }
                // Example: a = (0,0), b = (10,0) and a box from x = 2 to 8 give t0 = 0.2 and t1 =
                // 0.8, so the piece runs from (2,0) to (8,0).
                Point3d start = a + (b - a) * t0, end = a + (b - a) * t1;
                // A new piece starts when this segment's clipped start does not meet the previous
                // end, which happens when the line left the box and came back in.
                if (piece.Count == 0 || piece[piece.Count - 1].DistanceTo(start) > 1e-9)
                {
                    if (piece.Count > 1) yield return new PolylineCurve(piece);
                    piece = new List<Point3d> { start };
                }
                piece.Add(end);
            }
            // Emits the last open piece after the loop.
            if (piece.Count > 1) yield return new PolylineCurve(piece);
        }

        // One Liang-Barsky boundary test: narrows [t0, t1] to the side of the boundary inside the box.
        private static bool Clip(double p, double q, ref double t0, ref double t1)
        {
            // A segment parallel to this boundary is kept only if it lies on the inner side (q <=
            // 0).
            if (Math.Abs(p) < 1e-15) return q <= 0;
            double r = q / p;
            // For p > 0 the segment enters across this boundary, so r raises t0 and the segment is
            // rejected when it would enter after t1; for p < 0 it leaves, so r lowers t1 and the
            // segment is rejected when it would leave before t0.
            if (p > 0) { if (r > t1) return false; if (r > t0) t0 = r; }
            else { if (r < t0) return false; if (r < t1) t1 = r; }
            return true;
        }
    }
}
