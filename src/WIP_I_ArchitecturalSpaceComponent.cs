/*
 * Keeps the state of an architectural space drawn on the Grasshopper canvas: fill colour, border
 * thickness, label, per-corner radii and styles, hatch and image settings, a background image, and
 * lists of doors and openings. The component has no inputs or outputs. Drawing and mouse handling
 * sit in ArchitecturalSpaceAttributes, which CreateAttributes installs, and the component reaches
 * it by casting m_attributes for door and opening placement, selection clearing and hinge points.
 * Menu handlers that change a property here record an undo event first, then call
 * ExpireSolution(true). Write and Read store all of this state in the document archive, and Read
 * fills in defaults for keys the archive lacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Linq;
namespace NorriNex
{
    public class ArchitecturalSpaceComponent : GH_Component
    {
        // Background image stored as byte array
        public byte[] ImageData { get; set; }

        // Cached image for drawing
        private Image _backgroundImage;

        // Delete icon for the context menu
        private static readonly Bitmap DeleteIcon;

        /// <summary>
        /// Runs once for the type and paints a 16×16 transparent bitmap with two anti-aliased
        /// Firebrick strokes, (4,4) to (12,12) and (4,12) to (12,4). They form an X that every
        /// instance shares.
        /// </summary>
        static ArchitecturalSpaceComponent()
        {
            // Initialize the delete icon
            DeleteIcon = new Bitmap(16, 16);
            // The Graphics is disposed when the block ends, but the bitmap itself is static
            // readonly and lives as long as the type.
            using (Graphics g = Graphics.FromImage(DeleteIcon))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen pen = new Pen(Color.Firebrick, 1.5f))
                {
                    g.DrawLine(pen, 4, 4, 12, 12);
                    g.DrawLine(pen, 4, 12, 12, 4);
                }
            }
        }

        // Exposes the background image
        public Image GetBackgroundImage()
        {
            // Check if we need to reset the image (if ImageData is null but _backgroundImage exists)
            if ((ImageData == null || ImageData.Length == 0) && _backgroundImage != null)
            {
                // Clear Image nulls only ImageData, so the cached bitmap is released here on the
                // next call. Without this, the old picture would keep being returned after its
                // data is gone.
                _backgroundImage.Dispose();
                _backgroundImage = null;
            }

            // If we have a cached image, return it
            if (_backgroundImage != null)
                return _backgroundImage;

            // Otherwise, create it from the byte array if available
            if (ImageData != null && ImageData.Length > 0)
            {
                // A decode failure from corrupt or unsupported bytes is caught here, so a bad
                // payload makes this method return null instead of throwing to the drawing code.
                try
                {
                    using (var ms = new MemoryStream(ImageData))
                    using (var img = Image.FromStream(ms))
                    {
                        // Copying into a new Bitmap detaches the cache from the MemoryStream. GDI+
                        // needs the source stream to stay open for the life of an image made by
                        // Image.FromStream, and both the stream and that image are disposed when
                        // this using block ends.
                        _backgroundImage = new Bitmap(img);
                    }
                }
                catch (Exception)
                {
                    // If there's an error loading the image, reset ImageData
                    ImageData = null;
                    if (_backgroundImage != null)
                    {
                        _backgroundImage.Dispose();
                        _backgroundImage = null;
                    }
                }
            }

            // The result is null when there is no data or decoding failed, so callers must handle
            // null.
            return _backgroundImage;
        }

        // Corner customization properties
        public float[] CornerRadii { get; private set; } = new float[4]; // TL, TR, BR, BL
        /// <summary>
        /// Indexed like CornerRadii. A new array holds the enum's zero value in every slot. The
        /// setter is private but the elements are writable, which is how Read fills them in place.
        /// </summary>
        public CornerStyle[] CornerStyles { get; private set; } = new CornerStyle[4];

        /// <summary>
        /// A new component starts with handles hidden, but Read turns them on when an archive has
        /// no ShowCornerHandles key.
        /// </summary>
        public bool ShowCornerHandles { get; set; } = false;

        // Properties for appearance
        public Color FillColor { get; set; } = Color.FromArgb(150, 192, 192, 192); // Default gray with alpha
        /// <summary>
        /// The menu spinner limits edits to 0 through 20, but Read accepts whatever integer is
        /// stored.
        /// </summary>
        public int BorderThickness { get; set; } = 4;
        public string LabelText { get; set; } = "Space";

        // Door related properties
        public List<Door> Doors { get; private set; } = new List<Door>();

        // Opening related properties
        public List<Opening> Openings { get; private set; } = new List<Opening>();

        // Hatch pattern style
        public SpaceHatchStyle HatchStyle { get; set; } = SpaceHatchStyle.None;
        /// <summary>
        /// The menu spinner limits edits to 0.1 through 10 in steps of 0.1. Read falls back to 1.0
        /// when the key is absent.
        /// </summary>
        public float HatchScale { get; set; } = 1.0f; // Scale factor for the hatch pattern

        // Image style properties
        public SpaceImageStyle ImageStyle { get; set; } = SpaceImageStyle.None;
        /// <summary>
        /// The menu spinner allows 0.1 through 20 with two decimals.
        /// </summary>
        public float ImageScale { get; set; } = 1.0f; // Scale factor for the image
        /// <summary>
        /// The menu spinner enforces this range in steps of 5, and Read falls back to 128 when the
        /// key is absent.
        /// </summary>
        public int ImageTransparency { get; set; } = 128; // 0 = fully transparent, 255 = fully opaque


        /// <summary>
        /// Flipped by ShowButtons and saved under the ShowButtons key.
        /// </summary>
        public bool showButtons = false;

        // Constructor
        public ArchitecturalSpaceComponent()
          : base("Architectural Space",
                "Space",
                "A resizable rectangle representing an architectural space. Can be customized with color and a label.",
                "Wizard",
                "A | Legacy")
        {
        }

        /// <summary>
        /// Grasshopper matches saved instances to this class by this GUID, so changing it stops
        /// existing documents from loading their spaces as this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("66293BA3-11DD-446D-BA7F-9B59F3710E66");
        /// <summary>
        /// octonary puts the component in the eighth exposure group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override Bitmap Icon => Properties.Resources.gshapes;
        /// <summary>
        /// Reported as zero, which matches SolveInstance doing no work.
        /// </summary>
        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        public override void CreateAttributes()
        {
            // The other members reach this object by casting m_attributes. If another attributes
            // type were installed, those casts would give null and door, opening and selection
            // actions would silently do nothing.
            m_attributes = new ArchitecturalSpaceAttributes(this);
        }

        /// <summary>
        /// Grasshopper calls this each time the context menu opens, so the Enabled flags, checked
        /// states and control values set below reflect the component's state at that moment.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // The base items come first, so the custom entries follow them.
            base.AppendAdditionalMenuItems(menu);

            // Place Door menu item
            Menu_AppendItem(menu, "Place Door", (s, e) =>
            {
                // Placement is handed to the attributes. The as-cast guards against m_attributes
                // being null or of another type.
                var attrs = m_attributes as ArchitecturalSpaceAttributes;
                if (attrs != null)
                    attrs.BeginPlacingDoor();
            });

            // Place Opening menu item
            Menu_AppendItem(menu, "Place Opening", (s, e) =>
            {
                var attrs = m_attributes as ArchitecturalSpaceAttributes;
                if (attrs != null)
                    attrs.BeginPlacingOpening();
            });

            Menu_AppendSeparator(menu);

            // Delete All Doors and Openings menu item
            var deleteAllMenuItem = Menu_AppendItem(menu, "Delete All Doors and Openings", (s, e) =>
            {
                // The guard avoids an empty undo entry and a needless refresh when there is
                // nothing to delete.
                if (Doors.Count > 0 || Openings.Count > 0)
                {
                    // Recording before the lists are cleared lets the undo snapshot hold the doors
                    // and openings that are about to be removed.
                    RecordUndoEvent("Delete All Doors and Openings");
                    Doors.Clear();
                    Openings.Clear();

                    // Selection state lives in the attributes, so it is reset here together with
                    // the emptied lists.
                    var attrs = m_attributes as ArchitecturalSpaceAttributes;
                    if (attrs != null)
                        attrs.ClearAllSelections();

                    ExpireSolution(true);
                    // Besides expiring, this tells any listener registered for this instance's
                    // named callback that the door and opening lists changed.
                    TriggerStateChangeNotification();
                }
            });
            // This is evaluated once while the menu is built, so the item is greyed out when both
            // lists are empty.
            deleteAllMenuItem.Enabled = Doors.Count > 0 || Openings.Count > 0;
            (m_attributes as ArchitecturalSpaceAttributes)?.AppendSelectionAndDeletionMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Corner handles menu item
            Menu_AppendItem(menu, "Show Corner Handles", (s, e) =>
            {
                // Recording before the toggle lets undo restore the previous visibility.
                RecordUndoEvent("Toggle Corner Handles");
                ShowCornerHandles = !ShowCornerHandles;
                ExpireSolution(true);
            }, true, ShowCornerHandles);

            Menu_AppendSeparator(menu);

            // Image controls
            Menu_AppendItem(menu, "Set Image...", (s, e) => SetImage());
            // Only ImageData is cleared here. GetBackgroundImage disposes the cached bitmap on its
            // next call.
            var clearImageItem = Menu_AppendItem(menu, "Clear Image", (s, e) =>
            {
                RecordUndoEvent("Clear Image");
                ImageData = null;
                ExpireSolution(true);
            });
            // The item is enabled whenever ImageData is non-null, even if the array is empty.
            clearImageItem.Enabled = ImageData != null;

            Menu_AppendSeparator(menu);

            // TableLayoutPanel with fixed height to prevent scroll controls
            TableLayoutPanel settingsPanel = new TableLayoutPanel()
            {
                ColumnCount = 2,
                RowCount = 6,  // 6 rows: image style, image scale, img alpha, hatch style, hatch scale, thickness
                AutoSize = true,
                Height = 175, // Set fixed height to accommodate all 6 rows
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // Image style row
            Label imageStyleLabel = new Label()
            {
                Text = "Image",
                Margin = new Padding(5, 5, 0, 0),
                Width = 70,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // DropDownList blocks free text, so SelectedItem can only be one of the enum names
            // added below.
            ComboBox imageStyleComboBox = new ComboBox()
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 100,
                Margin = new Padding(3)
            };

            // Add image style options
            imageStyleComboBox.Items.AddRange(Enum.GetNames(typeof(SpaceImageStyle)));
            // The current style is selected before the handler is attached, so opening the menu
            // does not fire SelectedIndexChanged and record a spurious undo event.
            imageStyleComboBox.SelectedItem = ImageStyle.ToString();
            imageStyleComboBox.SelectedIndexChanged += (s, e) =>
            {
                // The items come from Enum.GetNames, so each name parses back to its enum member.
                if (Enum.TryParse(imageStyleComboBox.SelectedItem.ToString(), out SpaceImageStyle imageStyle))
                {
                    RecordUndoEvent("Set Image Style");
                    ImageStyle = imageStyle;
                    ExpireSolution(true);
                }
            };

            // Column 0 holds the labels and column 1 the editors, in rows 0 through 5 in the order
            // listed for RowCount.
            settingsPanel.Controls.Add(imageStyleLabel, 0, 0);
            settingsPanel.Controls.Add(imageStyleComboBox, 1, 0);

            // Image scale row
            Label imageScaleLabel = new Label()
            {
                Text = "Img Scale",
                Margin = new Padding(5, 5, 0, 0),
                Width = 70,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Value is set inside the initializer, before ValueChanged is attached, so setting the
            // initial value records no undo.
            NumericUpDown imageScaleUpDown = new NumericUpDown()
            {
                Minimum = 0.1M,
                Maximum = 20.0M,
                Value = (decimal)ImageScale,
                Width = 100,
                Margin = new Padding(3),
                DecimalPlaces = 2,
                Increment = 0.1M
            };

            // Every spin step fires this handler, so clicking from 1.0 up to 1.5 records five undo
            // events and refreshes five times.
            imageScaleUpDown.ValueChanged += (s, e) =>
            {
                RecordUndoEvent("Set Image Scale");
                ImageScale = (float)imageScaleUpDown.Value;
                ExpireSolution(true);
            };

            settingsPanel.Controls.Add(imageScaleLabel, 0, 1);
            settingsPanel.Controls.Add(imageScaleUpDown, 1, 1);

            // Image transparency row
            Label transparencyLabel = new Label()
            {
                Text = "Img Alpha",
                Margin = new Padding(5, 5, 0, 0),
                Width = 70,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Value is set here, before the handler below is attached, so opening the menu changes
            // nothing.
            NumericUpDown transparencyUpDown = new NumericUpDown()
            {
                Minimum = 0,
                Maximum = 255,
                Value = ImageTransparency,
                Width = 100,
                Margin = new Padding(3),
                Increment = 5
            };

            // The (int) cast is exact because the spinner has no decimal places and a whole-number
            // increment.
            transparencyUpDown.ValueChanged += (s, e) =>
            {
                RecordUndoEvent("Set Image Transparency");
                ImageTransparency = (int)transparencyUpDown.Value;
                ExpireSolution(true);
            };

            settingsPanel.Controls.Add(transparencyLabel, 0, 2);
            settingsPanel.Controls.Add(transparencyUpDown, 1, 2);

            // Hatch style row
            Label hatchStyleLabel = new Label()
            {
                Text = "Hatch",
                Margin = new Padding(5, 5, 0, 0),
                Width = 70,
                TextAlign = ContentAlignment.MiddleLeft
            };

            ComboBox hatchComboBox = new ComboBox()
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 100,
                Margin = new Padding(3)
            };

            // Add hatch pattern options
            hatchComboBox.Items.AddRange(Enum.GetNames(typeof(SpaceHatchStyle)));
            // As with the image style, the selection is made before the handler is attached, so it
            // does not count as an edit.
            hatchComboBox.SelectedItem = HatchStyle.ToString();
            hatchComboBox.SelectedIndexChanged += (s, e) =>
            {
                if (Enum.TryParse(hatchComboBox.SelectedItem.ToString(), out SpaceHatchStyle hatchStyle))
                {
                    RecordUndoEvent("Set Hatch Style");
                    HatchStyle = hatchStyle;
                    ExpireSolution(true);
                }
            };

            settingsPanel.Controls.Add(hatchStyleLabel, 0, 3);
            settingsPanel.Controls.Add(hatchComboBox, 1, 3);

            // Hatch scale row
            Label hatchScaleLabel = new Label()
            {
                Text = "Hatch Scale",
                Margin = new Padding(5, 5, 0, 0),
                Width = 70,
                TextAlign = ContentAlignment.MiddleLeft
            };

            decimal min = 0.1M;
            decimal max = 10.0M;
            decimal value = (decimal)HatchScale;
            // NumericUpDown throws ArgumentOutOfRangeException when Value lies outside
            // Minimum..Maximum, so the stored scale is clamped for display first. A stored 12.0
            // shows as 10.00 and 0.05 as 0.10, while HatchScale itself stays unchanged until the
            // user edits the spinner.
            decimal clampedValue = Math.Max(min, Math.Min(max, value));

            NumericUpDown scaleUpDown = new NumericUpDown()
            {
                Minimum = min,
                Maximum = max,
                Value = clampedValue,
                Width = 100,
                Margin = new Padding(3),
                DecimalPlaces = 2,
                Increment = 0.1M
            };

            // Each step records its own undo event, the same as the image spinners.
            scaleUpDown.ValueChanged += (s, e) =>
            {
                RecordUndoEvent("Set Hatch Scale");
                HatchScale = (float)scaleUpDown.Value;
                ExpireSolution(true);
            };

            settingsPanel.Controls.Add(hatchScaleLabel, 0, 4);
            settingsPanel.Controls.Add(scaleUpDown, 1, 4);

            // Border thickness row
            Label thicknessLabel = new Label()
            {
                Text = "Thickness",
                Margin = new Padding(5, 5, 0, 0),
                Width = 70,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // BorderThickness is an int, so it converts to decimal without loss. A stored value
            // outside 0–20 would fall outside this spinner's range.
            NumericUpDown thicknessUpDown = new NumericUpDown()
            {
                Minimum = 0,
                Maximum = 20,
                Value = BorderThickness,
                Width = 100,
                Margin = new Padding(3)
            };

            thicknessUpDown.ValueChanged += (s, e) =>
            {
                RecordUndoEvent("Set Border Thickness");
                BorderThickness = (int)thicknessUpDown.Value;
                ExpireSolution(true);
                // Thickness is the only spinner that also raises the named state-change callback,
                // so outside listeners learn about border changes too.
                this.TriggerStateChangeNotification();
            };

            settingsPanel.Controls.Add(thicknessLabel, 0, 5);
            settingsPanel.Controls.Add(thicknessUpDown, 1, 5);

            // Add the settings panel to the menu
            Menu_AppendCustomItem(menu, settingsPanel);

            Menu_AppendSeparator(menu);

            // Color picker
            Menu_AppendColourPicker(menu, FillColor, ColorChanged);
        }

        // Method to set the image, downsizing large images

        private void SetImage()
        {
            // Keep the existing image data so it remains if no new image is set
            byte[] previousImageData = this.ImageData;

            // Create and show a file dialog for image selection
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                // The dialog is disposed by the using block whether or not a file is chosen.
                // Cancelling leaves ImageData untouched.
                dlg.Title = "Select Background Image";
                dlg.Filter = "Image Files(*.bmp;*.jpg;*.jpeg;*.gif;*.png)|*.BMP;*.JPG;*.JPEG;*.GIF;*.PNG";

                // Show the dialog and proceed only if the user selects a file
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Any exception from loading, resizing, encoding or refreshing lands in the
                    // catch below, which shows a message box and restores the earlier bytes.
                    try
                    {
                        // Maximum allowed dimension for any side
                        const int MAX_DIMENSION = 1024;

                        // Load the image from the selected file
                        using (Image img = Image.FromFile(dlg.FileName))
                        {
                            // Process the image to ensure it's not too large
                            Image processedImg = img;
                            // Tracks whether processedImg is a new bitmap owned here. When it is
                            // still img, the outer using disposes it and a second Dispose is
                            // avoided.
                            bool needToDispose = false;

                            // Only images whose larger side exceeds 1024 are resized. Smaller ones
                            // are re-encoded at their own size.
                            if (img.Width > MAX_DIMENSION || img.Height > MAX_DIMENSION)
                            {
                                // Calculate scale factor to fit within MAX_DIMENSION
                                float scale = Math.Min(MAX_DIMENSION / (float)img.Width, MAX_DIMENSION / (float)img.Height);
                                // Both sides use the same factor, which keeps the aspect ratio. A
                                // 4000×3000 image gives scale = min(1024/4000, 1024/3000) = 0.256
                                // and becomes 1024×768. The casts truncate, so a side can come out
                                // one pixel short.
                                int newWidth = (int)(img.Width * scale);
                                int newHeight = (int)(img.Height * scale);

                                // Create a smaller version of the image
                                Bitmap resized = new Bitmap(newWidth, newHeight);
                                using (Graphics g = Graphics.FromImage(resized))
                                {
                                    // HighQualityBicubic gives smoother downsampling than the
                                    // default mode, at some cost in time.
                                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    g.DrawImage(img, 0, 0, newWidth, newHeight);
                                }

                                // From here on the resized bitmap is encoded instead of the
                                // original.
                                processedImg = resized;
                                needToDispose = true;
                            }

                            // Save the image to a memory stream as JPEG data
                            using (MemoryStream ms = new System.IO.MemoryStream())
                            {
                                // Use JPEG format for better compression
                                ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageEncoders()
                                    .FirstOrDefault(c => c.FormatID == ImageFormat.Jpeg.Guid);

                                // Quality is the only encoder parameter. The resulting bytes are
                                // what Write stores in the document, so quality 75 keeps the saved
                                // file small.
                                EncoderParameters encoderParams = new EncoderParameters(1);
                                encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, 75L); // 75% quality
                                // JPEG has no alpha channel, so transparent areas of a PNG or GIF
                                // are flattened here. If no JPEG encoder were found, jpegCodec
                                // would be null and Save would throw into the catch.
                                processedImg.Save(ms, jpegCodec, encoderParams);

                                // Record undo event
                                RecordUndoEvent("Set Background Image");

                                // The cache is dropped right after the new bytes are stored, so
                                // GetBackgroundImage decodes the new image next time instead of
                                // returning the old one.
                                this.ImageData = ms.ToArray();
                                if (_backgroundImage != null)
                                {
                                    _backgroundImage.Dispose();
                                    _backgroundImage = null;
                                }
                            }

                            if (needToDispose)
                            {
                                processedImg.Dispose();
                            }
                        }

                        // Ensure we're using Tile style as the default when first setting an image
                        if (ImageStyle == SpaceImageStyle.None)
                        {
                            // Only None is replaced, with Tile. A style the user already chose is
                            // kept when the image changes.
                            ImageStyle = SpaceImageStyle.Tile;
                        }

                        // Refresh the component to display the new image
                        this.ExpireSolution(true);
                    }
                    catch (Exception ex)
                    {
                        // The error is shown to the user rather than rethrown, so a bad file does
                        // not break the menu action.
                        MessageBox.Show("Failed to load image: " + ex.Message,
                                        "Image Load Error",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        // ImageData is assigned only after encoding succeeds, so this restore
                        // matters when a later step throws, such as the refresh.
                        this.ImageData = previousImageData;
                    }
                }
            }
        }

        // Method to notify that the component state has changed
        public void TriggerStateChangeNotification()
        {
            // The instance GUID makes the callback name unique per component,
            // OnSpaceComponentChanged_ followed by the GUID string, so a listener registered for
            // one space is not fired by another.
            string componentId = this.InstanceGuid.ToString();
            string eventName = $"OnSpaceComponentChanged_{componentId}";

            // The event args are disposed after the call. Their single entry is keyed by the same
            // GUID string, with the value true.
            using (var args = new Rhino.Runtime.NamedParametersEventArgs())
            {
                args.Set(componentId, true);
                // Rhino runs whatever callback has been registered under eventName. The result is
                // not checked, so a missing listener is not an error.
                HostUtils.ExecuteNamedCallback(eventName, args);
            }
        }

        // Method to handle the ShowButtons event
        private void ShowButtons(object sender, EventArgs e)
        {
            // Unlike the menu handlers, this toggle records no undo event before refreshing.
            showButtons = !showButtons;
            ExpireSolution(true);
        }

        // Method to handle the ColorChanged event

        private void ColorChanged(GH_ColourPicker sender, GH_ColourPickerEventArgs e)
        {
            // Recording before the assignment lets undo restore the previous colour.
            RecordUndoEvent("Set Color");
            FillColor = e.Colour;
            ExpireSolution(true);
        }

        /// <summary>
        /// Returns GDI+ arc angles in degrees, a start angle and a signed sweep, for drawing a
        /// door's swing about its hinge. Without the custom attributes it returns (0, 0).
        /// </summary>
        public (float startAngle, float sweepAngle) GetDoorArcParameters(Door door)
        {
            if (m_attributes == null) return (0, 0);

            var attrs = m_attributes as ArchitecturalSpaceAttributes;
            if (attrs == null) return (0, 0);

            // Get the hinge point and calculate endpoints
            PointF hingePoint = attrs.GetHingePoint(door);

            // Set start and end angles based on door position and direction
            float vectorX = door.VectorX;
            // The signs of VectorX and VectorY choose one of four layouts. Any zero component, or
            // VectorX < 0 with VectorY > 0, falls to the final else.
            float vectorY = door.VectorY;

            // These are the canvas-space endpoints of the door leaf
            PointF arcStartEndpoint, arcEndEndpoint;

            // The leaf runs from straight down, hinge + (0, w), to straight right, hinge + (w, 0).
            // Atan2(w, 0) = 90° and Atan2(0, w) = 0°, so the result is start 90, sweep -90.
            if (vectorX > 0 && vectorY > 0) // TL horizontal
            {
                arcStartEndpoint = new PointF(hingePoint.X, hingePoint.Y + door.Width); // Bottom endpoint
                arcEndEndpoint = new PointF(hingePoint.X + door.Width, hingePoint.Y);   // Right endpoint
            }
            else if (vectorX > 0 && vectorY < 0) // TL vertical
            {
                // Start is Atan2(0, w) = 0° and end is Atan2(-w, 0) = -90°, so the sweep is -90.
                arcStartEndpoint = new PointF(hingePoint.X + door.Width, hingePoint.Y); // Right endpoint
                arcEndEndpoint = new PointF(hingePoint.X, hingePoint.Y - door.Width);   // Top endpoint
            }
            else if (vectorX < 0 && vectorY < 0) // BR horizontal
            {
                // Start is Atan2(-w, 0) = -90° and end is Atan2(0, -w) = 180°. The raw sweep of
                // 270 is turned into -90 by the normalisation below.
                arcStartEndpoint = new PointF(hingePoint.X, hingePoint.Y - door.Width); // Top endpoint
                arcEndEndpoint = new PointF(hingePoint.X - door.Width, hingePoint.Y);   // Left endpoint
            }
            else // BR vertical
            {
                // Start is Atan2(0, -w) = 180° and end is Atan2(w, 0) = 90°, so the sweep is -90.
                arcStartEndpoint = new PointF(hingePoint.X - door.Width, hingePoint.Y); // Left endpoint
                arcEndEndpoint = new PointF(hingePoint.X, hingePoint.Y + door.Width);   // Bottom endpoint
            }

            // Calculate angles from canvas coordinates (which have Y increasing downward)
            // Compute angle relative to hinge point first
            float startAngle = (float)(Math.Atan2(
                arcStartEndpoint.Y - hingePoint.Y,
                arcStartEndpoint.X - hingePoint.X) * 180.0 / Math.PI);

            // In GDI+, positive angle is clockwise (due to canvas coordinates)
            float endAngle = (float)(Math.Atan2(
                arcEndEndpoint.Y - hingePoint.Y,
                arcEndEndpoint.X - hingePoint.X) * 180.0 / Math.PI);

            // Calculate sweep angle 
            float sweepAngle = endAngle - startAngle;

            // Normalize sweep angle to be between -180 and 180 degrees
            if (sweepAngle > 180) sweepAngle -= 360;
            // After these two steps the sweep lies within [-180, 180]. With a positive Width, each
            // of the four layouts above yields -90.
            if (sweepAngle < -180) sweepAngle += 360;

            // Ensure the door always shows a quarter-circle arc
            if (Math.Abs(Math.Abs(sweepAngle) - 90f) > 0.001)
                sweepAngle = Math.Sign(sweepAngle) * 90;

            // The force-to-90 step uses Math.Sign, so a zero sweep stays zero. With Width 0 both
            // endpoints equal the hinge, Atan2(0, 0) is 0 for both, and the returned sweep is 0.
            return (startAngle, sweepAngle);
        }

        // Write method
        public override bool Write(GH_IWriter writer)
        {
            // ShowCornerHandles
            writer.SetBoolean("ShowCornerHandles", ShowCornerHandles);

            // CornerRadii
            var crChunk = writer.CreateChunk("CornerRadii");
            // Exactly four radii are written, under keys r0 to r3 in a CornerRadii chunk, which
            // matches the loop in Read.
            for (int i = 0; i < 4; i++)
            {
                crChunk.SetDouble("r" + i, CornerRadii[i]);
            }

            var csChunk = writer.CreateChunk("CornerStyles");
            for (int i = 0; i < 4; i++)
            {
                // Enums are stored as their integer values, so renumbering or reordering the enum
                // members would change how saved values map back on Read.
                csChunk.SetInt32("s" + i, (int)CornerStyles[i]);
            }

            writer.SetBoolean("ShowButtons", showButtons);
            writer.SetString("LabelText", LabelText);
            writer.SetDrawingColor("FillColor", FillColor);
            writer.SetInt32("BorderThickness", BorderThickness);
            writer.SetInt32("HatchStyle", (int)HatchStyle);
            writer.SetDouble("HatchScale", HatchScale);

            writer.SetInt32("ImageStyle", (int)ImageStyle);
            writer.SetDouble("ImageScale", ImageScale);
            writer.SetInt32("ImageTransparency", ImageTransparency);

            // Null or empty data writes no key, and Read then sets ImageData to null, so both
            // cases load back as null.
            if (ImageData != null && ImageData.Length > 0)
            {
                writer.SetByteArray("ImageData", ImageData);
            }

            // Save Doors collection
            writer.SetInt32("DoorCount", Doors.Count);
            // Each door becomes a chunk named Door with index i. Read finds them by DoorCount and
            // the same index, so the count and the chunks must stay in step.
            for (int i = 0; i < Doors.Count; i++)
            {
                var doorChunk = writer.CreateChunk("Door", i);
                doorChunk.SetDouble("RelativePosition", Doors[i].RelativePosition);
                doorChunk.SetInt32("Edge", (int)Doors[i].Edge);
                doorChunk.SetDouble("Width", Doors[i].Width);
                doorChunk.SetBoolean("IsOpenInward", Doors[i].IsOpenInward);
                doorChunk.SetBoolean("IsRightHand", Doors[i].IsRightHand);
                // Writing the vectors lets Read skip the fallback that derives them from
                // IsRightHand.
                doorChunk.SetDouble("VectorX", Doors[i].VectorX);
                doorChunk.SetDouble("VectorY", Doors[i].VectorY);
            }

            // Save Openings collection
            writer.SetInt32("OpeningCount", Openings.Count);
            for (int i = 0; i < Openings.Count; i++)
            {
                // Openings use the same count-plus-indexed-chunk layout as doors, but have only
                // position, edge and width.
                var openingChunk = writer.CreateChunk("Opening", i);
                openingChunk.SetDouble("RelativePosition", Openings[i].RelativePosition);
                openingChunk.SetInt32("Edge", (int)Openings[i].Edge);
                openingChunk.SetDouble("Width", Openings[i].Width);
            }

            // The base state is written after the custom keys, and Read likewise calls base.Read
            // last.
            return base.Write(writer);
        }

        // Read method
        public override bool Read(GH_IReader reader)
        {
            // Read Corner Radii
            if (reader.ItemExists("CornerRadius"))
            {
                // A single CornerRadius key takes precedence over the CornerRadii chunk and is
                // copied to all four corners. For example, 8.0 gives radii {8, 8, 8, 8}.
                float legacyRadius = (float)reader.GetDouble("CornerRadius");
                for (int i = 0; i < 4; i++) CornerRadii[i] = legacyRadius;
            }
            else if (reader.ChunkExists("CornerRadii"))
            {
                var cr = reader.FindChunk("CornerRadii");
                for (int i = 0; i < 4; i++)
                {
                    // A missing r key leaves that corner's current value in place rather than
                    // resetting it to zero.
                    if (cr.ItemExists("r" + i))
                        CornerRadii[i] = (float)cr.GetDouble("r" + i);
                }
            }

            if (reader.ChunkExists("CornerStyles"))
            {
                var cs = reader.FindChunk("CornerStyles");
                for (int i = 0; i < 4; i++)
                {
                    if (cs.ItemExists("s" + i))
                    {
                        // As with radii, a missing s key keeps the current style for that corner.
                        CornerStyles[i] = (CornerStyle)cs.GetInt32("s" + i);
                    }
                }
            }

            if (reader.ItemExists("ShowCornerHandles"))
            {
                ShowCornerHandles = reader.GetBoolean("ShowCornerHandles");
            }
            else
            {
                ShowCornerHandles = true; // Default to true when not stored
            }

            // Without the key, showButtons keeps whatever value it had before Read.
            if (reader.ItemExists("ShowButtons"))
                showButtons = reader.GetBoolean("ShowButtons");

            LabelText = reader.GetString("LabelText");

            if (reader.ItemExists("FillColor"))
                FillColor = reader.GetDrawingColor("FillColor");

            // FillColor and BorderThickness keep their current values when absent, whereas the
            // hatch and image settings below reset to fixed defaults.
            if (reader.ItemExists("BorderThickness"))
                BorderThickness = reader.GetInt32("BorderThickness");

            // Read hatch style properties
            if (reader.ItemExists("HatchStyle"))
            {
                HatchStyle = (SpaceHatchStyle)reader.GetInt32("HatchStyle");
            }
            else
            {
                HatchStyle = SpaceHatchStyle.None; // Default for existing components
            }

            if (reader.ItemExists("HatchScale"))
                HatchScale = (float)reader.GetDouble("HatchScale");
            else
                HatchScale = 1.0f;

            // Read the image style properties
            if (reader.ItemExists("ImageStyle"))
            {
                ImageStyle = (SpaceImageStyle)reader.GetInt32("ImageStyle");
            }
            else
            {
                ImageStyle = SpaceImageStyle.None; // Default for existing components
            }

            if (reader.ItemExists("ImageScale"))
                ImageScale = (float)reader.GetDouble("ImageScale");
            else
                ImageScale = 1.0f;

            if (reader.ItemExists("ImageTransparency"))
                ImageTransparency = reader.GetInt32("ImageTransparency");
            else
                ImageTransparency = 128;

            // Read the background image data
            if (reader.ItemExists("ImageData"))
            {
                // Stored bytes are taken as they are. Whether they decode is checked only later,
                // in GetBackgroundImage.
                ImageData = reader.GetByteArray("ImageData");
            }
            else
            {
                ImageData = null;
            }

            // Clear cached image to ensure it's recreated from new data
            _backgroundImage = null;

            // Read Doors collection
            Doors.Clear();
            // The list was emptied just above, so reading into an existing instance replaces its
            // doors instead of appending. Without a DoorCount key the list stays empty.
            if (reader.ItemExists("DoorCount"))
            {
                int doorCount = reader.GetInt32("DoorCount");
                for (int i = 0; i < doorCount; i++)
                {
                    // A missing Door chunk for an index is skipped, so the loaded list can be
                    // shorter than DoorCount.
                    GH_IReader doorChunk = reader.FindChunk("Door", i);
                    if (doorChunk != null)
                    {
                        Door door = new Door
                        {
                            RelativePosition = (float)doorChunk.GetDouble("RelativePosition"),
                            Edge = (EdgeLocation)doorChunk.GetInt32("Edge"),
                            Width = (float)doorChunk.GetDouble("Width"),
                            IsOpenInward = doorChunk.GetBoolean("IsOpenInward"),
                            IsRightHand = doorChunk.GetBoolean("IsRightHand")
                        };

                        // Read the direction vectors (with defaults for backward compatibility)
                        if (doorChunk.ItemExists("VectorX") && doorChunk.ItemExists("VectorY"))
                        {
                            door.VectorX = (float)doorChunk.GetDouble("VectorX");
                            door.VectorY = (float)doorChunk.GetDouble("VectorY");
                        }
                        else
                        {
                            // Default values if not present (for backward compatibility)
                            door.VectorX = door.IsRightHand ? 1 : -1;
                            // A right-hand door gets (1, 1), which GetDoorArcParameters treats as
                            // its first layout. A left-hand door gets (-1, 1), which falls to that
                            // method's final else.
                            door.VectorY = 1;
                        }
                        Doors.Add(door);
                    }
                }
            }

            // Read Openings collection
            Openings.Clear();
            if (reader.ItemExists("OpeningCount"))
            {
                int openingCount = reader.GetInt32("OpeningCount");
                for (int i = 0; i < openingCount; i++)
                {
                    // As with doors, an index with no matching chunk is skipped and reading goes
                    // on with the next one.
                    GH_IReader openingChunk = reader.FindChunk("Opening", i);
                    if (openingChunk != null)
                    {
                        Opening opening = new Opening
                        {
                            RelativePosition = (float)openingChunk.GetDouble("RelativePosition"),
                            Edge = (EdgeLocation)openingChunk.GetInt32("Edge"),
                            Width = (float)openingChunk.GetDouble("Width")
                        };
                        Openings.Add(opening);
                    }
                }
            }
            // Base state is read after the custom keys, mirroring the order in Write.
            return base.Read(reader);
        }

        // Required methods
        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
        /// <summary>
        /// No parameters are registered and nothing is computed, so the component's data lives in
        /// its properties and the archive rather than in outputs.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) { }
    }
}
