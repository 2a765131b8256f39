/*
 * Renders a LaTeX formula to a bitmap with WpfMath, outputs it, and writes it to a PNG file when
 * Export is true. SolveInstance reads all eight inputs and passes the formula, scale, padding and
 * colours to CreateImage. Any exception from CreateImage becomes a null output. CreateImage parses
 * the formula and sets the foreground and background brushes. It then renders PNG bytes and
 * redraws them onto a fresh bitmap cleared to the background colour.
 */
using System;
using Grasshopper.Kernel;
using System.Drawing;
using WpfMath.Converters;
using System.IO;
using WpfMath;
using System.Windows.Controls;
namespace NorriNex
{
    public class GHLatexToPNG : GH_Component
    {
        public GHLatexToPNG()
          : base("Latex To PNG", "Latex2PNG",
              "Convert Latex formula to PNG",
              "Wizard", "A | Legacy")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads inputs by index, so this order (0 Latex to 7 Export) must match
            // its GetData calls.
            pManager.AddTextParameter("Latex", "", "Latex formula", GH_ParamAccess.item, @"E = m\,c^2");
            pManager.AddTextParameter("Folder", "", "", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Name", "", "", GH_ParamAccess.item, "");
            pManager.AddColourParameter("Text Color", "", "Text color", GH_ParamAccess.item, Color.Black);
            pManager.AddColourParameter("BackColor", "", "Background color", GH_ParamAccess.item, Color.White);
            pManager.AddNumberParameter("Scale", "", "Scale of the image", GH_ParamAccess.item, 60);
            pManager.AddNumberParameter("Padding", "", "Padding", GH_ParamAccess.item, 5);
            pManager.AddBooleanParameter("Export", "", "Use Button,Export PNG image", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string latex = "";
            string folder = "";
            string name = "";
            Color textcolor = Color.Black;
            Color backColor = Color.White;
            double scale = 60d;
            double space = 0d;
            bool export = false;

            // Every input has a default, so these return early only when a value can't be read or
            // converted; the component then sets no output at all.
            if (!DA.GetData(0, ref latex)) return;
            if (!DA.GetData(1, ref folder)) return;
            if (!DA.GetData(2, ref name)) return;
            if (!DA.GetData(3, ref textcolor)) return;
            if (!DA.GetData(4, ref backColor)) return;
            if (!DA.GetData(5, ref scale)) return;
            if (!DA.GetData(6, ref space)) return;
            if (!DA.GetData(7, ref export)) return;


            Bitmap im;
            // No separator is inserted, so the folder text must end with one. For example, folder
            // out\ and name f give out\f.png. An empty folder leaves just the name, a path
            // relative to the working directory.
            string path = folder + name + ".png";

            // A formula WpfMath can't parse, or any other failure while rendering, leaves im null.
            // The output is then null and nothing is saved.
            try
            {
                im = CreateImage(latex, scale, space, textcolor, backColor);
            }
            catch
            {
                im = null;
            }

            // The file is written only on a solve where Export is true, and a file with the same
            // path is overwritten.
            if (export)
            {
                if (im != null && path != null)
                    im.Save(path);
            }

            DA.SetData(0, im);
        }
        private Bitmap CreateImage(string strLatex, double scale, double space, Color tcolor, Color bcolor)
        {
            Bitmap img;
            var parser = WpfMath.Parsers.WpfTeXFormulaParser.Instance;
            var tex = parser.Parse(strLatex);
            // Only the RGB channels of the text colour are used, so the text is always opaque; the
            // background brush below keeps its alpha.
            var color = System.Windows.Media.Color.FromRgb(tcolor.R, tcolor.G, tcolor.B);
            var brush = new System.Windows.Media.SolidColorBrush(color);
            var wpfBrush = WpfMath.Rendering.WpfBrush.FromBrush(brush);
            tex.SetForeground(wpfBrush);
            var bcolor2 = System.Windows.Media.Color.FromArgb(bcolor.A, bcolor.R, bcolor.G, bcolor.B);
            var brush2 = new System.Windows.Media.SolidColorBrush(bcolor2);
            var wpfBrush2 = WpfMath.Rendering.WpfBrush.FromBrush(brush2);
            tex.SetBackground(wpfBrush2);

            // The padding value is passed as both the x and the y argument of the render.
            byte[] png = tex.RenderToPng(scale, space, space, "Arial");

            using (MemoryStream ms = new MemoryStream(png))
            {
                img = new Bitmap(ms);
                
            }
            // The decoded PNG is drawn unscaled onto a new bitmap of the same size and resolution.
            // That bitmap is first filled with the background colour, alpha included, so
            // transparent pixels of the render show that colour.
            Bitmap finalImg = new Bitmap(img.Width, img.Height);
            finalImg.SetResolution(img.HorizontalResolution, img.VerticalResolution);

            using (Graphics gfx = Graphics.FromImage(finalImg))
            {                
                gfx.Clear(bcolor);                
                gfx.DrawImageUnscaled(img, 0, 0);
              
            }

            
            return finalImg;
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.eins;
        /// <summary>
        /// Grasshopper identifies this component in saved documents by this GUID, so it has to stay
        /// the same.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7D2EE469-A216-460A-9A6E-BFCBD5862F72");
        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }

}
