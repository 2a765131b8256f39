/*
 * A Grasshopper component that builds an animated GIF from a list of image file paths, with no
 * outputs. When Save is true and both folder and name are given, ConvertGIF loads the files with
 * Magick.NET, sets each frame's delay and disposal, reduces the colors to 256, optimizes the
 * frames, and writes "name.gif" into the folder. AttributesGif gives the component its own colors.
 * While the Objects channel renders, it swaps the global GH_Skin palettes for custom ones and puts
 * the saved ones back right after the base render.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using ImageMagick;
using System.Collections.Generic;
using System.Drawing;
using System;
using Point = System.Drawing.Point; // Correct Point structure
using Size = System.Drawing.Size; // Correct Size structure
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;

namespace NorriNex
{
    public class CreateGifComponent : GH_Component
    {
        public CreateGifComponent()
          : base("Create Gif", "Gif", "Create Gif", "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Input Images", "", "", GH_ParamAccess.list);
            pManager.AddTextParameter("Output Folder", "", "", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Delay ms", "", "", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("Save", "", "", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> inputImgs = new List<string>();
            string outputSaved = null;
            string name = null;
            int delay = 100;
            bool save = false;

            // The solve stops early if the image list cannot be read. Delay and Save have
            // defaults, so their checks below normally pass.
            if (!DA.GetDataList(0, inputImgs)) return;
            DA.GetData(1, ref outputSaved);
            DA.GetData(2, ref name);
            if (!DA.GetData(3, ref delay)) return;
            if (!DA.GetData(4, ref save)) return;

            // A zero delay becomes 10 ms, which is one hundredth of a second once converted below.
            if (delay == 0) delay = 10;

            // Without Save, a folder and a name, the solve does nothing and shows no message.
            // While Save stays true, each solve writes the file again.
            if (save && !string.IsNullOrEmpty(outputSaved) && !string.IsNullOrEmpty(name))
                ConvertGIF(inputImgs, outputSaved, name, delay);
        }

        private void ConvertGIF(List<string> inputImgs, string outputSaved, string name, int delay)
        {
            using (MagickImageCollection images = new MagickImageCollection())
            {
                foreach (var img in inputImgs)
                {
                    // Files are read in list order, and that order becomes the frame order.
                    images.Add(img);
                }

                foreach (var image in images)
                {
                    // Integer division truncates. 100 ms becomes 10, 25 ms becomes 2, and anything
                    // under 10 ms becomes 0.
                    image.AnimationDelay = (uint)(delay / 10); // GIF delays are in 1/100 s
                    // With Previous disposal, a frame's area is restored to its earlier state
                    // before the next frame is drawn.
                    image.GifDisposeMethod = GifDisposeMethod.Previous;
                }

                // The GIF format holds at most 256 palette colors, so the whole collection is
                // quantized to that limit before writing.
                var quantizeSettings = new QuantizeSettings { Colors = 256 };
                images.Quantize(quantizeSettings);

                images.Optimize();

                // ".gif" is appended to the given name, and Magick.NET picks the output format
                // from that extension.
                string gifOutputPath = System.IO.Path.Combine(outputSaved, name + ".gif");
                images.Write(gifOutputPath);
            }
        }

        protected override Bitmap Icon => Properties.Resources.gif;

        public override GH_Exposure Exposure => GH_Exposure.senary;

        public override Guid ComponentGuid => new Guid("EE444970-0820-43EC-A47F-7274124751F8");

        public override void CreateAttributes()
        {
            // Replaces the default attributes so the component is drawn with the custom palette
            // below.
            m_attributes = new AttributesGif(this);
        }
    }

    public class AttributesGif : GH_ComponentAttributes
    {
        public AttributesGif(GH_Component owner) : base(owner)
        {
        }

        protected override void Layout()
        {
            base.Layout();
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The saved styles stay null on other channels. On those channels the restore block is
            // skipped too, so the nulls are never written back.
            GH_PaletteStyle normalStandard = null;
            GH_PaletteStyle normalSelected = null;
            GH_PaletteStyle hiddenStandard = null;
            GH_PaletteStyle hiddenSelected = null;
            GH_PaletteStyle lockedStandard = null;
            GH_PaletteStyle lockedSelected = null;
            GH_PaletteStyle errorStandard = null;
            GH_PaletteStyle errorSelected = null;
            GH_PaletteStyle warningStandard = null;
            GH_PaletteStyle warningSelected = null;

            if (channel == GH_CanvasChannel.Objects)
            {
                normalStandard = GH_Skin.palette_normal_standard;
                normalSelected = GH_Skin.palette_normal_selected;
                hiddenStandard = GH_Skin.palette_hidden_standard;
                hiddenSelected = GH_Skin.palette_hidden_selected;
                lockedStandard = GH_Skin.palette_locked_standard;
                lockedSelected = GH_Skin.palette_locked_selected;
                errorStandard = GH_Skin.palette_error_standard;
                errorSelected = GH_Skin.palette_error_selected;
                warningStandard = GH_Skin.palette_warning_standard;
                warningSelected = GH_Skin.palette_warning_selected;

                // GH_Skin palettes are static and shared by every object on the canvas. They are
                // changed only around this component's base.Render and restored right after, so
                // other objects keep the normal look.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }

            // The base render draws the capsule with whatever palettes are current, which here are
            // the custom ones on the Objects channel.
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Skin.palette_normal_standard = normalStandard;
                GH_Skin.palette_normal_selected = normalSelected;
                GH_Skin.palette_hidden_standard = hiddenStandard;
                GH_Skin.palette_hidden_selected = hiddenSelected;
                GH_Skin.palette_locked_standard = lockedStandard;
                GH_Skin.palette_locked_selected = lockedSelected;
                GH_Skin.palette_error_standard = errorStandard;
                GH_Skin.palette_error_selected = errorSelected;
                GH_Skin.palette_warning_standard = warningStandard;
                GH_Skin.palette_warning_selected = warningSelected;
            }
        }
    }
}
