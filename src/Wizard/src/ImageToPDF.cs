/*
 * Turns a list of bitmaps into a PDF with one centred image per ISO A-series page, and outputs a
 * page-sized preview bitmap of one chosen image. SolveInstance reads the inputs and wraps the size
 * index. While Create is true it writes the PDF through ConvertImagesToPdf, and it then outputs
 * the preview from CreateBitmap. The showimage flag is toggled from the context menu and saved
 * with the document. It decides whether the preview draws the real image or a hatched placeholder
 * of the image's footprint.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.IO;
using Rhino;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Grasshopper.Kernel.Parameters;
using Grasshopper;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using System.Collections.Concurrent;
using iTextSharp;

namespace NorriNex
{
    public class ImageToPDF : GH_Component
    {
        /// <summary>
        /// Preview mode: true draws the real image, and false draws a hatched rectangle of the same
        /// size. Read and Write persist it under "ShowImagePdf".
        /// </summary>
        public bool showimage = false;

        public ImageToPDF()
              : base("Image To PDF", "IMG2PDF", "Convert image to PDF", "Wizard", "A | Legacy")
        {
        }

        /// <summary>
        /// Parallel to pageSizesText, with index 0 as A0 through index 10 as A10. The modulo-11
        /// wrap in SolveInstance depends on both lists having exactly eleven entries.
        /// </summary>
        List<iTextSharp.text.Rectangle> pageSizes = new List<iTextSharp.text.Rectangle>()
        { PageSize.A0, PageSize.A1, PageSize.A2, PageSize.A3, PageSize.A4, PageSize.A5, PageSize.A6, PageSize.A7, PageSize.A8, PageSize.A9, PageSize.A10 };

        List<string> pageSizesText = new List<string>()
        {"A0", "A1", "A2", "A3", "A4", "A5", "A6", "A7", "A8", "A9", "A10"};
        
        /// <summary>
        /// The menu item's check mark mirrors showimage, and clicking it calls ShowImage.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator((System.Windows.Forms.ToolStrip)menu);
            ToolStripMenuItem item = GH_DocumentObject.Menu_AppendItem((System.Windows.Forms.ToolStrip)menu, "Image Preview", new EventHandler(ShowImage), true, this.showimage);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "Images to convert", GH_ParamAccess.list);
            pManager.AddTextParameter("FileName", "", "Specify a filename to save the PDF", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Orientaion", "", "Portrait: True, Landscape: False", GH_ParamAccess.item, true);
            // The default 4 selects A4; out-of-range values are wrapped, not rejected.
            pManager.AddIntegerParameter("Size", "", "Size betwee: A0 - A10", GH_ParamAccess.item, 4);
            pManager.AddIntegerParameter("Page Preview", "", "Choose a Page index", GH_ParamAccess.item, 0);
            // While this stays true, every recomputation writes the PDF again.
            pManager.AddBooleanParameter("Create", "", "Create PDF", GH_ParamAccess.item, false);

            // Only Image and FileName are optional; the remaining inputs have defaults.
            pManager[0].Optional = true;
            pManager[1].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("PDF", "", "View resulting PDF as image", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Bitmap> bitmapList = new List<Bitmap>();
            string fileName = "";
            bool isPortrait = true;
            int size = 4;
            int page = 0;
            bool create = false;

            // With no images, the message is cleared and no preview is produced.
            if (!DA.GetDataList(0, bitmapList))
            {
                Message = "";
                return;
            }
            if (!DA.GetData(1, ref fileName)) { return; }
            if (!DA.GetData(2, ref isPortrait)) { return; }
            if (!DA.GetData(3, ref size)) { return; }
            if (!DA.GetData(4, ref page)) { return; }
            if (!DA.GetData(5, ref create)) { return; }

            // Wraps any integer into 0 to 10, so 13 becomes 2 (A2) and -1 becomes 10 (A10).
            size = ((size % 11) + 11) % 11;

            if (fileName == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Choose a path to save the PDF file");
            }

            // Shows the portrait dimensions in PDF points even in landscape, for example A4 as 595
            // x 842.
            Message = $"{pageSizesText[size]}: {pageSizes[size].Width} x {pageSizes[size].Height}\nPages: {bitmapList.Count}";

            if (create)
            {
                // FileMode.Create in ConvertImagesToPdf overwrites an existing file on each call.
                ConvertImagesToPdf(bitmapList, fileName, isPortrait, size);
            }
            
            DA.SetData(0, CreateBitmap(bitmapList, size, isPortrait, page));
        }

        /// <summary>
        /// Writes one page per image at the chosen size. It returns with a warning for an empty or
        /// relative path and writes nothing in that case.
        /// </summary>
        private void ConvertImagesToPdf(List<Bitmap> images, string pdfPath, bool isPortrait, int size)
        {
            if (string.IsNullOrEmpty(pdfPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please choose a path to save the PDF file.");
                return;
            }

            if (!Path.IsPathRooted(pdfPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid PDF file path.");
                return;
            }
            
            // Rotate swaps width and height to give the landscape page.
            iTextSharp.text.Rectangle pageSize = (isPortrait == true) ? pageSizes[size] : pageSizes[size].Rotate();

            using (Document document = new Document(pageSize))
            {
                using (PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(pdfPath, FileMode.Create)))
                {
                    document.Open();

                    // Add each image to the PDF document
                    foreach (Bitmap image in images)
                    {
                        // Starting a new page before each image gives every image its own page.
                        document.NewPage();
                        // The bitmap is encoded as PNG for the PDF, and no scaling call is made
                        // afterwards.
                        iTextSharp.text.Image pdfImage = iTextSharp.text.Image.GetInstance(image, System.Drawing.Imaging.ImageFormat.Png);
                        
                        // Centres the image; an image larger than the page gets a negative offset
                        // and overflows both edges equally.
                        float x = (document.PageSize.Width - pdfImage.ScaledWidth) / 2;
                        float y = (document.PageSize.Height - pdfImage.ScaledHeight) / 2;
                        
                        pdfImage.SetAbsolutePosition(x, y);

                        document.Add(pdfImage);
                    }

                    document.Close();
                }
            }
        }

        /// <summary>
        /// Renders the preview for one image, chosen by the page index wrapped into range. With
        /// three images, page -1 shows image 2 and page 4 shows image 1.
        /// </summary>
        private Bitmap CreateBitmap(List<Bitmap> images, int size, bool isPortrait, int page)
        {
            if (images == null || images.Count == 0)
            {
                throw new ArgumentException("The images list is empty or null.");
            }

            // get the image for the preview page
            Bitmap image = images[((page % images.Count) + images.Count) % images.Count];

            // get the page size for the target PDF page
            float width, height;
            // The page's point dimensions become pixel dimensions, with width and height swapped
            // for landscape; A4 portrait gives a 595 x 842 bitmap.
            if (isPortrait)
            {
                width = pageSizes[size].Width;
                height = pageSizes[size].Height;
            }
            else
            {
                width = pageSizes[size].Height;
                height = pageSizes[size].Width;
            }

            // calculate the center position for the image
            float centerX = width / 2;
            float centerY = height / 2;

            // calculate the position to center the image
            float imageCenterX = image.Width / 2f;
            float imageCenterY = image.Height / 2f;
            // The image is drawn at its own pixel size, so a larger image gets negative x or y and
            // is cropped at the bitmap edges.
            float x = centerX - imageCenterX;
            float y = centerY - imageCenterY;

            // create new bitmap with the size of the target page
            Bitmap newBitmap = new Bitmap((int)width, (int)height);

            // draw the image onto the new bitmap
            using (Graphics graphics = Graphics.FromImage(newBitmap))
            {
                // Draws the image itself only when the preview flag is on; otherwise it draws a
                // black-and-orange hatched block of the same size and position.
                if (showimage)
                    graphics.DrawImage(image, x, y);
                else
                {
                    using (Brush diagonalBrush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal, Color.Black, Color.Orange))
                    {
                        graphics.FillRectangle(diagonalBrush, x, y, image.Width, image.Height);
                    }
                }
            }

            return newBitmap;
        }

        /// <summary>
        /// Flips the preview mode and forces a recomputation so the new preview shows at once.
        /// </summary>
        public void ShowImage(Object sender, EventArgs e)
        {
            showimage = !showimage;
            ExpireSolution(true);
        }

        public override Guid ComponentGuid => new Guid("8B960ABC-4342-4749-B25E-08BCD992FCF7");
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon { get => global::NorriNex.Properties.Resources.img2pdf; }

        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }

        /// <summary>
        /// Files that lack the key keep the current value, which starts as false.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            //deserialization
            if (reader.ItemExists("ShowImagePdf"))
            {
                this.showimage = reader.GetBoolean("ShowImagePdf");
            }
            return base.Read(reader);
        }

        /// <summary>
        /// The key must match the one Read looks for, or the setting is lost on reload.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            //serialization
            writer.SetBoolean("ShowImagePdf",this.showimage);
            return base.Write(writer);
        }
    }
}
