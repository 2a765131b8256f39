using System.Linq;
using System.Windows.Forms;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class GeoTests
    {
        [Fact]
        public void NearestGeographicPointFindsTheClosestAndWarnsOnUnevenLists()
        {
            var host = TestHost.Start("Find Nearest Geographic Point", "LatA=52.52", "LonA=13.40", "LatsB=48.85;51.5;52.37", "LonsB=2.35;-0.12;4.9");
            Assert.Equal(2, host.Values("Index")[0]);
            Assert.InRange((double)host.Values("Distance")[0], 570000, 583000);
            host.SetInput("LonsB", "2.35;-0.12");
            host.Solve();
            Assert.Empty(host.Values("Index"));
        }

        [Fact]
        public void GeographicPathGivesDistanceAndBearing()
        {
            var host = TestHost.Start("Geographic Path", "LatA=0", "LonA=0", "LatB=0", "LonB=1");
            Assert.InRange((double)host.Values("Distance")[0], 111.0, 111.4);
            Assert.Equal(90.0, (double)host.Values("Bearing")[0], 6);
        }

        [Fact]
        public void PathAnalysisSumsSegmentsAndNeedsTwoPoints()
        {
            var host = TestHost.Start("Geographic Path Analysis", "Lat=0;1;1", "Lon=0;0;1");
            var d = host.Values("Segment Distances").Cast<double>().ToList();
            Assert.Equal(2, d.Count);
            Assert.Equal(new[] { 0.0, 90.0 }, host.Values("Segment Bearings").Cast<double>().Select(b => System.Math.Round(b)));
            Assert.Equal(d.Sum(), (double)host.Values("Total Distance")[0], 9);
            host.SetInput("Lat", "0");
            host.SetInput("Lon", "0");
            host.Solve();
            Assert.Empty(host.Values("Total Distance"));
        }

        [Fact]
        public void GeoFenceTellsInsideFromOutside()
        {
            var host = TestHost.Start("Geographic Point in Region", "LatP=1", "LonP=1", "LatsR=0;0;2;2", "LonsR=0;2;2;0");
            Assert.Equal(true, host.Values("Is Inside")[0]);
            host.SetInput("LatP", "3");
            host.Solve();
            Assert.Equal(false, host.Values("Is Inside")[0]);
        }

        [Fact]
        public void ProjectToModelPlaneTurnsWithNorthAndScales()
        {
            var host = TestHost.Start("Project to Model Plane", "LatsP=0;0.01;0", "LonsP=0;0;0.01", "N=1,0,0", "S=0.5");
            var pts = host.Values("Model Points").Cast<Rhino.Geometry.Point3d>().ToList();
            Assert.Equal(0, pts[0].DistanceTo(Rhino.Geometry.Point3d.Origin), 9);
            Assert.InRange(pts[1].X, 555, 558);
            Assert.InRange(pts[2].Y, -558, -555);
        }

        [Fact]
        public void ProjectToUtmUsesTheFirstPointsZoneAndHemisphere()
        {
            var host = TestHost.Start("Project to UTM Coordinates", "Lat=52.52", "Lon=13.405");
            var p = (Point3d)host.Values("Model Points")[0];
            Assert.Equal(391779.26, p.X, 1);
            Assert.Equal(5820072.16, p.Y, 1);
            Assert.Equal("UTM 33N", ((Grasshopper.Kernel.GH_Component)host.Object).Message);
            host.SetInput("Lat", "-33.8688");
            host.SetInput("Lon", "151.2093");
            host.Solve();
            p = (Point3d)host.Values("Model Points")[0];
            Assert.Equal("UTM 56S", ((Grasshopper.Kernel.GH_Component)host.Object).Message);
            Assert.Equal(334369, p.X, 0);
            Assert.Equal(6250948, p.Y, 0);
        }

        [Fact]
        public void LatLonToCartesianPlacesPointsAndTogglesCircles()
        {
            var host = TestHost.Start("Lat/Lon to Cartesian", "Lat=0;90;45", "Lon=0;0;90", "R=10");
            var pts = host.Values("Sphere Points").Cast<Point3d>().ToList();
            Assert.True(pts[0].DistanceTo(new Point3d(10, 0, 0)) < 1e-9);
            Assert.True(pts[1].DistanceTo(new Point3d(0, 0, 10)) < 1e-9);
            Assert.True(pts[2].DistanceTo(new Point3d(0, 7.0710678, 7.0710678)) < 1e-6);
            host.Menu("Show Lat/Lon Circles");
            using (var menu = new ContextMenuStrip())
            {
                host.Object.AppendMenuItems(menu);
                var item = menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Show Lat/Lon Circles");
                Assert.False(item.Checked);
            }
            host.Preview();
        }

        [Fact]
        public void GreatCircleArcRunsOverTheSphereAndRefusesAntipodes()
        {
            var host = TestHost.Start("Create Great Circle Arc", "A=10,0,0", "B=0,10,0");
            var arc = (Curve)host.Values("Arc")[0];
            Assert.Equal(System.Math.PI * 5, arc.GetLength(), 2);
            Assert.Equal(10, arc.PointAt(arc.Domain.Mid).DistanceTo(Point3d.Origin), 6);
            host.SetInput("B", "-10,0,0");
            host.Solve();
            Assert.Empty(host.Values("Arc"));
        }

        [Fact]
        public void GeometryTransformScalesRotatesThenMoves()
        {
            var host = TestHost.Start("Geometry Transform", "Geometry=line:0,0,0,1,0,0", "Translation=0,0,5", "RotationAngle=90", "RotationAxis=0,0,1", "Scale=2");
            var c = (Curve)host.Values("Transformed Geometry")[0];
            Assert.True(c.PointAtEnd.DistanceTo(new Point3d(0, 2, 5)) < 1e-9);
            host.SetInput("Geometry", "mesh:0,0,0;1,0,0;1,1,0;0,1,0");
            host.Solve();
            var m = (Mesh)host.Values("Transformed Geometry")[0];
            Assert.Equal(2, m.Faces.Count);
            Assert.True(((Point3d)m.Vertices[2]).DistanceTo(new Point3d(-2, 2, 5)) < 1e-6);
        }
    }
}
