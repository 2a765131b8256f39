/*
 * Converts pages of a PDF file into images with Ghostscript when enabled, and shows the page count
 * and first-page pixel size on the component. SolveInstance reads the inputs, clamps the
 * resolution and sets the message from GetPageInfo. It then renders either every page or only the
 * listed pages. Each helper opens its own rasterizer on the file and disposes it, so one enabled
 * solve opens the PDF twice. Rendering errors become warnings, and images made before the error
 * are still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Ghostscript.NET.Rasterizer;
using Grasshopper.GUI.Canvas;

namespace NorriNex
{
    public class PdfToImage : GH_Component
    {
        public PdfToImage()
            : base("PDF To Image", "PDF2IMG",
                "Convert PDF to image",
                "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // With the empty default, an unwired path reaches GetPageInfo as an empty string,
            // which fails to open and leaves the message empty.
            pManager.AddTextParameter ("Pdf", "", "Pdf to convert", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Enable", "", "Enable conversion", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Pages", "", "List of page numbers; if empty, all pages converted", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Dpi", "", "Image Dpi", GH_ParamAccess.item, 74);
            pManager[0].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "Resulting image", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string pdfPath = "";
            bool enable = false;
            List<int> pages = new List<int>() ;
            int dpi = 74;
            // Set when no page numbers come in; it selects the render-all branch.
            bool pagesall = false;

            // When no path can be read, the message is cleared and nothing is output.
            if (!DA.GetData(0, ref pdfPath))
            {
                // If path is empty, clear the message and do nothing
                this.Message = "";
                return;
            }



            if (!DA.GetData(1, ref enable)) return;
            // GetDataList returns false for an empty or unwired list, which is taken to mean every
            // page.
            if(!DA.GetDataList(2, pages))
            {
                pagesall = true;
            }
            if (!DA.GetData(3, ref dpi)) return;

            // Resolutions below 24 are raised to 24; for example, 10 becomes 24.
            if(dpi<24)
            { dpi = 24; }


            // The page info is refreshed on every solve, even when Enable is false, so page count
            // and size show before any conversion.
            this.Message=GetPageInfo(pdfPath, dpi);



            if (enable)
            {
                
                List<Image> image;
                // With Enable false, no output is set and the Image output stays empty.
                if (pagesall)
                    image = ConvertPdfToImagesAll(pdfPath, dpi);
                else
                    image = ConvertPdfToImages(pdfPath,dpi, pages.ToArray());


                DA.SetDataList(0, image);
            }


        }

        private string GetPageInfo(string pdfPath, int dpi)
        {
            string resultMessage;
            string totalPages;
            string dimensionsMessage;

            try
            {
                using (var rasterizer = new GhostscriptRasterizer())
                {
                    rasterizer.Open(pdfPath);

                    // 1. Get Total Page Count
                    totalPages = rasterizer.PageCount.ToString();

                    // 2. Get Dimensions (using page 1 as the reference)
                    var image = rasterizer.GetPage(dpi, 1);
                    dimensionsMessage = $"{image.Width} x {image.Height}";

                    // 3. Format in the specific style: "51 pages\n416 x 618"
                    resultMessage = $"{totalPages} pages\n" +
                                    $"{dimensionsMessage}";
                }
            }
            catch (Exception)
            {
                // Any failure to open or render leaves the message empty.
                resultMessage = "";
            }

            return resultMessage;
        }
        public List<Image> ConvertPdfToImages(string pdfPath, int dpi, params int[] pageNumbers)
        {
            var images = new List<Image>();

            try
            {
                using (var rasterizer = new GhostscriptRasterizer())
                {
                    rasterizer.Open(pdfPath);

                    foreach (var p in pageNumbers)
                    {
                        // Numbers outside 1..PageCount get a warning and are skipped. A repeated
                        // number is rendered again each time it appears.
                        if (p < 1 || p > rasterizer.PageCount)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Invalid page number: {p}");
                            continue;
                        }

                        Image image = GetImage(rasterizer, dpi, p);
                        images.Add(image);
                    }
                }
            }
            catch (Exception)
            {
                // One warning covers both open and render failures; images already added are kept.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid PDF file");
            }

            return images;
        }
        public List<Image> ConvertPdfToImagesAll(string pdfPath, int dpi)
        {
            var images = new List<Image>();

            try
            {
                using (var rasterizer = new GhostscriptRasterizer())
                {
                    rasterizer.Open(pdfPath);

                    // Pages run from 1 to PageCount inclusive, so a 3-page file yields three
                    // images in page order.
                    for (int p = 1; p <= rasterizer.PageCount; p++)
                    {
                        Image image = GetImage(rasterizer, dpi, p);
                        images.Add(image);
                    }
                }
            }
            catch (Exception)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid PDF file");
            }

            return images;
        }
        /// <summary>
        /// Renders one page at the given dpi through the caller's already open rasterizer.
        /// </summary>
        private static Image GetImage(GhostscriptRasterizer rasterizer, int dpi, int pageNumber)
        {
            var image = rasterizer.GetPage(dpi, pageNumber);
            return image;
        }

        public override Guid ComponentGuid => new Guid("B96398C8-F3CC-4DD2-83BC-9469543CDB96");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.pdf;
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }

}
