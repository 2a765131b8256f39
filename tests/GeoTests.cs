using System.Linq;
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
    }
}
