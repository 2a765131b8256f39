using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Xunit;

namespace NorriNex.Tests
{
    public class ImageTests
    {
        /// <summary>A fresh folder for one test's files.</summary>
        public static string Folder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "norrinex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string SavePng(string dir, string name, int width, int height, Color color)
        {
            var path = Path.Combine(dir, name + ".png");
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        public static string[] Warnings(NorriNex.Example.Host host) =>
            ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Warning).ToArray();

        [Fact]
        public void ConvertImageSavesInTheChosenFormat()
        {
            var dir = Folder();
            var png = SavePng(dir, "red", 40, 30, Color.Red);
            var host = TestHost.Start("Convert Image", "Input Image=" + png, "Output Folder=" + dir, "Image Name=out", "Type=19", "Save=true");
            Assert.Equal(new Size(40, 30), ((Bitmap)host.Values("Output Image")[0]).Size);
            using (var jpg = Image.FromFile(Path.Combine(dir, "out.Jpg"))) Assert.Equal(ImageFormat.Jpeg, jpg.RawFormat);
        }

        [Fact]
        public void ConvertImageWarnsOnMissingAndUnknownFiles()
        {
            var dir = Folder();
            var host = TestHost.Start("Convert Image", "Input Image=" + Path.Combine(dir, "none.png"));
            Assert.Contains("File not found.", Warnings(host));
            var text = Path.Combine(dir, "a.txt");
            File.WriteAllText(text, "x");
            host.SetInput("Input Image", text);
            host.Solve();
            Assert.Contains("Unsupported image format.", Warnings(host));
        }

        [Fact]
        public void CreateGifThenReadItsFrames()
        {
            var dir = Folder();
            var frames = SavePng(dir, "a", 20, 10, Color.Red) + ";" + SavePng(dir, "b", 20, 10, Color.Blue);
            TestHost.Start("Create Gif", "Input Images=" + frames, "Output Folder=" + dir, "File Name=anim", "Delay ms=200", "Save=true");
            var reader = TestHost.Start("GIF Frame Reader", "File Path=" + Path.Combine(dir, "anim.gif"), "Frame Index=7");
            Assert.Equal(2, reader.Values("Frame Count")[0]);
            Assert.Equal(200.0, reader.Values("Delay")[0]);
            Assert.Equal("Frame 2 of 2", reader.Values("Info")[0]);
            var frame = (Bitmap)reader.Values("Frame")[0];
            Assert.Equal(Color.Blue.ToArgb(), frame.GetPixel(5, 5).ToArgb());
        }

        /// <summary>The size of the last picture frame sent to the Rhino document.</summary>
        public static SizeF LastFrame()
        {
            var box = RhinoDoc.ActiveDoc.Objects.Last().Geometry.GetBoundingBox(true);
            return new SizeF((float)box.Diagonal.X, (float)box.Diagonal.Y);
        }

        [Fact]
        public void ImagePreviewZoomsAndSendsItsPictureToRhino()
        {
            var png = SavePng(Folder(), "red", 40, 30, Color.Red);
            var host = TestHost.Start("Image Preview", "=" + png);
            Assert.Equal(new Size(40, 30), ((Bitmap)host.Values("")[0]).Size);
            host.Menu("Zoom 50%");
            host.Menu("Send to Rhino");
            Assert.Equal(new SizeF(125, 93), LastFrame());
            host.Menu("Original Size");
            host.Menu("HiRes");
            host.Menu("Send to Rhino");
            Assert.Equal(new SizeF(20, 15), LastFrame());
        }
    }
}
