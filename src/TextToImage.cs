/*
 * Renders a string in a chosen font, size and colours into a bitmap, outputs it from a Grasshopper
 * component, and can save it to a file. Each solve reads the seven inputs, builds a Font, and
 * DrawText replaces the shared img field with a new bitmap sized to the measured text.
 * SolveInstance then outputs a copy of img, because the next solve disposes the old one.
 */
using System;
using Grasshopper.Kernel;
using System.IO;
using System.Drawing;
namespace NorriNex
{
    public class TextToImage : GH_Component
    {
        /// <summary>
        /// Starts as a 1x1 bitmap so the first DrawText call has an image to make a Graphics from
        /// when it measures the text.
        /// </summary>
        Image img = new Bitmap(1, 1);
        public TextToImage()
          : base("Text To Image", "Txt2img",
              "Convert text to image",
              "Wizard", "A | Legacy")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order sets the indices 0 to 6 that SolveInstance reads with GetData;
            // the defaults apply when an input is left unconnected.
            pManager.AddTextParameter("Text", "", "", GH_ParamAccess.item, "Salam");
            pManager.AddTextParameter("Font", "", "", GH_ParamAccess.item, "Arial");
            pManager.AddIntegerParameter("Size", "", "", GH_ParamAccess.item, 10);
            pManager.AddColourParameter("Text Color", "", "", GH_ParamAccess.item, Color.Black);
            pManager.AddColourParameter("BackColor", "", "", GH_ParamAccess.item, Color.White);
            pManager.AddTextParameter("File name", "", "Path of the image", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Export", "", "Use Button, Save the image", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = "Salam";
            string fontName = "Arial";
            int fontSize = 10;
            Color textcolor = Color.Black;
            Color backColor = Color.White;
            string path = "";
            bool export = false;

            
            // Retrieve input data
            if (!DA.GetData(0, ref text)) return;
            if (!DA.GetData(1, ref fontName)) return;
            if (!DA.GetData(2, ref fontSize)) return;
            if (!DA.GetData(3, ref textcolor)) return;
            if (!DA.GetData(4, ref backColor)) return;
            if (!DA.GetData(5, ref path)) return;
            if (!DA.GetData(6, ref export)) return;
            Font font = new Font(fontName, fontSize);
            DrawText(text, font, textcolor, backColor);
            DA.SetData(0, new Bitmap(img)); // a copy: the next solve frees img
            if (export)
            {
                // Saves only on solves where Export is true, so a button input writes the file
                // once per press; the file comes from img, not from the copy that was output.
                img.Save(path);
            }                       
        }        
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.t2i;        
        public override Guid ComponentGuid => new Guid("CEB55BC5-00FF-4253-A81C-36725327464B");
        public override void CreateAttributes()
        {
            // Replaces the default component attributes with a custom class.
            m_attributes = new AttributesCustomGorComp(this);
        }
        private Image DrawText(String text, Font font, Color textColor, Color backColor)
        {
            // This Graphics is used only to measure the text and is disposed along with the old
            // image.
            Graphics drawing = Graphics.FromImage(img);

            //measure the string to see how big the image needs to be
            SizeF textSize = drawing.MeasureString(text, font);

            //free up the old image and graphics object
            img.Dispose();
            drawing.Dispose();

            //create a new image of the right size
            img = new Bitmap((int)textSize.Width, (int)textSize.Height);

            drawing = Graphics.FromImage(img);

            //paint the background
            drawing.Clear(backColor);

            //create a brush for the text
            Brush textBrush = new SolidBrush(textColor);

            drawing.DrawString(text, font, textBrush, 0, 0);
            drawing.Save();

            textBrush.Dispose();
            drawing.Dispose();
           
            // The new bitmap also stays in img, which is the field SolveInstance reads.
            return img;
        }
    }
}
