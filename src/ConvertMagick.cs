/*
 * Grasshopper component that takes an image file path and returns a Bitmap preview of it,
 * re-encoded as JPEG. When Save is true and a folder and name are given, it also writes the image
 * in a format picked by index from imageFormats. The quality set in the context-menu spinner lives
 * in the value field. It is applied to saved files, expires the solution when changed, and is
 * stored with the document through Read and Write. The Type input's named values come from the
 * same list, so its order sets both the labels and the indices that SolveInstance and ConvertImg
 * use.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System.Drawing;
using ImageMagick;
using System.Runtime.InteropServices;

namespace NorriNex
{
    public class ConvertImageComponent : GH_Component
    {
        /// <summary>
        /// Quality for saved images. The menu spinner keeps it between 10 and 100, but Read assigns
        /// it from the file without those limits.
        /// </summary>
        private int value = 80;
        /// <summary>
        /// Type values are positions in this list, so the default 19 selects Jpg. Icon sits at both
        /// 16 and 18, which gives two named values with the same label. The list holds 32 entries,
        /// and that count is the modulus used in SolveInstance.
        /// </summary>
        private List<MagickFormat> imageFormats = new List<MagickFormat>
        {
           MagickFormat.Aai, MagickFormat.Ai, MagickFormat.APng, MagickFormat.Arw, MagickFormat.Avif, MagickFormat.Avs,
           MagickFormat.Bmp, MagickFormat.Cin, MagickFormat.Cur, MagickFormat.Dcm, MagickFormat.Dcraw, MagickFormat.Dng,
           MagickFormat.Eps, MagickFormat.Exr, MagickFormat.Gif, MagickFormat.Hdr, MagickFormat.Icon, MagickFormat.Icb,
           MagickFormat.Icon, MagickFormat.Jpg, MagickFormat.Jpeg, MagickFormat.Pbm, MagickFormat.Pgx, MagickFormat.Pict,
           MagickFormat.Png, MagickFormat.Psd, MagickFormat.Svg, MagickFormat.Svgz, MagickFormat.Tga, MagickFormat.Tiff,
           MagickFormat.WebP, MagickFormat.Xpm,
        };

        public ConvertImageComponent() : base("Convert Image", "ConvertImg", "Convert Image", "Wizard", "A | Legacy")
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendSeparator(menu);

            // Create a NumericUpDown for quality input
            NumericUpDown imgQuality = new NumericUpDown
            {
                AutoSize = false,
                Width = 60,
                Value = (decimal)value,
                Minimum = 10,
                Maximum = 100,
                DecimalPlaces = 0
            };

            TableLayoutPanel panel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 140,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };

            // Add Label
            Label diameterLabel = new Label
            {
                Text = "Quality ",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            // One row: the label goes in column 0 and the spinner in column 1.
            panel.Controls.Add(diameterLabel, 0, 0);
            panel.Controls.Add(imgQuality, 1, 0);

            // Add panel as menu item
            Menu_AppendCustomItem(menu, panel);

            // Event: Update quality on value change
            imgQuality.ValueChanged += (sender, e) =>
            {
                // Each change reruns SolveInstance through ExpireSolution, so with Save true the
                // file is written again at the new quality.
                value = (int)imgQuality.Value;
                ExpireSolution(true);
            };
            // Marking the wheel event handled stops scrolling over the open menu from changing the
            // quality.
            imgQuality.MouseWheel += (sender, e) =>
            {
                ((HandledMouseEventArgs)e).Handled = true;
            };
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Must be a file path. CreateBmp checks that it exists and has a listed extension.
            pManager.AddTextParameter("Input Image", "", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Output Folder", "", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Image Name", "", "", GH_ParamAccess.item);
            // The default 19 maps to Jpg through the list index.
            pManager.AddIntegerParameter("Type", "", "", GH_ParamAccess.item, 19);
            pManager.AddBooleanParameter("Save", "", "", GH_ParamAccess.item, false);

            // Save, at index 4, stays required. An empty Input Image still ends the solve early,
            // because SolveInstance returns when GetData fails.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

            // Named values let the user pick a format by name. Each name maps to its list index,
            // which is why the value is an index and not the enum value.
            if (pManager[3] is Param_Integer param)
            {
                for (int i = 0; i < imageFormats.Count; i++)
                {
                    param.AddNamedValue(imageFormats[i].ToString(), i);
                }
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Output Image", "", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string inputImg = null, outputSaved = null, name = null;
            int type = 19;
            bool save = false;

            // Without an input path the solve ends with no output. Folder and name may be absent,
            // because saving is then skipped.
            if (!DA.GetData(0, ref inputImg)) return;
            DA.GetData(1, ref outputSaved);
            DA.GetData(2, ref name);
            if (!DA.GetData(3, ref type)) return;
            if (!DA.GetData(4, ref save)) return;

            // Wraps large indices into the list: for example 40 % 32 = 8, which is Cur. A negative
            // type stays negative under C#'s remainder, and ConvertImg's range check then returns
            // without writing.
            type = type % imageFormats.Count;
            // Conversion runs before the preview and apart from it. Its failures only add a
            // warning and do not stop the output.
            if (save && !string.IsNullOrEmpty(outputSaved) && !string.IsNullOrEmpty(name)) ConvertImg(inputImg, outputSaved, name, type);
            // The preview is built from the original input file, not the converted output, so it
            // ignores Type and the quality setting. It is null when the file is missing or
            // unsupported.
            Bitmap output = CreateBmp(inputImg);
            DA.SetData(0, output);
        }

        /// <summary>
        /// Loads the file with Magick.NET, switches format, applies the quality setting and writes
        /// to the output folder. Any load or write exception becomes a warning, so the solve
        /// carries on to the preview.
        /// </summary>
        private void ConvertImg(string inputImg, string outputSaved, string name, int format)
        {
            if (!string.IsNullOrEmpty(inputImg) && !string.IsNullOrEmpty(outputSaved) && !string.IsNullOrEmpty(name))
            {
                try
                {
                    using (MagickImage image = new MagickImage(inputImg))
                    {
                        if (format >= 0 && format < imageFormats.Count)
                        {
                            image.Format = imageFormats[format];
                        }
                        else
                        {
                            return;
                        }

                        image.Quality = (uint)value;
                        // The extension is the enum name as text, so index 19 writes name.Jpg and
                        // index 29 writes name.Tiff.
                        string outputPath = Path.Combine(outputSaved, name + "." + image.Format.ToString());
                        image.Write(outputPath);
                    }
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Image conversion failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Re-encodes the image as JPEG at quality 50 in memory, reloads those bytes, writes them
        /// to a second stream and opens that stream as a GDI+ Bitmap. Any exception yields null.
        /// </summary>
        private Bitmap CreateBmp(string inputImg)
        {
            if (!IsValidImageFile(inputImg))
            {
                return null;
            }

            try
            {
                byte[] imageData = null;
                using (MagickImage image = new MagickImage(inputImg))
                {
                    image.Format = MagickFormat.Jpeg;
                    image.Quality = 50; 
                    imageData = image.ToByteArray();
                }

                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    using (MagickImage image = new MagickImage(ms))
                    {
                        using (MemoryStream outputStream = new MemoryStream())
                        {
                            image.Write(outputStream);
                            outputStream.Seek(0, SeekOrigin.Begin);
                            using (Bitmap temp = new Bitmap(outputStream))
                            {
                                // A GDI+ Bitmap needs its source stream for its whole lifetime.
                                // Copying into a new Bitmap detaches the result from outputStream,
                                // which is disposed when the method returns.
                                return new Bitmap(temp);
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts only existing files whose extension parses case-insensitively as a MagickFormat
        /// that is in imageFormats. For example, photo.PNG becomes png, then Png, and passes. Each
        /// rejection adds its own warning.
        /// </summary>
        private bool IsValidImageFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File not found.");
                    return false;
                }

                // GetExtension includes the leading dot, which is trimmed before parsing.
                string extension = Path.GetExtension(filePath).ToLower();
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.TrimStart('.');

                    if (Enum.TryParse(extension, true, out MagickFormat format) && imageFormats.Contains(format))
                    {
                        return true;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported image format.");
                        return false;
                    }
                }

                // Reached when the path has no extension.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported image format.");
                return false;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "An error occurred: " + ex.Message);
                return false;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return global::NorriNex.Properties.Resources.cvrt2;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // senary places the component in the sixth group of its panel.
                return GH_Exposure.senary;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("8ABAFB9A-346A-404A-9A67-25E33A33CCBD"); }
        }

        // Read and Write methods for the quality setting
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A document saved without this key keeps the default of 80.
            if (reader.ItemExists("QualityValue"))
                value = reader.GetInt32("QualityValue");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Written under the same key that Read looks for.
            writer.SetInt32("QualityValue", value);
            return base.Write(writer);
        }

        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }
    }
}
