// Stand-in for iTextSharp 5 (not served; iTextSharp.LGPLv2.Core lacks Image.GetInstance(System.Drawing.Image, ImageFormat)):
// the members the project calls, writing a real PDF through the served PDFsharp package.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace iTextSharp.text
{
    /// <summary>A page size in points (1/72 inch).</summary>
    public class Rectangle
    {
        public Rectangle(float width, float height) { Width = width; Height = height; }

        public float Width { get; }
        public float Height { get; }

        /// <summary>The same size turned a quarter: landscape from portrait.</summary>
        public Rectangle Rotate() => new Rectangle(Height, Width);
    }

    public static class PageSize
    {
        public static readonly Rectangle A0 = new Rectangle(2384, 3370);
        public static readonly Rectangle A1 = new Rectangle(1684, 2384);
        public static readonly Rectangle A2 = new Rectangle(1190, 1684);
        public static readonly Rectangle A3 = new Rectangle(842, 1190);
        public static readonly Rectangle A4 = new Rectangle(595, 842);
        public static readonly Rectangle A5 = new Rectangle(420, 595);
        public static readonly Rectangle A6 = new Rectangle(297, 420);
        public static readonly Rectangle A7 = new Rectangle(210, 297);
        public static readonly Rectangle A8 = new Rectangle(148, 210);
        public static readonly Rectangle A9 = new Rectangle(105, 148);
        public static readonly Rectangle A10 = new Rectangle(74, 105);
    }

    /// <summary>An image placed at an absolute position (from the page's lower left corner), one point a pixel.</summary>
    public class Image
    {
        private Image(byte[] data, int width, int height) { Data = data; ScaledWidth = width; ScaledHeight = height; }

        internal byte[] Data { get; }
        internal float X { get; private set; }
        internal float Y { get; private set; }
        public float ScaledWidth { get; }
        public float ScaledHeight { get; }

        public static Image GetInstance(System.Drawing.Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return new Image(stream.ToArray(), image.Width, image.Height);
            }
        }

        public void SetAbsolutePosition(float absoluteX, float absoluteY) { X = absoluteX; Y = absoluteY; }
    }

    /// <summary>Pages of images; as in iText, a new page is only started once the current one holds something.</summary>
    public class Document : IDisposable
    {
        private readonly List<List<Image>> _pages = new List<List<Image>>();
        private bool _open;

        public Document(Rectangle pageSize) { PageSize = pageSize; }

        public Rectangle PageSize { get; }
        internal Stream Output { get; set; }

        public void Open()
        {
            _open = true;
            _pages.Add(new List<Image>());
        }

        public bool NewPage()
        {
            if (!_open || _pages[_pages.Count - 1].Count == 0) return false;
            _pages.Add(new List<Image>());
            return true;
        }

        public bool Add(Image element)
        {
            if (!_open) throw new InvalidOperationException("The document is not open.");
            _pages[_pages.Count - 1].Add(element);
            return true;
        }

        /// <summary>Writes the PDF into the writer's stream and closes it.</summary>
        public void Close()
        {
            if (!_open) return;
            _open = false;
            using (var pdf = new PdfDocument())
            {
                // PDFsharp's deflated streams carry a wrong zlib check under Mono, so they are written uncompressed
                pdf.Options.NoCompression = true;
                pdf.Options.CompressContentStreams = false;
                foreach (var images in _pages)
                {
                    var page = pdf.AddPage();
                    page.Width = XUnit.FromPoint(PageSize.Width);
                    page.Height = XUnit.FromPoint(PageSize.Height);
                    using (var gfx = XGraphics.FromPdfPage(page))
                        foreach (var image in images)
                            using (var xImage = XImage.FromStream(new MemoryStream(image.Data)))
                                gfx.DrawImage(xImage, image.X, PageSize.Height - image.Y - image.ScaledHeight, image.ScaledWidth, image.ScaledHeight);
                }
                if (Output != null) pdf.Save(Output, true);
            }
        }

        public void Dispose() => Close();
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfWriter : IDisposable
    {
        private readonly Stream _stream;

        private PdfWriter(Stream stream) { _stream = stream; }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            document.Output = os;
            return new PdfWriter(os);
        }

        public void Dispose() => _stream.Dispose();
    }
}
