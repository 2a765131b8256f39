/*
 * Checks the IES components against small test photometric files. It covers header and candela
 * parsing, tilt blocks, and broken or missing files. It also covers the parser's tables, points,
 * image and mesh, the billboard image, and the viewer's cloud and profiles. Billboard images from
 * disk and sending or baking point clouds into the active Rhino document are checked too.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace NorriNex.Tests
{
    public class IESTests
    {
        /// <summary>
        /// Input text shared by the downstream IES components: their IES Data input comes from an
        /// IES Data component reading quarter.ies.
        /// </summary>
        private static readonly string Quarter = "IES Data=@IES Data?File Path=" + TestData.Path("quarter.ies");

        /// <summary>
        /// Reads a public property by name through reflection. GetProperty returns null for an
        /// unknown name, so a renamed property makes these assertions throw.
        /// </summary>
        private static object Field(object data, string name) => data.GetType().GetProperty(name).GetValue(data);

        [Fact]
        public void IesDataParsesHeaderNumbersAndCandelaTable()
        {
            var data = TestHost.Start("IES Data", "File Path=" + TestData.Path("quarter.ies")).Values("IES Data")[0];
            Assert.Equal("LM-63-2002", Field(data, "IESversion"));
            Assert.Equal("Quarter test spot with two planes", Field(data, "Luminaire"));
            Assert.Equal(2.0, Field(data, "Multiplier"));
            Assert.Equal(1000.0, Field(data, "MaxValue"));
            Assert.Equal("rectangular", Field(data, "Shape"));
        }

        [Fact]
        public void IesDataReadsTiltBlocksFeetAndCommasAndReportsBrokenFiles()
        {
            var data = TestHost.Start("IES Data", "File Path=" + TestData.Path("tilt.ies")).Values("IES Data")[0];
            Assert.Equal("LM-63-1986", Field(data, "IESversion"));
            Assert.Equal(2, Field(data, "NumLamps"));
            // -0.3048 is minus one foot expressed in metres, checked to nine decimals.
            Assert.Equal(-0.3048, (double)Field(data, "Width"), 9);
            Assert.Equal("vertical cylinder", Field(data, "Shape"));

            var broken = TestHost.Start("IES Data", "File Path=" + TestData.Path("broken.ies"));
            Assert.Empty(broken.Values("IES Data"));
            // Single() requires exactly one error message, and no IES Data item may be output for
            // the broken file.
            Assert.Contains("IES file ends too early", ((GH_Component)broken.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            var missing = TestHost.Start("IES Data", "File Path=" + TestData.Path("none.ies"));
            // A missing path gives a warning, not an error, and its text must match exactly.
            Assert.Equal("File not found.", ((GH_Component)missing.Object).RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void IesParserGivesInfoTablesPointsImageAndMesh()
        {
            var host = TestHost.Start("IES Parser", Quarter, "Show Image=true", "Show PCloud=true");
            Assert.Contains("Manufacturer: Wizard Lights", host.Values("Info"));
            Assert.Equal(1, host.Values("Num of Lamps")[0]);
            Assert.Equal(2000.0, host.Values("Lumens per Lamp")[0]);
            Assert.Equal(new object[] { 0.0, 45.0, 90.0 }, host.Values("Horizontal Angles").ToArray());
            // Skip(10) leaves exactly five values, so the table holds 15: five for each of the
            // three horizontal angles. The expected values are the last five.
            Assert.Equal(new object[] { 1000.0, 600.0, 300.0, 100.0, 0.0 }, host.Values("Candela Values").Skip(10).ToArray());
            var points = host.Values("Candela Points").Cast<Point3d>().ToList();
            Assert.Equal(new Point3d(0, 0, 10), points[4]);
            // The mesh must hold 256 by 256 vertices, 65536 in all.
            Assert.Equal(256 * 256, ((Mesh)host.Values("Mesh")[0]).Vertices.Count);

            // a file of 0-90 degrees lights the wall alike on both sides of the light
            var image = (Bitmap)host.Values("Image")[0];
            // Columns 128-k and 128+k on row 160 form mirror pairs about column 128, for k of 8,
            // 24 and 40.
            foreach (int k in new[] { 8, 24, 40 })
                Assert.Equal(image.GetPixel(128 - k, 160), image.GetPixel(128 + k, 160));
            // Red must fall from 8 pixels out to 40 pixels out, so the wall is brightest near the
            // middle.
            Assert.True(image.GetPixel(128 + 8, 160).R > image.GetPixel(128 + 40, 160).R);
        }

        [Fact]
        public void IesBillboardsGiveAWhiteImageLitByItsAlpha()
        {
            var image = (Bitmap)TestHost.Start("IES billboards", Quarter, "Show Image=true").Values("Image")[0];
            Assert.Equal(300, image.Width);
            var lit = image.GetPixel(150, 170);
            // Masking with 0xFFFFFF drops the alpha byte, so only the colour is compared with
            // white; light shows in alpha alone.
            Assert.Equal(Color.White.ToArgb() & 0xFFFFFF, lit.ToArgb() & 0xFFFFFF);
            // The pixel at (150,170) must be more opaque than one near the lower left corner.
            Assert.True(lit.A > image.GetPixel(10, 290).A);
        }

        [Fact]
        public void IesViewerGivesPointCloudPlaneAndProfiles()
        {
            var host = TestHost.Start("IES Viewer", Quarter, "Show PCloud=true");
            var cloud = (PointCloud)host.Values("PointCloud")[0];
            Assert.True(cloud.Count > 100);
            // Comparing the distinct count with the count forbids any repeated point in the cloud.
            Assert.Equal(cloud.Count, cloud.GetPoints().Distinct().Count());
            // Points must lie on both sides of Y zero, not in one half only.
            Assert.Contains(cloud.GetPoints(), p => p.Y > 1e-6);
            Assert.Contains(cloud.GetPoints(), p => p.Y < -1e-6);
            Assert.Equal(new Point3d(0, 0, 10), ((Plane)host.Values("Plane")[0]).Origin);
            Assert.Equal(24, host.Values("Polylines").Count);
            // Turning on Base Profile instead drops the point cloud and cuts the polylines from 24
            // to 6.
            var profiles = TestHost.Start("IES Viewer", Quarter, "Base Profile=true");
            Assert.Empty(profiles.Values("PointCloud"));
            Assert.Equal(6, profiles.Values("Polylines").Count);
        }

        [Fact]
        public void BillboardImageLoadsItsImageAndWarnsOnAMissingOne()
        {
            var file = Path.Combine(TestData.NewFolder(), "tree.png");
            // A blank 4 by 2 bitmap is enough, since only loading is tested, not its pixels.
            using (var bitmap = new Bitmap(4, 2)) bitmap.Save(file);
            var host = TestHost.Start("Billboard Image", "Image=" + file, "Points=0,0,0;10,0,0", "Size=2;3");
            var component = (GH_Component)host.Object;
            Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // The points span X 0 to 10, and the box pads them by 3 on every side, the larger
            // size. That gives X from -3 to 13 and Y and Z from -3 to 3.
            Assert.Equal(new BoundingBox(-3, -3, -3, 13, 3, 3), component.ClippingBox);
            host.Preview();

            var missing = (GH_Component)TestHost.Start("Billboard Image", "Image=" + file + ".none", "Points=0,0,0").Object;
            Assert.StartsWith("Failed to load or process image", missing.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void PointCloudPreviewSendsItsCloudsToRhino()
        {
            // The cloud input comes from an IES Viewer run on quarter.ies with its point cloud
            // turned on.
            var host = TestHost.Start("PointCloud Preview", "PointCloud=@IES Viewer?" + Quarter + "&Show PCloud=true");
            var doc = RhinoDoc.ActiveDoc;
            int before = doc.Objects.Count;
            host.Preview();
            host.Menu("Send To Rhino");
            Assert.Equal(before + 1, doc.Objects.Count);
            Assert.True(((PointCloud)doc.Objects.Last().Geometry).Count > 100);
        }

        [Fact]
        public void PointCloudParameterPicksAndBakes()
        {
            var doc = RhinoDoc.ActiveDoc;
            // Adds a two-point cloud so the document holds at least one point cloud for Set one to
            // pick.
            doc.Objects.AddPointCloud(new PointCloud(new[] { new Point3d(1, 2, 3), new Point3d(4, 5, 6) }));
            var host = new NorriNex.Example.Host();
            host.Create("PointCloud");
            host.Menu("Set one");
            // The expected points come from the first point cloud in the document, which may be
            // older than the one just added.
            var first = (PointCloud)doc.Objects.First(o => o.Geometry is PointCloud).Geometry;
            Assert.Equal(first.GetPoints(), ((PointCloud)host.Values("PointCloud")[0]).GetPoints());
            host.Preview();
            int before = doc.Objects.Count;
            host.Menu("Bake");
            Assert.Equal(before + 1, doc.Objects.Count);
        }
    }
}
