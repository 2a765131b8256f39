/*
 * Runs the HDRI Calibrator on a test sky image with width 100. It checks the sun point, the
 * vertex-coloured sky mesh and the shift that R gives the sun path. It also checks that a missing
 * file clears the outputs and raises an error.
 */
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class HdriTests
    {
        [Fact]
        public void HdriCalibratorFindsTheSunColoursThePlaneAndSlidesThePath()
        {
            var host = TestHost.Start("HDRI Calibrator", "P=" + TestData.Path("sky.hdr"), "W=100");
            var sun = (Point3d)host.Values("Sun Point")[0];
            // The expected X is W times a horizontal fraction minus one half: 100 * (24/31 - 0.5)
            // ≈ 27.42. Y uses half of W with the sign flipped: 50 * (0.5 - 5/15) ≈ 8.33.
            Assert.Equal(100 * (24.0 / 31 - 0.5), sun.X, 6);
            Assert.Equal(50 * (0.5 - 5.0 / 15), sun.Y, 6);
            var mesh = (Mesh)host.Values("Colored Sky Plane")[0];
            Assert.Equal(mesh.Vertices.Count, mesh.VertexColors.Count);
            var top = mesh.VertexColors[mesh.Vertices.Select((v, i) => (v, i)).First(p => p.v.Y > 20).i];
            var bottom = mesh.VertexColors[mesh.Vertices.Select((v, i) => (v, i)).First(p => p.v.Y < -20).i];
            // The first vertex found above Y 20 must be bluer than red, and the first below Y -20
            // redder than blue.
            Assert.True(top.B > top.R && bottom.R > bottom.B);
            var start = ((Curve)host.Values("Aligned Sun Path")[0]).PointAtStart;

            // Only the X of the start point is compared, and it must grow by exactly the R value
            // of 10.
            host.SetInput("R", "10");
            host.Solve();
            Assert.Equal(start.X + 10, ((Curve)host.Values("Aligned Sun Path")[0]).PointAtStart.X, 6);

            host.SetInput("P", TestData.Path("missing.hdr"));
            host.Solve();
            Assert.Empty(host.Values("Sun Point"));
            Assert.Contains(((GH_Component)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("ImageMagick"));
        }
    }
}
