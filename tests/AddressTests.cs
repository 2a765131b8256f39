/*
 * Tests the address component and the OSM importer against a local HTTP server process. One xUnit
 * class fixture starts it for all tests in the class and kills it after them. The fixture also
 * points the plug-in's geocoding, Overpass and tile URLs at the server's port, so every lookup
 * here goes to 127.0.0.1. The tests follow one lookup from coordinates through the downloaded OSM
 * file and map image into the importer, check the error for a point with no address, and check
 * that the map window's HTML tracks the inputs.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Xunit;

namespace NorriNex.Tests
{
    /// <summary>The OSM stand-in server for the address tests, with the plug-in's settings pointed at it.</summary>
    public sealed class OsmServerFixture : IDisposable
    {
        private readonly Process _server;

        public OsmServerFixture()
        {
            // TestData.StartServer picks the port and reports it through the out argument, and the
            // three URLs below are built from that port.
            _server = TestData.StartServer("OsmServer", out int port);
            // The settings class is found by name on the assembly of the object Host.Load()
            // returns, and its static Default instance is read by reflection. Cast to
            // ApplicationSettingsBase, its values can be set by key in memory without calling
            // Save.
            var settings = (ApplicationSettingsBase)NorriNex.Example.Host.Load().GetType().Assembly
                .GetType("NorriNex.Properties.Settings").GetProperty("Default", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            settings["NominatimBaseUrl"] = $"http://127.0.0.1:{port}";
            settings["OverpassApiUrl"] = $"http://127.0.0.1:{port}/api/interpreter";
            settings["TileServerBaseUrl"] = $"http://127.0.0.1:{port}";
        }

        public void Dispose()
        {
            _server.Kill();
            _server.Dispose();
        }
    }

    public class AddressTests : IClassFixture<OsmServerFixture>
    {
        [Fact]
        public void AddressLookupDownloadsOsmAndMapImageThatTheImporterReads()
        {
            var dir = TestData.NewFolder();
            var host = TestHost.Start("Address from Coordinates", "Lat=52.5192", "Lon=13.4041", "Rad=100", "Get=true", "Dir=" + dir);
            // Runs the host for 2500 ms so that work the component starts can finish before its
            // outputs are read.
            host.Run(2500);
            Assert.Equal("3, Musterstraße, Berlin, 10178, DE", host.Values("Full Address").Single());
            Assert.Equal("Musterstraße", host.Values("Road")[0]);
            Assert.Equal("10178", host.Values("Postal Code")[0]);
            var osm = (string)host.Values("OSM File")[0];
            Assert.True(File.Exists(osm));
            // The map image is written beside the OSM file, with the same name and a .png
            // extension.
            Assert.Equal(Path.ChangeExtension(osm, ".png"), host.Values("Image File Path")[0]);
            Assert.True(File.Exists(Path.ChangeExtension(osm, ".png")));
            Assert.Equal("550 x 550", host.Values("Image Dimensions")[0]);
            // Kept until the end of the test, so its width can be read after the location has
            // changed and the component has solved again.
            var map = (System.Drawing.Bitmap)host.Values("Region Bitmap")[0];

            host.Menu("Send Bitmap to Rhino");
            Assert.Contains(Rhino.RhinoDoc.ActiveDoc.Objects, o => o.Geometry is Rhino.Geometry.Brep);

            var importer = TestHost.Start("OSM Importer", "Path=" + osm, "Run=true");
            Assert.Equal(3, importer.Values("Buildings").Count);
            Assert.Equal(new object[] { 9.0, 12.0, 15.0 }, importer.Values("Building Heights"));
            Assert.Equal(2, importer.Values("Highways").Count);
            var region = (Rhino.Geometry.Rectangle3d)importer.Values("Region")[0];
            // With Rad=100 the imported region should be about twice the radius tall, so 200
            // within a 5 unit margin.
            Assert.InRange(region.Height, 195, 205);
            host.SetInput("Lat", "52.52");
            host.Solve();
            Assert.Equal(550, map.Width); // the bitmap handed on outlives a new location
        }

        [Fact]
        public void AddressLookupReportsPlacesWithoutAnAddress()
        {
            var host = TestHost.Start("Address from Coordinates", "Lat=10", "Lon=10");
            host.Run(1500);
            Assert.Empty(host.Values("Full Address"));
            Assert.Contains(((GH_Component)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("valid address"));
            // This has no assertion: the test fails here only if sending the map throws when the
            // lookup produced no map.
            host.Menu("Send Bitmap to Rhino");
        }

        [Fact]
        public void DoubleClickOpensTheMapWindowThatFollowsTheInputs()
        {
            var host = TestHost.Start("Address from Coordinates", "Lat=52.5192", "Lon=13.4041", "Rad=300");
            // The third number makes this a double click, at 10,10 measured from the component's
            // bounds.
            host.Click("10,10,2");
            var form = TestData.Field<Eto.Forms.Form>(host.Object, "_mapForm");
            Assert.True(form.Visible);
            Assert.Same(Rhino.UI.RhinoEtoApp.MainWindow, form.Owner);
            // The map form's content is a WebView whose HTML places the map centre as [lat, lon]
            // with the input values.
            var html = ((Eto.Forms.WebView)form.Content).Html;
            Assert.Contains("center: [52.5192, 13.4041]", html);
            host.SetInput("Lat", "52.52");
            host.Solve();
            Assert.Contains("center: [52.52, 13.4041]", ((Eto.Forms.WebView)form.Content).Html);
            form.Close();
            // Closing the window also clears the component's private reference to it.
            Assert.Null(TestData.Field<Eto.Forms.Form>(host.Object, "_mapForm"));
        }
    }
}
