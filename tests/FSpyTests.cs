using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class FSpyTests
    {
        private static string Messages(NorriNex.Example.Host host, GH_RuntimeMessageLevel level) => string.Join(" ", ((GH_ActiveObject)host.Object).RuntimeMessages(level));

        /// <summary>room.fspy: a camera 10 units in front of the origin looking along Y, 53.13 degrees wide, with an 8 x 6 image.</summary>
        [Fact]
        public void FSpyImporterPutsTheCameraImageAndGroundIntoTheView()
        {
            // A fresh document keeps views changed by another test from carrying over.
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var host = TestHost.Start("fSpy Importer", "Path=" + TestData.Path("room.fspy"), "View=Top", "Run=true");
            // Half of 53.13 degrees has a tangent of 0.5. So the relative focal length is 1 / 0.5
            // = 2, and a 36-wide frame gives 36 / (2 × 0.5) = 36 mm.
            Assert.Equal(2.0, host.Values("RelFL").Single());
            Assert.Equal(new[] { new Point3d(1.5, 0.25, 0), new Point3d(-2, 0.5, 0), new Point3d(0, -3, 0) }, host.Values("VP").Cast<Point3d>());
            Assert.Equal(36.0, (double)host.Values("Lens").Single(), 6);
            var view = RhinoDoc.ActiveDoc.Views.Find("Top", false);
            var viewport = view.ActiveViewport;
            Assert.Equal(new Point3d(0, -10, 0), viewport.CameraLocation);
            // The target lies one unit along Y from the camera.
            Assert.Equal(new Point3d(0, -9, 0), viewport.CameraTarget);
            Assert.Equal(new Vector3d(0, 0, 1), viewport.CameraUp);
            Assert.Equal(36.0, viewport.Camera35mmLensLength, 6);
            Assert.Equal(host.Values("ImgPath").Single(), viewport.WallpaperFilename);
            // The wallpaper is written out as a PNG file.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(viewport.WallpaperFilename).Take(4));
            Assert.Equal(new Point3d(0.25, -0.125, 0), viewport.GetConstructionPlane().Plane.Origin);
            // The chosen view also shows the camera icon.
            Assert.Same(view, RhinoDoc.ActiveDoc.Views.CameraIconView);
        }

        [Fact]
        public void FSpyImporterFallsBackToTheActiveViewAndRefusesOtherFiles()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var host = TestHost.Start("fSpy Importer", "Path=" + TestData.Path("room.fspy"), "View=Nowhere", "BG=false", "Lens=50", "Cam=false", "Run=true");
            // An unknown view is only a remark, and the active view is used instead.
            Assert.Contains("View 'Nowhere' not found", Messages(host, GH_RuntimeMessageLevel.Remark));
            var viewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            // Lens 50 overrides the 36 mm taken from the file.
            Assert.Equal(50.0, viewport.Camera35mmLensLength);
            Assert.Equal(new Point3d(0, -10, 0), viewport.CameraLocation);
            // BG false sets no wallpaper, and Cam false sets no camera icon view.
            Assert.Null(viewport.WallpaperFilename);
            Assert.Null(RhinoDoc.ActiveDoc.Views.CameraIconView);

            host = TestHost.Start("fSpy Importer", "Path=" + TestData.Path("arm.bvh"), "Run=true");
            // A file that is not an fSpy project gives a warning and no camera plane.
            Assert.Contains("Not a valid fSpy project file", Messages(host, GH_RuntimeMessageLevel.Warning));
            Assert.Empty(host.Values("CamPlane"));
        }
    }
}
