/*
 * Grasshopper component with no inputs that reports on the objects of the active canvas's
 * document, in one of four modes: every object, sliders, buttons or toggles. It keeps its own list
 * of document objects, seeded from the document on the first solve and then kept current by the
 * document's ObjectsAdded and ObjectsDeleted events, which also expire the solution. Each solve
 * rebuilds all four output trees from that list, then publishes only the one for the current mode
 * and renames the single output to match. The context menu combo box sets the mode flags, and Read
 * and Write persist them with the file. Live updates come from slider, solution-start and
 * canvas-click handlers that re-expire the component.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Special;
using NorriNex.Properties;
using System.Drawing;

namespace NorriNex
{
    public class UpdatedCanvas : GH_Component
    {
        /// <summary>
        /// Cleared after the first solve copies the document's objects; after that the list changes
        /// only through the add and delete event handlers.
        /// </summary>
        private bool isFirstSolution = true;
        /// <summary>
        /// Order matters: an object's position here is its branch index in the Components tree and
        /// its place in the slider, button and toggle lists.
        /// </summary>
        private List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();

        /// <summary>
        /// Mode flags. The menu sets exactly one of the four, but a new component has all four
        /// false, and SolveInstance then falls through to Components mode.
        /// </summary>
        private bool allComps = false;
        private bool sliderChoice = false;
        private bool buttonChoice = false;
        private bool toggleChoice = false;
        /// <summary>
        /// enableattr turns on recomputing on canvas left clicks in Components mode; attrenabled
        /// only decides whether the Attributes menu item is clickable.
        /// </summary>
        private bool enableattr = false;
        private bool attrenabled = true;

        /// <summary>
        /// One output cache per mode. All four are rebuilt on every solve, whatever the mode.
        /// </summary>
        private GH_Structure<GH_String> tree = new GH_Structure<GH_String>();
        private GH_Structure<GH_Number> slidersValues = new GH_Structure<GH_Number>();
        private GH_Structure<GH_Boolean> buttonsValues = new GH_Structure<GH_Boolean>();
        private GH_Structure<GH_Boolean> togglesValues = new GH_Structure<GH_Boolean>();
        /// <summary>
        /// Arguments are name, nickname, description, tab "Display" and panel "Wizard".
        /// </summary>
        public UpdatedCanvas () : base ("Components List", "UpComps", "Update Components List", "Display", "Wizard") { }

        public override bool IconCapableUI => false;
        public override Guid ComponentGuid => new Guid ("E5C95F81-A730-4C32-8CD3-1B8DF744E153");
        /// <summary>
        /// Places the component in the sixth group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override System.Drawing.Bitmap Icon {
            get {
                return Resources.cmp;
            }
        }

        public override void CreateAttributes () {
            // The component is drawn by a custom attributes class instead of the default one.
            m_attributes = new AttributesCustomGorComp (this);
        }

        public override void AppendAdditionalMenuItems (ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // The item is enabled only while attrenabled is true and shows a check mark while
            // enableattr is true.
            var overrideComponent = Menu_AppendItem(menu, "Attributes", EnableAttr, attrenabled, enableattr);

            ComboBox lineComboBox = new ComboBox
            {
                AutoSize = false,
                Width = 90,
                FlatStyle = FlatStyle.Standard,
            };

            TableLayoutPanel sizePanel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 140,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };

            Label sizeLabel = new Label
            {
                Text = "Type ",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };

            lineComboBox.Items.AddRange(new object[] { "Components", "Sliders", "Buttons", "Toggles" });
            // Index 0 is the default when no flag is set; the chain below then shows the saved
            // mode.
            lineComboBox.SelectedIndex = 0;

            // If a loaded file sets several flags, the first one in this order decides what the
            // combo box shows.
            if (allComps == true)
                lineComboBox.SelectedIndex = 0;
            else if (sliderChoice == true)
                lineComboBox.SelectedIndex = 1;
            else if (buttonChoice == true) 
                lineComboBox.SelectedIndex = 2;
            else if (toggleChoice == true) 
                lineComboBox.SelectedIndex = 3;

            sizePanel.Controls.Add(sizeLabel, 0, 0);
            sizePanel.Controls.Add(lineComboBox, 1, 0);
            // The label and combo box sit side by side in a two-column panel that is added to the
            // menu as one custom item.
            GH_DocumentObject.Menu_AppendCustomItem(menu, sizePanel);

            // SelectionChangeCommitted fires only when the user picks an entry, so setting
            // SelectedIndex above does not trigger a recompute.
            lineComboBox.SelectionChangeCommitted += new EventHandler((object sender, EventArgs e) =>
            {
                switch (lineComboBox.SelectedIndex)
                                {
                                    case 0:
                                        allComps = true;
                                        sliderChoice = false;
                                        buttonChoice = false;
                                        toggleChoice = false;
                                        // Only Components mode leaves the Attributes item enabled.
                                        // Other modes grey it out without clearing enableattr.
                                        attrenabled = true;
                                        break;
                                    case 1:
                                        allComps = false;
                                        sliderChoice = true;
                                        buttonChoice = false;
                                        toggleChoice = false;
                                        attrenabled = false;
                                        break;
                                    case 2:
                                        allComps = false;
                                        sliderChoice = false;
                                        buttonChoice = true;
                                        toggleChoice = false;
                                        attrenabled = false;
                                        break;
                                    case 3:
                                        allComps = false;
                                        sliderChoice = false;
                                        buttonChoice = false;
                                        toggleChoice = true;
                                        attrenabled = false;
                                        break;
                                }

                                // Recomputes at once so the output switches to the chosen mode's
                                // tree.
                                ExpireSolution(true);
            });
        }
        
        public void EnableAttr(object sender, EventArgs e)
        {
            // Flips the saved state shown as the menu check mark and recomputes.
            enableattr = !enableattr;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams (GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager) {
            // One tree output. Its nickname is fixed for users and is set from code on each solve
            // to name the current mode.
            pManager.AddGenericParameter ("Components", "", "", GH_ParamAccess.tree);
            pManager [0].MutableNickName = false;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader) {
            // Keys missing from the file leave the field at its current value, so files saved
            // without them load in the default mode.
            if (reader.ItemExists("AllComps")) allComps = reader.GetBoolean("AllComps");
            if (reader.ItemExists("SliderChoice")) sliderChoice = reader.GetBoolean("SliderChoice");
            if (reader.ItemExists("ButtonChoice")) buttonChoice = reader.GetBoolean("ButtonChoice");
            if (reader.ItemExists("ToggleChoice")) toggleChoice = reader.GetBoolean("ToggleChoice");
            if (reader.ItemExists("EnableAttributes")) enableattr = reader.GetBoolean("EnableAttributes");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer) {
            writer.SetBoolean("AllComps", allComps);
            writer.SetBoolean("SliderChoice", sliderChoice);
            writer.SetBoolean("ButtonChoice", buttonChoice);
            writer.SetBoolean("ToggleChoice", toggleChoice);
            writer.SetBoolean("EnableAttributes", enableattr);
            return base.Write(writer);
        }

        protected override void SolveInstance (IGH_DataAccess DA) {
            // The document comes from whichever canvas is active when the solve runs.
            GH_Canvas otherCanvas = Instances.ActiveCanvas;
            GH_Document gdoc = otherCanvas.Document;

            if (isFirstSolution) {
                objects.AddRange(gdoc.Objects);
                isFirstSolution = false;
            }

            // Removing before adding keeps exactly one subscription per handler across repeated
            // solves; removing a handler that is not attached does nothing.
            gdoc.ObjectsAdded -= Doc_ObjectsAdded;
            gdoc.ObjectsDeleted -= Doc_ObjectsDeleted;

            gdoc.ObjectsAdded += Doc_ObjectsAdded;
            gdoc.ObjectsDeleted += Doc_ObjectsDeleted;

            // Buttons and toggles raise no value event here, so in those modes the component
            // refreshes at the start of every document solution instead.
            if (buttonChoice || toggleChoice) {
                gdoc.SolutionStart -= DocChanged;
                gdoc.SolutionStart += DocChanged;
            } else {
                gdoc.SolutionStart -= DocChanged;
            }

            // All four caches are refreshed from the object list before one of them is chosen.
            AllObjects();
            Sliders();
            Toggles();
            Buttons();

            if (sliderChoice) {
                // Each slider gets one ValueChanged handler, so dragging any slider recomputes the
                // output.
                foreach (IGH_DocumentObject obj in objects) {
                    if (obj is GH_NumberSlider slider) {
                        slider.Slider.ValueChanged -= ValueChanged;
                        slider.Slider.ValueChanged += ValueChanged;
                    }
                }

                Params.Output[0].NickName = "Sliders";
                DA.SetDataTree(0, slidersValues);
            } else if (buttonChoice) {
                Params.Output[0].NickName = "Buttons";
                DA.SetDataTree(0, buttonsValues);
            } else if (toggleChoice) {
                Params.Output[0].NickName = "Toggles";
                DA.SetDataTree(0, togglesValues);
            } else {
                // The click handler is attached only in this mode, and only once enableattr has
                // been set.
                if (enableattr) {
                    otherCanvas.Click -= ExpireSol;
                    otherCanvas.Click += ExpireSol;
                }

                Params.Output[0].NickName = "Components";
                DA.SetDataTree(0, tree);
            }
        }

        private void OnAttributesChanged(IGH_DocumentObject sender, GH_AttributesChangedEventArgs e)
        {
            ExpireSolution(true);
        }

        private void ExpireSol (System.Object sender, EventArgs e) {
            // Only left clicks count. The cast assumes the canvas Click event supplies
            // MouseEventArgs.
            if (enableattr && ((MouseEventArgs)e).Button == MouseButtons.Left)
                ExpireSolution(true);
        }

        private void ValueChanged (object sender, GH_SliderEventArgs e)
        {
            // Slider handlers stay attached after a switch to another mode, and this check stops
            // them from recomputing there.
            if (sliderChoice) {
                ExpireSolution(true);
            }
        }
        private void DocChanged (object sender, GH_SolutionEventArgs e)
        {
            // Passing false expires without requesting another solution, so the solution that is
            // starting also recomputes this component.
            if (buttonChoice || toggleChoice)
                ExpireSolution(false);
        }

        /// <summary>
        /// New objects are appended, so the branch indices of objects already in the list do not
        /// change.
        /// </summary>
        private void Doc_ObjectsAdded (object sender, GH_DocObjectEventArgs e) {
            foreach (IGH_DocumentObject obj in e.Objects) {
                objects.Add(obj);
            }

            // The caches are cleared here and filled again by the solve that ExpireSolution(true)
            // schedules.
            if (tree == null) {
                tree = new GH_Structure<GH_String>();
            } else {
                tree.Clear();
            }

            if (slidersValues == null) {
                slidersValues = new GH_Structure<GH_Number>();
            } else {
                slidersValues.Clear();
            }

            if (buttonsValues == null) {
                buttonsValues = new GH_Structure<GH_Boolean>();
            } else {
                buttonsValues.Clear();
            }

            if (togglesValues == null) {
                togglesValues = new GH_Structure<GH_Boolean>();
            } else {
                togglesValues.Clear();
            }

            ExpireSolution(true);
        }

        /// <summary>
        /// Removing an object moves every later object down one index, so their branch paths in the
        /// Components tree change.
        /// </summary>
        private void Doc_ObjectsDeleted (object sender, GH_DocObjectEventArgs e) {
            foreach (IGH_DocumentObject obj in e.Objects) {
                objects.Remove(obj);
            }

            if (tree == null) {
                tree = new GH_Structure<GH_String>();
            } else {
                tree.Clear();
            }

            if (slidersValues == null) {
                slidersValues = new GH_Structure<GH_Number>();
            } else {
                slidersValues.Clear();
            }

            if (buttonsValues == null) {
                buttonsValues = new GH_Structure<GH_Boolean>();
            } else {
                buttonsValues.Clear();
            }

            if (togglesValues == null) {
                togglesValues = new GH_Structure<GH_Boolean>();
            } else {
                togglesValues.Clear();
            }

            ExpireSolution(true);
        }


        /// <summary>
        /// Writes one branch per object, with the object's list index as its path: name, nickname,
        /// category, subcategory, instance GUID, attribute bounds and pivot, seven strings in that
        /// order. For example, the third object in the list gets path {2}.
        /// </summary>
        private void AllObjects()
        {
            if (tree == null) {
                tree = new GH_Structure<GH_String>();
            } else {
                tree.Clear();
            }

            foreach (var obj in objects) {
                // IndexOf returns the first match, so the path is the object's first position in
                // the list.
                GH_Path path = new GH_Path(objects.IndexOf(obj));

                tree.Append(new GH_String(obj.Name), path);
                tree.Append(new GH_String(obj.NickName), path);
                tree.Append(new GH_String(obj.Category.ToString()), path);
                tree.Append(new GH_String(obj.SubCategory.ToString()), path);
                tree.Append(new GH_String(obj.InstanceGuid.ToString()), path);
                tree.Append(new GH_String(obj.Attributes.Bounds.ToString()), path);
                tree.Append(new GH_String(obj.Attributes.Pivot.ToString()), path);
            }
        }

        private void Sliders()
        {
            // All slider values go into the single branch {0}, in object-list order, so an output
            // value maps back to a slider only through that order.
            slidersValues.Clear();
            List<GH_Number> values = new List<GH_Number>();

            foreach (IGH_DocumentObject obj in objects) {
                if (obj is GH_NumberSlider slider) {
                    // The slider value is a decimal and is converted to double for GH_Number.
                    values.Add(new GH_Number((double)slider.Slider.Value));
                }
            }

            GH_Path path = new GH_Path(0);
            slidersValues.AppendRange(values, path);
        }

        /// <summary>
        /// Same layout as Sliders: one branch {0} with one boolean per button, in object-list
        /// order.
        /// </summary>
        private void Buttons()
        {
            buttonsValues.Clear();
            List<GH_Boolean> values = new List<GH_Boolean>();

            foreach (IGH_DocumentObject obj in objects) {
                if (obj is GH_ButtonObject button) {
                    // ButtonDown is true only while the button is held, so the captured value
                    // depends on when the solve runs.
                    values.Add(new GH_Boolean(button.ButtonDown));
                }
            }

            GH_Path path = new GH_Path(0);
            buttonsValues.AppendRange(values, path);
        }

        /// <summary>
        /// Same layout again: one branch {0} with each toggle's current value, in object-list
        /// order.
        /// </summary>
        private void Toggles()
        {
            togglesValues.Clear();
            List<GH_Boolean> values = new List<GH_Boolean>();

            foreach (IGH_DocumentObject obj in objects) {
                if (obj is GH_BooleanToggle toggle) {
                    values.Add(new GH_Boolean(toggle.Value));
                }
            }

            GH_Path path = new GH_Path(0);
            togglesValues.AppendRange(values, path);
        }
    }
}
