/*
 * Gathers the document's toggles, buttons, number sliders, WizardSliderComponent objects and
 * colour swatches into FoundControls, so the component can act as a remote for them.
 * ScanForControls builds that list in stages: it starts from the document or one named group,
 * keeps the supported control types, can drop controls with blank nicknames, and applies
 * FilterType. Menu edits, document add and delete events, and each solve all trigger a rescan.
 * Write saves the settings and the found control GUIDs. Read keeps those GUIDs in
 * _restoredControlIds until the next SolveInstance resolves them. CompZoom is a separate static
 * helper that centres the active canvas on one object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Drawing = System.Drawing;
using System.Drawing.Drawing2D;


namespace NorriNex
{
    /// <summary>
    /// Has no inputs or outputs, so all its work is side effects on FoundControls, runtime messages
    /// and layout.
    /// </summary>
    public class CanvasControllerComponent : GH_Component
    {
        /// <summary>
        /// Set by SubscribeToDocumentEvents and cleared by UnsubscribeFromDocumentEvents, so
        /// SolveInstance attaches the document handlers only while none are attached.
        /// </summary>
        private bool _subscribedToEvents = false;
        /// <summary>
        /// Filled by Read and emptied by the first SolveInstance after it, so saved GUIDs are
        /// resolved only once.
        /// </summary>
        private List<Guid> _restoredControlIds = new List<Guid>();


        /// <summary>
        /// Replaced with a new list on every scan, not edited in place. After a scan error it is an
        /// empty list.
        /// </summary>
        public List<IGH_DocumentObject> FoundControls = new List<IGH_DocumentObject>();
        /// <summary>
        /// The menu casts the combo box index straight to this enum, so its values must run 0, 1,
        /// 2… in declaration order to match Enum.GetNames.
        /// </summary>
        public ControlFilterType FilterType { get; set; } = ControlFilterType.All;
        /// <summary>
        /// When true, the scan drops controls whose NickName is null, empty or whitespace.
        /// </summary>
        private bool haveNickname = false;

        /// <summary>
        /// When not blank, the scan is limited to the members of the first group whose nickname
        /// matches, ignoring case. A blank value scans the whole document.
        /// </summary>
        public string groupName = string.Empty;
        public bool IsExpanded { get; private set; } = true;
        /// <summary>
        /// The menu limits this to 0.5–10 in steps of 0.1.
        /// </summary>
        public float zoomFactor = 2.0f;
        public bool zoomOnRightClick = false;
        /// <summary>
        /// Lower bound of the width spinner and the floor used for its starting value.
        /// </summary>
        public int minSize = 150; 


        /// <summary>
        /// Null means no width override. The reset button sets it back to null, and Read also
        /// treats a stored value of zero or less as null.
        /// </summary>
        public float? UserDefinedWidth
        {
            get;
            set;
        }


        public CanvasControllerComponent()
          : base("Canvas Remote", "CanvasRem",
                 "Creates an expandable remote for buttons, toggles, and sliders on the canvas.",
                 "Wizard", "C | Controls")
        {
        }

        /// <summary>
        /// Each control below writes directly to a field and then expires the solution, so changes
        /// take effect without a confirm step.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            // The check mark shows the current haveNickname value, and clicking it runs
            // NickNameExist.
            Menu_AppendItem(menu, "Only with NickName", NickNameExist, true, haveNickname);
            // Every edit in this text box calls textchanged, so the group filter is re-applied as
            // the user types.
            ToolStripTextBox NameItem = Menu_AppendTextItem(menu, groupName, null, textchanged, false);
            NameItem.Text = groupName;
            NameItem.Name = "Group Name";
            NameItem.ToolTipText = "Group Name";
            Menu_AppendSeparator(menu);

            TableLayoutPanel panel4 = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 200,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
            };

            Label lbl4 = new Label
            {
                Text = "Filter",
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Height = 25,
                Width = 90
            };

            // Create a ComboBox for list selection
            var filterComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 100,
                Margin = new Padding(3)
            };

            // Populate the ComboBox with filter types
            filterComboBox.Items.AddRange(Enum.GetNames(typeof(ControlFilterType)));
            // Uses the enum-to-index mapping in reverse, so the saved filter is selected when the
            // menu opens.
            filterComboBox.SelectedIndex = (int)FilterType; // Set initial selection
            filterComboBox.SelectedIndexChanged += (s, e) =>
            {
                this.FilterType = (ControlFilterType)filterComboBox.SelectedIndex;
                // The rescan runs before the solution expires so the new filter is already in
                // FoundControls when the component redraws.
                ScanForControls();
                this.ExpireSolution(true);
            };

            panel4.Controls.Add(lbl4, 0, 0);
            panel4.Controls.Add(filterComboBox, 1, 0);


            Menu_AppendCustomItem(menu, panel4);

            Menu_AppendSeparator(menu);


            // Width setting


            TableLayoutPanel panel1 = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 200,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
            };

            // Create and configure the label
            Label lbl = new Label
            {
                Text = "Width",
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Height = 25,
                Width = 90
            };

            // Create and configure the numerical slider (NumericUpDown)
            var numericUpDown = new NumericUpDown
            {
                Minimum = minSize,
                Maximum = 460,
                DecimalPlaces = 0,
                Increment = 10,
                Width = 100,
                Anchor = AnchorStyles.Left,
                Value = (decimal)(m_attributes != null ? Math.Max(minSize, m_attributes.Bounds.Width) : (UserDefinedWidth ?? 150)) // Initialize with user defined value or default
            };
            


            // The spinner starts at the current bounds width, raised to minSize if smaller. For
            // example, bounds 120 wide show 150. Without attributes it starts at UserDefinedWidth,
            // or 150 if that is null.
            panel1.Controls.Add(lbl, 0, 0);
            panel1.Controls.Add(numericUpDown, 1, 0);


            Menu_AppendCustomItem(menu, panel1);

            // Any change becomes a width override, and the layout is expired so the new width is
            // used on the next layout pass.
            numericUpDown.ValueChanged += (sender, e) =>
            {
                UserDefinedWidth = (float)numericUpDown.Value;
                Attributes.ExpireLayout();
                this.ExpireSolution(true);
            };

            // Given a fixed 80×24 size so the rounded border painted below fits it exactly.
            ToolStripButton resetwidthButton = new ToolStripButton
            {
                Text = "Reset Width",
                DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.FromArgb(245, 245, 245),
                AutoSize = false,
                Width = 80,
                Height = 24,
                AutoToolTip = false
            };

            resetwidthButton.Paint += (sender, e) =>
            {
                // Width and height are reduced by one so the one-pixel pen stays inside the
                // button's drawable area.
                using (GraphicsPath path = GetRoundedRectangle(0, 0, resetwidthButton.Width - 1, resetwidthButton.Height - 1, 8))
                {
                    using (Pen pen = new Pen(Color.Gray, 1))
                    {
                        e.Graphics.DrawPath(pen, path);
                    }
                }
            };

            // Clearing the override lets the layout fall back to its own width.
            resetwidthButton.Click += (sender, e) =>
            {
                UserDefinedWidth = null; // Clear the override
                Attributes.ExpireLayout(); // Mark component for repaint/layout recalculation
                this.ExpireSolution(true); // Recalculate component if needed (e.g., if scan runs)
            };

            menu.Items.Add(resetwidthButton);

            Menu_AppendSeparator(menu);


            // Add zoom factor slider to context menu
            TableLayoutPanel panel5 = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 200,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
            };

            // Create and configure the label
            Label zoomLabel = new Label
            {


                Text = "Zoom Factor",
                Anchor = AnchorStyles.Left,
                TextAlign = ContentAlignment.MiddleLeft,
                Height = 25, 
                Width = 90
            };

            // Starts from the current zoomFactor, which must be within 0.5–10 or setting Value
            // fails.
            var zoomUpDown = new NumericUpDown
            {
                Minimum = 0.5M,
                Maximum = 10.0M,
                DecimalPlaces = 1,
                Increment = 0.1M,
                Width = 100,
                Anchor = AnchorStyles.Left,
                Value = (decimal)zoomFactor
            };

            panel5.Controls.Add(zoomLabel, 0, 0);
            panel5.Controls.Add(zoomUpDown, 1, 0);


            Menu_AppendCustomItem(menu, panel5);
            // Marking the wheel event handled stops the spinner from changing the zoom when the
            // user scrolls over the open menu.
            zoomUpDown.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;

            zoomUpDown.ValueChanged += (sender, e) =>
            {
                zoomFactor = (float)zoomUpDown.Value;
                Attributes.ExpireLayout();
                this.ExpireSolution(true);
            };

        }



        /// <summary>
        /// The component makes no geometry, so preview and bake are turned off.
        /// </summary>
        public override bool IsPreviewCapable => false;
        public override bool IsBakeCapable => false;
        /// <summary>
        /// Builds a closed outline from four quarter arcs, clockwise from the top-left corner.
        /// width and height are used as the right and bottom coordinates. For example,
        /// (0,0,79,23,8) places 16×16 arc boxes at (0,0), (63,0), (63,7) and (0,7).
        /// </summary>
        private GraphicsPath GetRoundedRectangle(int x, int y, int width, int height, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
            path.AddArc(width - 2 * radius, y, radius * 2, radius * 2, 270, 90);
            path.AddArc(width - 2 * radius, height - 2 * radius, radius * 2, radius * 2, 0, 90);
            path.AddArc(x, height - 2 * radius, radius * 2, radius * 2, 90, 90);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Called on each text change, storing the raw text. Matching and blank handling happen
        /// later in ScanForControls.
        /// </summary>
        private void textchanged(GH_MenuTextBox sender, string newText)
        {
            groupName = newText;
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Recomputes only on the Return key and ignores other keys.
        /// </summary>
        private void keydown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.ExpireSolution(true);
            }
        }
        /// <summary>
        /// Flips the nickname filter, records an undo step named for it, then recomputes. The solve
        /// then rescans.
        /// </summary>
        private void NickNameExist(object sender, EventArgs e)
        {
            haveNickname = !haveNickname;// List Control Only with NickName
            RecordUndoEvent("Toggle NickName Filter");
            ExpireSolution(true);
        }

        // Method to toggle state from titlebar button
        public void ToggleExpandedState()
        {
            // Flipping the flag and expiring the solution makes the component redraw in its new
            // expanded or collapsed state.
            IsExpanded = !IsExpanded;
            // No need to store undo for this UI expansion state typically
            ExpireSolution(true); // Re-run attribute rendering
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component type when loading saved files, so
        /// changing it stops existing files from loading the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("98484449-F404-4B33-BF5A-5E436033007E");
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ctrls;

        /// <summary>
        /// Swaps in the custom attributes that draw the remote.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new CanvasControllerAttributes(this);
        }



        /// <summary>
        /// Saves the settings under fixed keys. The found controls are stored as a ControlCount
        /// entry plus ControlID_0, ControlID_1 and so on.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("HaveNickname", haveNickname);
            writer.SetString("GroupName", groupName);
            writer.SetBoolean("IsExpanded", IsExpanded);
            writer.SetBoolean("ZoomOnRightClick", zoomOnRightClick);
            // Stored as its integer value, so Read depends on the enum values staying the same.
            writer.SetInt32("FilterType", (int)FilterType);


            // Write the UserDefinedWidth override (if set)
            if (UserDefinedWidth.HasValue)
            {
                // Use SetDouble to preserve float/decimal precision
                writer.SetDouble("UserDefinedWidth", (double)UserDefinedWidth.Value);
            }



            // Store the IDs of the found controls
            var ids = FoundControls.Select(c => c.InstanceGuid).ToList();
            // Stores the count first so Read knows how many indexed keys to look for.
            writer.SetInt32("ControlCount", ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                writer.SetGuid("ControlID_" + i, ids[i]);
            }

            return base.Write(writer);
        }


        /// <summary>
        /// Mirrors Write. Settings that are missing keep their current values, except
        /// UserDefinedWidth, which becomes null.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {

            reader.TryGetBoolean("HaveNickname", ref haveNickname);
            reader.TryGetString("GroupName", ref groupName);
            IsExpanded = reader.GetBoolean("IsExpanded");
            reader.TryGetBoolean("ZoomOnRightClick", ref this.zoomOnRightClick);

            int filterTypeInt = 0;
            if (reader.TryGetInt32("FilterType", ref filterTypeInt))
            {
                this.FilterType = (ControlFilterType)filterTypeInt;
            }

            // Attempt to read the stored width override
            double storedWidth = -1.0; // Use -1 or double.NaN for indicating not set
            // For example, a stored 240.0 becomes an override of 240, while a stored 0 or -5 gives
            // null.
            if (reader.TryGetDouble("UserDefinedWidth", ref storedWidth))
            {
                // Check if the read value is valid (greater than zero) before assigning
                // This ensures that if we saved "no override", we read it back correctly
                if (storedWidth > 0)
                {
                    UserDefinedWidth = (float)storedWidth;
                }
                else
                {
                    // If saved value was <= 0 (meaning no override), ensure UserDefinedWidth is null
                    UserDefinedWidth = null;
                }
            }
            else
            {
                // If the key doesn't exist in the file, ensure UserDefinedWidth is null
                UserDefinedWidth = null;
            }



            // Cleared first so a repeated Read replaces the earlier IDs instead of adding to them.
            _restoredControlIds.Clear();
            int count = 0;
            if (reader.TryGetInt32("ControlCount", ref count))
            {
                for (int i = 0; i < count; i++)
                {
                    Guid currentId = Guid.Empty;
                    // A missing ControlID entry is skipped, so the restored list can be shorter
                    // than ControlCount.
                    if (reader.TryGetGuid("ControlID_" + i, ref currentId))
                    {
                        _restoredControlIds.Add(currentId);
                    }
                }
            }

            return base.Read(reader);
        }


        /// <summary>
        /// Has no outputs to set. Each solve refreshes FoundControls and makes sure the document
        /// events are connected.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.DisableGapLogic();

            GH_Document OnDoc = OnPingDocument();

            // Handle undefined doc
            if (OnDoc == null) return;


            // First priority: Try to resolve restored controls from serialized IDs
            if (_restoredControlIds.Any())
            {
                // Rebuilds the list from the saved IDs, keeping only objects that still exist and
                // are one of the five supported control types.
                FoundControls.Clear();
                foreach (Guid id in _restoredControlIds)
                {
                    IGH_DocumentObject obj = OnDoc.FindObject(id, true);
                    if (obj != null)
                    {
                        if (obj is GH_BooleanToggle ||
                            obj is GH_ButtonObject ||
                            obj is GH_NumberSlider ||
                            obj is WizardSliderComponent ||
                            obj is GH_ColourSwatch)
                        {
                            FoundControls.Add(obj);
                        }
                    }
                }
                // ScanForControls runs right after this and assigns a new FoundControls, so the
                // scan's result is the one that is kept.
                _restoredControlIds.Clear();
            }

            // Always perform initial scan
            ScanForControls();

            // Only subscribe to document events once
            if (!_subscribedToEvents)
            {
                SubscribeToDocumentEvents();
            }
        }

        /// <summary>
        /// Filters in order: group or whole document, supported control type, optional nickname
        /// check, FilterType, then objects that have attributes. The result is sorted by pivot Y,
        /// so controls higher on the canvas come first.
        /// </summary>
        public void ScanForControls()
        {
            GH_Document doc = OnPingDocument();

            // Handle undefined doc
            if (doc == null) return;

            try
            {
                // Clears earlier messages so a warning about a group that is no longer named does
                // not stay.
                ClearRuntimeMessages();

                // Filter by group if specified
                IEnumerable<IGH_DocumentObject> filteredObjects;

                if (!string.IsNullOrWhiteSpace(this.groupName))
                {
                    // If several groups share the nickname, only the first one found is used.
                    var targetGroup = doc.Objects.OfType<GH_Group>().FirstOrDefault(g =>
                        g.NickName != null && g.NickName.Equals(this.groupName, StringComparison.CurrentCultureIgnoreCase));

                    if (targetGroup != null)
                    {
                        // Member IDs that no longer resolve to an object are dropped by the null
                        // check.
                        filteredObjects = targetGroup.ObjectIDs
                                            .Select(id => doc.FindObject(id, false))
                                            .Where(obj => obj != null);
                    }
                    else
                    {
                        // A missing group gives a warning and an empty list, not a fall back to
                        // the whole document.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Group '{this.groupName}' not found.");
                        filteredObjects = Enumerable.Empty<IGH_DocumentObject>();
                    }
                }
                else
                {
                    // Falls back to an empty sequence if the document reports no object list.
                    filteredObjects = doc.Objects ?? Enumerable.Empty<IGH_DocumentObject>();
                }

                // First filter to find all valid controls (any nickname status)
                var allValidControls = filteredObjects
                    .Where(obj => obj != null &&
                          (obj is GH_BooleanToggle ||
                           obj is GH_ButtonObject ||
                           obj is GH_NumberSlider ||
                           obj is WizardSliderComponent ||
                           obj is GH_ColourSwatch));

                // Then apply nickname filter if needed
                var validControls = allValidControls;
                if (this.haveNickname)
                {
                    validControls = validControls.Where(ctrl =>
                        ctrl != null && !string.IsNullOrWhiteSpace(ctrl.NickName)); // Only with NickName
                }

                // Apply type filter
                switch (FilterType)
                {
                    case ControlFilterType.Toggles:
                        validControls = validControls.Where(c => c is GH_BooleanToggle);
                        break;
                    case ControlFilterType.Buttons:
                        validControls = validControls.Where(c => c is GH_ButtonObject);
                        break;
                    case ControlFilterType.Sliders:
                        validControls = validControls.Where(c => c is GH_NumberSlider || c is WizardSliderComponent);
                        break;
                    case ControlFilterType.ColorSwatches:
                        validControls = validControls.Where(c => c is GH_ColourSwatch);
                        break;
                    case ControlFilterType.All:
                    default:
                        // No extra filtering needed
                        break;
                }

                // Finish filtering by attribute and ordering
                FoundControls = validControls
                     .Where(c => c.Attributes != null)
                     .OrderBy(c => c.Attributes.Pivot.Y)
                     .ToList();





                // Expiring the layout lets the attributes resize for the new number of controls.
                if (m_attributes != null)
                {
                    m_attributes.ExpireLayout();
                }

            }
            catch (Exception ex)
            {
                // A failed scan leaves an empty list, so no controls are shown.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error scanning controls: " + ex.Message);
                FoundControls = new List<IGH_DocumentObject>();
            }
        }

        /// <summary>
        /// Sets the zoom first and then centres on the object's bounds. For example, bounds at
        /// (100,50) sized 40×20 centre the view on (120,60). It returns without changes if there is
        /// no active canvas or the ID is not found.
        /// </summary>
        public static void CompZoom(Guid id,float z)
        {
            // Get reference to the active canvas
            GH_Canvas canvas = Grasshopper.Instances.ActiveCanvas;
            if (canvas == null) return;

            // Find the object by ID
            var targetObj = canvas.Document.FindObject(id, true);
            if (targetObj == null) return;

            // Set the zoom factor
            canvas.Viewport.Zoom = z;

            // Center the viewport on the object
            RectangleF bounds = targetObj.Attributes.Bounds;
            canvas.Viewport.MidPoint = new PointF(
                bounds.X + bounds.Width / 2,
                bounds.Y + bounds.Height / 2
            );

            // Refresh the canvas
            canvas.Refresh();
        }

        /// <summary>
        /// Only marks itself subscribed when a document exists, so a later SolveInstance can try
        /// again.
        /// </summary>
        private void SubscribeToDocumentEvents()
        {
            GH_Document doc = OnPingDocument();
            if (doc != null)
            {
                // Subscribe to objects added and removed events
                doc.ObjectsAdded += OnDocumentObjectsAdded;
                doc.ObjectsDeleted += OnDocumentObjectsDeleted;
                _subscribedToEvents = true;
            }
        }

        /// <summary>
        /// Resets the flag so the handlers can be attached again if the component returns to a
        /// document.
        /// </summary>
        private void UnsubscribeFromDocumentEvents()
        {
            GH_Document doc = OnPingDocument();
            if (doc != null)
            {
                doc.ObjectsAdded -= OnDocumentObjectsAdded;
                doc.ObjectsDeleted -= OnDocumentObjectsDeleted;
                _subscribedToEvents = false;
            }
        }

        /// <summary>
        /// Groups also trigger a rescan because a new group can match groupName.
        /// </summary>
        private void OnDocumentObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            // Only trigger a rescan if relevant objects were added
            if (e.Objects.Any(obj =>
                obj is GH_BooleanToggle ||
                obj is GH_ButtonObject ||
                obj is GH_NumberSlider ||
                obj is WizardSliderComponent ||
                obj is GH_ColourSwatch ||
                obj is GH_Group))
            {
                ScanForControls();
                this.ExpireSolution(true);
            }
        }

        /// <summary>
        /// Deleting a group or control changes what the scan finds, so either one triggers a
        /// rescan.
        /// </summary>
        private void OnDocumentObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            // Only trigger a rescan if relevant objects were deleted
            if (e.Objects.Any(obj =>
                obj is GH_BooleanToggle ||
                obj is GH_ButtonObject ||
                obj is GH_NumberSlider ||
                obj is WizardSliderComponent ||
                obj is GH_ColourSwatch ||
                obj is GH_Group))
            {
                ScanForControls();
                this.ExpireSolution(true);
            }
        }




        /// <summary>
        /// Subscribes and scans straight away so the remote is filled before the first solve.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            SubscribeToDocumentEvents();
            ScanForControls();
        }

        /// <summary>
        /// Detaches the handlers before the base removal runs, while OnPingDocument can still
        /// return the document.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            UnsubscribeFromDocumentEvents();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// No inputs are registered. The component gets its controls by scanning the document, not
        /// through wires.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
    }
}
