/*
 * Tests image components through a test host. Each test draws fixture images to disk with
 * System.Drawing, starts a component by name with "name=value" inputs, and checks its outputs,
 * runtime messages, written files or objects added to the active Rhino document. SavePng,
 * SaveShapes and SaveDrawing make the fixtures. Warnings reads a component's warnings, and
 * LastFrame measures the last object in the Rhino document. Some tests change an input with
 * SetInput and then call Solve, or pick a Menu item, and check the results that follow.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Writes a solid-colour PNG of the given pixel size to dir/name.png and returns its full
        /// path, which tests pass straight into file inputs.
        /// </summary>
        public static string SavePng(string dir, string name, int width, int height, Color color)
        {
            var path = Path.Combine(dir, name + ".png");
            using (var bmp = new Bitmap(width, height))
            {
                // The Graphics is disposed before Save, so the fill is finished before the bitmap
                // is written.
                using (var g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Casts the host's object to IGH_ActiveObject, so a host whose object isn't one throws
        /// here. ToArray takes a snapshot, so later solves don't change an array already returned.
        /// </summary>
        public static string[] Warnings(NorriNex.Example.Host host) =>
            ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Warning).ToArray();

        [Fact]
        public void ConvertImageSavesInTheChosenFormat()
        {
            var dir = TestData.NewFolder();
            var png = SavePng(dir, "red", 40, 30, Color.Red);
            // The assertions tie Type 19 to a JPEG saved as out.Jpg and Type 31 to a file saved as
            // out.Xpm. The output bitmap keeps the 40 x 30 source size.
            var host = TestHost.Start("Convert Image", "Input Image=" + png, "Output Folder=" + dir, "Image Name=out", "Type=19", "Save=true");
            Assert.Equal(new Size(40, 30), ((Bitmap)host.Values("Output Image")[0]).Size);
            // Checks RawFormat, the decoded format, rather than trusting the extension. The using
            // releases the file lock that Image.FromFile holds.
            using (var jpg = Image.FromFile(Path.Combine(dir, "out.Jpg"))) Assert.Equal(ImageFormat.Jpeg, jpg.RawFormat);
            host.SetInput("Type", "31");
            host.Solve();
            Assert.True(File.Exists(Path.Combine(dir, "out.Xpm")));
        }

        [Fact]
        public void ConvertImageQualityMenuSetsTheJpegQuality()
        {
            var dir = TestData.NewFolder();
            var png = Path.Combine(dir, "noise.png");
            // The fixed seed makes the noise repeatable. Noise is hard to compress, so JPEG file
            // size depends strongly on quality.
            var random = new Random(1);
            using (var bmp = new Bitmap(64, 64))
            {
                for (int x = 0; x < 64; x++)
                    for (int y = 0; y < 64; y++) bmp.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                bmp.Save(png, ImageFormat.Png);
            }
            var host = TestHost.Start("Convert Image", "Input Image=" + png, "Output Folder=" + dir, "Image Name=fine", "Type=20", "Save=true");
            // Renaming before the menu change means the re-save writes coarse.Jpeg next to the
            // first fine.Jpeg, and the two files can be compared. Quality 10 must give less than
            // half the size.
            host.SetInput("Image Name", "coarse");
            host.Menu("Quality=10");
            Assert.True(new FileInfo(Path.Combine(dir, "coarse.Jpeg")).Length * 2 < new FileInfo(Path.Combine(dir, "fine.Jpeg")).Length);
        }

        [Fact]
        public void ConvertImageWarnsOnMissingAndUnknownFiles()
        {
            var dir = TestData.NewFolder();
            // Only a path that doesn't exist is given, so the file-not-found warning is checked on
            // its own.
            var host = TestHost.Start("Convert Image", "Input Image=" + Path.Combine(dir, "none.png"));
            Assert.Contains("File not found.", Warnings(host));
            var text = Path.Combine(dir, "a.txt");
            // The file exists but holds plain text, which moves the failure from "not found" to
            // "unsupported format".
            File.WriteAllText(text, "x");
            host.SetInput("Input Image", text);
            host.Solve();
            Assert.Contains("Unsupported image format.", Warnings(host));
        }

        [Fact]
        public void CreateGifThenReadItsFrames()
        {
            var dir = TestData.NewFolder();
            // The two frame paths are joined with ';' to form one list input, red frame first and
            // blue second.
            var frames = SavePng(dir, "a", 20, 10, Color.Red) + ";" + SavePng(dir, "b", 20, 10, Color.Blue);
            TestHost.Start("Create Gif", "Input Images=" + frames, "Output Folder=" + dir, "File Name=anim", "Delay ms=200", "Save=true");
            // Index 7 is past the two frames. The Info text and the blue pixel below show the
            // reader falling back to the last frame.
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
            // GetBoundingBox(true) asks for a tight box. Its diagonal's X and Y give the frame's
            // width and height in model units.
            var box = RhinoDoc.ActiveDoc.Objects.Last().Geometry.GetBoundingBox(true);
            return new SizeF((float)box.Diagonal.X, (float)box.Diagonal.Y);
        }

        [Fact]
        public void ImagePreviewZoomsAndSendsItsPictureToRhino()
        {
            var png = SavePng(TestData.NewFolder(), "red", 40, 30, Color.Red);
            var host = TestHost.Start("Image Preview", "=" + png);
            Assert.Equal(new Size(40, 30), ((Bitmap)host.Values("")[0]).Size);
            host.Menu("Zoom 50%");
            host.Menu("Send to Rhino");
            // The expected size is fixed by the component's zoom handling, not by arithmetic on
            // the 40 x 30 input.
            Assert.Equal(new SizeF(125, 93), LastFrame());
            host.Menu("Original Size");
            host.Menu("HiRes");
            host.Menu("Send to Rhino");
            // With Original Size and HiRes, 20 x 15 is half the 40 x 30 pixel size.
            Assert.Equal(new SizeF(20, 15), LastFrame());
        }

        [Fact]
        public void TextToImageIsReadBackByTesseract()
        {
            var dir = TestData.NewFolder();
            var png = Path.Combine(dir, "text.png");
            var text = TestHost.Start("Text To Image", "Text=Hello World", "Font=DejaVu Sans", "Size=36", "File name=" + png, "Export=true");
            // Kept from the first solve, so the last assertion can check that re-solving leaves
            // this bitmap readable.
            var first = (Bitmap)text.Values("Image")[0];
            var ocr = TestHost.Start("Tesseract OCR", "Image FilePath=" + png, "TessData=/usr/share/tesseract-ocr/5/tessdata");
            Assert.Equal("Hello World", ((string)ocr.Values("OCR Result")[0]).Trim());
            // The test folder holds no language data, so OCR must give no result and exactly one
            // error.
            ocr.SetInput("TessData", dir);
            ocr.Solve();
            Assert.Empty(ocr.Values("OCR Result"));
            Assert.Single(((IGH_ActiveObject)ocr.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error));
            text.SetInput("Text", "Hi");
            text.Solve();
            Assert.Equal(Color.FromArgb(255, 255, 255), first.GetPixel(0, 0)); // the image handed on stays usable
        }

        [Fact]
        public void ImageToPdfPagesAreReadBackByPdfToImage()
        {
            var dir = TestData.NewFolder();
            var pdf = Path.Combine(dir, "doc.pdf");
            // Two single-colour pages, red then blue, so a centre pixel shows which page is drawn.
            var images = "image:" + SavePng(dir, "red", 40, 30, Color.Red) + ";image:" + SavePng(dir, "blue", 40, 30, Color.Blue);
            var host = TestHost.Start("Image To PDF", "Image=" + images, "FileName=" + pdf, "Orientaion=false", "Size=6", "Page Preview=1", "Create=true");
            var preview = (Bitmap)host.Values("PDF")[0];
            // Centre of the 420 x 297 preview: 420 / 2 = 210 and 297 / 2 = 148 by integer
            // division, the pixel used below.
            Assert.Equal(new Size(420, 297), preview.Size);
            Assert.NotEqual(Color.Blue.ToArgb(), preview.GetPixel(210, 148).ToArgb());
            // With Page Preview=1, the preview isn't blue until the Image Preview menu item
            // switches it, and then the blue page shows.
            host.Menu("Image Preview");
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)host.Values("PDF")[0]).GetPixel(210, 148).ToArgb());

            var reader = TestHost.Start("PDF To Image", "Pdf=" + pdf, "Enable=true", "Dpi=72");
            // The message lists the page count and the page pixel size at 72 dpi, matching the
            // preview size.
            Assert.Equal("2 pages\n420 x 297", ((GH_Component)reader.Object).Message);
            var pages = reader.Values("Image").Cast<Bitmap>().ToList();
            Assert.Equal(2, pages.Count);
            var middle = pages[1].GetPixel(210, 148);
            // A tolerance is used instead of exact blue, and the colour is passed as the failure
            // message.
            Assert.True(middle.B > 200 && middle.R < 50, middle.ToString());
            // Page 5 doesn't exist in a two-page file, so only page 2 is returned and a warning
            // names the bad number.
            reader.SetInput("Pages", "2;5");
            reader.Solve();
            Assert.Single(reader.Values("Image"));
            Assert.Contains("Invalid page number: 5", Warnings(reader));
        }

        [Fact]
        public void CurveToImageDrawsScaledMirroredCurves()
        {
            // A radius-30 circle centred at (50,40) in a 100 x 80 rectangle. At scale 2 the image
            // is 200 x 160.
            var host = TestHost.Start("Curve To Image", "Curves=circle:50,40,0,30", "Rectangle=rect:0,0,100,80", "Scale=2", "Thickness=3");
            var image = (Bitmap)host.Values("Image")[0];
            Assert.Equal(new Size(200, 160), image.Size);
            Assert.Equal("200x160", ((GH_Component)host.Object).Message);
            // The circle's centre maps to (100,80) and stays white, so the curve is stroked, not
            // filled.
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(100, 80).ToArgb());
            // The circle's rightmost point (80,40) scales to (160,80), which lies on the 3-wide
            // stroke and so is dark.
            Assert.True(image.GetPixel(160, 80).R < 100);
        }

        [Fact]
        public void DrawImageShowsTheImageOnTheCanvas()
        {
            var png = SavePng(TestData.NewFolder(), "red", 40, 30, Color.Red);
            var host = TestHost.Start("Draw Image", "Image=" + png, "Point=300,-300,0", "Scale=2", "Opacity=1", "Show=true");
            using (var canvas = new Bitmap(500, 500))
            {
                using (var g = Graphics.FromImage(canvas)) host.Canvas.Render(g);
                // A pixel expected to fall inside the drawn 40 x 30 image at scale 2.
                Assert.Equal(Color.Red.ToArgb(), canvas.GetPixel(370, 350).ToArgb());
                host.SetInput("Show", "false");
                host.Solve();
                // Clearing to white first means a red pixel left from the first render can't make
                // the check pass.
                using (var g = Graphics.FromImage(canvas)) { g.Clear(Color.White); host.Canvas.Render(g); }
                Assert.Equal(Color.White.ToArgb(), canvas.GetPixel(370, 350).ToArgb());
            }
        }

        /// <summary>A circle, a square and a triangle in one colour on a background of another.</summary>
        public static string SaveShapes(string dir, Color background, Color shapes)
        {
            var path = Path.Combine(dir, "shapes.png");
            using (var bmp = new Bitmap(320, 140))
            {
                using (var g = Graphics.FromImage(bmp))
                using (var brush = new SolidBrush(shapes))
                {
                    g.Clear(background);
                    // Circle of diameter 60 at (30,40), centred at (60,70) with radius 30. Next to
                    // it are a 60 x 60 square and a triangle with three corners.
                    g.FillEllipse(brush, 30, 40, 60, 60);
                    g.FillRectangle(brush, 130, 40, 60, 60);
                    g.FillPolygon(brush, new[] { new PointF(230, 100), new PointF(300, 100), new PointF(265, 30) });
                }
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ShapeDetectionFindsCirclesQuadrilateralsAndOtherCorners(bool darkBackground)
        {
            var dir = TestData.NewFolder();
            var image = darkBackground ? SaveShapes(dir, Color.Black, Color.White) : SaveShapes(dir, Color.White, Color.Black);
            // The bool becomes "True" or "False" in the input text. Each theory case puts the
            // shapes on the opposite background.
            var host = TestHost.Start("Shape Detection", "Image Path=" + image, "Method=" + darkBackground);
            var shapes = host.Values("Shapes").Cast<Rhino.Geometry.Curve>().ToList();
            Assert.Equal(3, shapes.Count);
            var circle = Assert.Single(shapes.OfType<Rhino.Geometry.ArcCurve>());
            Assert.InRange(circle.Radius, 29, 31);
            // Image y=70 becomes -70, so traced geometry has its y axis flipped against the pixel
            // rows.
            Assert.InRange(circle.Arc.Center.DistanceTo(new Rhino.Geometry.Point3d(60, -70, 0)), 0, 1.5);
            var polylines = shapes.OfType<Rhino.Geometry.PolylineCurve>().Select(c => c.ToPolyline()).OrderBy(p => p.Count).ToList();
            // Closed polylines repeat their first point: the triangle has 3+1=4 points and the
            // square 4+1=5. Ordering by count puts the square second.
            Assert.Equal(new[] { 4, 5 }, polylines.Select(p => p.Count));
            // The square's perimeter is 4 × 60 = 240, and a small margin allows for tracing error.
            Assert.InRange(polylines[1].Length, 4 * 58, 4 * 61);
            host.Menu("Send to Rhino");
            // The frame sent to Rhino matches the 320 x 140 image size.
            Assert.Equal(new SizeF(320, 140), LastFrame());
        }

        /// <summary>A black disc, a black square with a white hole, a grey disc and a one-pixel dot on white.</summary>
        public static string SaveDrawing(string dir)
        {
            var path = Path.Combine(dir, "drawing.png");
            using (var bmp = new Bitmap(260, 120))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.FillEllipse(Brushes.Black, 15, 25, 70, 70);
                    g.FillRectangle(Brushes.Black, 110, 25, 70, 70);
                    g.FillEllipse(Brushes.White, 130, 45, 30, 30);
                    // The grey disc is 128 per channel. Only the threshold setting decides whether
                    // it is traced, which the second Potrace test relies on.
                    using (var grey = new SolidBrush(Color.FromArgb(128, 128, 128))) g.FillEllipse(grey, 200, 40, 40, 40);
                }
                // A single black pixel, traced only when small areas aren't ignored.
                bmp.SetPixel(5, 5, Color.Black);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void PotraceTracesOutlinesIntoPointsSvgAndRhino()
        {
            var dir = TestData.NewFolder();
            var svg = Path.Combine(dir, "out.svg");
            var host = TestHost.Start("Potrace", "Image=" + SaveDrawing(dir), "Threshold=0.4", "Fill=true", "File name=" + svg, "Export=true");
            var tree = host.Output("Points").VolatileData;
            // One path per traced outline. The matching three 'M' commands in the SVG show one
            // subpath per outline.
            Assert.Equal(3, tree.PathCount);
            var square = tree.get_Branch(1).Cast<Grasshopper.Kernel.Types.IGH_Goo>().Select(g => g.ToString()).ToList();
            // Branch 1 is the square. Its 110..180 by 25..95 pixel corners appear with y negated.
            Assert.Subset(new HashSet<string>(square), new HashSet<string> { "{110,-25,0}", "{110,-95,0}", "{180,-95,0}", "{180,-25,0}" });
            var text = File.ReadAllText(svg);
            Assert.Equal(3, text.Count(c => c == 'M'));
            Assert.Contains("fill=\"black\" fill-rule=\"evenodd\"", text);
            Assert.Contains(" C ", text);

            int before = RhinoDoc.ActiveDoc.Objects.Count();
            host.Menu("Send to Rhino");
            var added = RhinoDoc.ActiveDoc.Objects.Skip(before).ToList();
            Assert.Equal(3, added.Count);
            // The first added curve is the 70-diameter disc, π × 70 ≈ 219.9, within 210 to 230.
            Assert.InRange(((Rhino.Geometry.Curve)added[0].Geometry).GetLength(), 210, 230);
            // Each added object must belong to exactly one group.
            Assert.All(added, o => Assert.Single(o.Attributes.GetGroupList()));
        }

        [Fact]
        public void PotraceThresholdTurdSizeAndCornersChangeTheTrace()
        {
            var dir = TestData.NewFolder();
            var svg = Path.Combine(dir, "out.svg");
            var host = TestHost.Start("Potrace", "Image=" + SaveDrawing(dir), "Threshold=0.6", "Ignore area=0", "Corner threshold=0", "File name=" + svg, "Export=true");
            // Compared with the first Potrace test, the higher threshold and Ignore area=0 add two
            // more paths.
            Assert.Equal(5, host.Output("Points").VolatileData.PathCount);
            var text = File.ReadAllText(svg);
            // With corner threshold 0, the SVG holds no cubic segments. Without Fill, paths are
            // stroked black and left unfilled.
            Assert.DoesNotContain(" C ", text);
            Assert.Contains("stroke=\"black\" fill=\"none\"", text);
        }
    }
}
