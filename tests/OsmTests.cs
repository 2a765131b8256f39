/*
 * Imports a small OSM file and checks the buildings, heights, ways, projected origin and region.
 * It also checks centring and trimming, the fall back to Lat and Lon when the file lacks bounds,
 * and the trace image shown in the active viewport.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class OsmTests
    {
        /// <summary>
        /// Reads the viewport's private _traceImage field through reflection, so the test can see
        /// which image file, if any, the importer set.
        /// </summary>
        private static string TraceImage() =>
            (string)typeof(Rhino.Display.RhinoViewport).GetField("_traceImage", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport);

        [Fact]
        public void OsmImporterReadsBuildingsHeightsWaysAndCentres()
        {
            var host = TestHost.Start("OSM Importer", "Path=" + TestData.Path("small.osm"), "H/L=4");
            // Without Run the importer outputs no buildings.
            Assert.Empty(host.Values("Buildings"));
            host.SetInput("Run", "true");
            host.Solve();
            Assert.Equal(new object[] { 12.0, 12.0, 5.0, 5.0 }, host.Values("Building Heights"));
            Assert.All(host.Values("Buildings").Cast<Curve>(), c => Assert.True(c.IsClosed));
            Assert.Single(host.Values("Highways"));
            Assert.Single(host.Values("Other Ways"));
            Assert.Contains("UTM zone 33N", (string)host.Values("Coordinate System")[0]);
            var origin = (Point3d)host.Values("P")[0];
            // The projected origin X is compared to one decimal.
            Assert.Equal(391779.26, origin.X, 1);
            var region = (Rectangle3d)host.Values("Region")[0];
            Assert.True(region.BoundingBox.Contains(((Curve)host.Values("Buildings")[0]).PointAtStart));

            // Center and Trim together put the region's centre on the world origin and cut away
            // what lies outside, leaving 3 of the 4 buildings.
            host.SetInput("Center", "true");
            host.SetInput("Trim", "true");
            host.Solve();
            region = (Rectangle3d)host.Values("Region")[0];
            Assert.True(region.Center.DistanceTo(Point3d.Origin) < 1e-6);
            Assert.Equal(3, host.Values("Buildings").Count);
            var road = (Curve)host.Values("Highways")[0];
            Assert.InRange(road.GetLength(), 130, 145);
            // The trimmed road must end within the region's right edge, allowing 1e-6.
            Assert.True(road.PointAtEnd.X <= region.BoundingBox.Max.X + 1e-6);
            var moved = (Transform)host.Values("Transform")[0];
            // Applying the Transform output to the old origin must bring it within 5 units of the
            // world origin.
            var p = origin; p.Transform(moved);
            Assert.True(p.DistanceTo(Point3d.Origin) < 5);
        }

        [Fact]
        public void OsmImporterFallsBackToLatLonAndShowsTheSameNamedImage()
        {
            var dir = TestData.NewFolder();
            var osm = Path.Combine(dir, "site.osm");
            // Copies the file without its bounds line, so the origin cannot come from the file.
            File.WriteAllLines(osm, File.ReadAllLines(TestData.Path("small.osm")).Where(l => !l.Contains("<bounds")));
            // A PNG with the same base name beside the OSM file is the image that Show is expected
            // to set.
            using (var bmp = new Bitmap(4, 4)) bmp.Save(Path.ChangeExtension(osm, ".png"), System.Drawing.Imaging.ImageFormat.Png);

            var host = TestHost.Start("OSM Importer", "Path=" + osm, "Run=true");
            Assert.Contains(((GH_Component)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("bounds"));
            host.SetInput("Lat", "52.52");
            host.SetInput("Lon", "13.405");
            host.SetInput("Show", "true");
            host.Solve();
            Assert.Equal(4, host.Values("Buildings").Count);
            // The given Lat and Lon must yield the same origin X, 391779.26, as the file's bounds
            // did.
            Assert.Equal(391779.26, ((Point3d)host.Values("P")[0]).X, 1);
            Assert.Equal(Path.ChangeExtension(osm, ".png"), TraceImage());
            host.SetInput("Show", "false");
            host.Solve();
            // Turning Show off must clear the trace image back to null.
            Assert.Null(TraceImage());
        }
    }
}
