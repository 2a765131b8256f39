/*
 * Hosts live Rhino viewports as WinForms panels that float on the Grasshopper canvas beside a
 * small button-shaped component. SolveInstance creates or reuses one panel, viewport control and
 * label per solve iteration, and AfterSolveInstance disposes stored panels past the count used. On
 * each object-layer render, the attributes draw a toggle button and call UpdateViewportPosition,
 * which resizes and moves every panel to follow canvas zoom and pan. Context-menu controls change
 * the size factors, projection, display mode and lock state and apply them to all stored panels at
 * once. Document and canvas events hide the panels while their document is not shown and restore
 * them on return, and Write and Read persist the settings.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Display;
using RhinoWindows;
using RhinoWindows.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorriNex.Properties;

namespace NorriNex
{
    public class ViewportDisplayComponent : GH_Component
    {
        /// <summary>
        /// Counts the SolveInstance runs that reached the end of the method; AfterSolveInstance
        /// keeps this many stored panels and disposes any at higher indices.
        /// </summary>
        int m_used_count;
        private Point lastMousePosition;
        /// <summary>
        /// ID of the document that owns this component, captured on each solve; the document and
        /// canvas event handlers compare against it to decide whether to hide or restore panels.
        /// </summary>
        private Guid docId;
        private Guid compId;

        public ViewportDisplayComponent() : base("Viewport Display", "ViewportDisplay", "Display viewport on canvas", "Wizard", "B | Extra")
        {
            // Each entry holds the panel, its viewport control, its caption label, the visibility
            // flag at creation and the control's Enabled state at creation. LockUnlock uses the
            // last item to restore the control when unlocking.
            m_items = new List<Tuple<Panel, ViewportControl, Label, bool, bool>>();
            isResizing = false;

            // Defaults apply until Read overwrites them. Factors of 6 and 3 give a first panel of
            // 60 by 30 pixels until the first render rescales it, and index 0 selects the first
            // entry of both the view and mode lists.
            showViewport = true;
            wfactor = 6;
            hfactor = 3;
            viewId = 0;
            modeId = 0;
            viewname = "Perspective";
            modename = "Wireframe";
            enablePanel = true;
            lockunlock = false;
            zoomextents = false;
            isCursorMoving = false;
            isClicked = false;

            // viewNames and views are parallel lists that viewId indexes together, so an entry
            // added to one needs a matching entry at the same position in the other.
            viewNames = new List<string> { "Perspective", "Top", "Bottom", "Back", "Front" };
            modeNames = new List<string> { "Wireframe", "Shaded" };

            views = new List<DefinedViewportProjection> { DefinedViewportProjection.Perspective,
                DefinedViewportProjection.Top,
                DefinedViewportProjection.Bottom,
                DefinedViewportProjection.Back,
                DefinedViewportProjection.Front
            };

            _documentStates = new Dictionary<Guid, (bool panelVisible, bool showViewport)>();

            // The custom attributes replace the standard layout with a fixed 40 by 60 box and draw
            // the toggle button; each render they also reposition the panels.
            this.Attributes = new ViewportDisplayAttributes(this);

            // These static events are subscribed per instance here and unsubscribed in
            // RemovedFromDocument, so the component keeps receiving them until that method runs.
            Instances.CanvasCreated += OnCanvasCreated;
            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

            // If no canvas exists yet, OnCanvasCreated attaches the DocumentChanged handler once a
            // canvas is created.
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged += OnDocumentChanged;
            }
        }


        List<Tuple<Panel, ViewportControl, Label, bool, bool>> m_items;
        bool isResizing;
        public bool showViewport;
        double wfactor;
        double hfactor;
        int viewId;
        int modeId;
        public string viewname;
        string modename;
        public bool enablePanel;
        public bool lockunlock;
        public bool zoomextents;
        public bool isCursorMoving;
        public bool isClicked;
        List<string> viewNames;
        List<string> modeNames;
        List<DefinedViewportProjection> views;
        /// <summary>
        /// Holds the saved panel visibility and showViewport flag per document ID. It is written
        /// when the owning document is switched away from, added or removed, and read back when the
        /// canvas switches to that document again.
        /// </summary>
        private readonly Dictionary<Guid, (bool panelVisible, bool showViewport)> _documentStates;



        public override Guid ComponentGuid => new Guid("1E3915E4-9CAD-4ECD-91D9-AFA238EB2A75");

        protected override Bitmap Icon
        {
            get
            {
                // Decodes the embedded image bytes into a new bitmap on each access.
                using (var stream = new System.IO.MemoryStream(Resources.viewport))
                {
                    return new Bitmap(stream);
                }
            }
        }

        public override bool IconCapableUI => false;

        public override bool IsBakeCapable => false;

        public override bool IsPreviewCapable => false;

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        /// <summary>
        /// Adds Lock View and Zoom Extents items, checked according to the current flags, followed
        /// by an embedded table of two size spinners and view and mode combo boxes. Each control
        /// handler writes its field first and then, if any panels exist, applies the new value to
        /// all of them.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

           
            GH_DocumentObject.Menu_AppendSeparator(menu);
            

            
            ToolStripMenuItem lockItem = GH_DocumentObject.Menu_AppendItem(menu, "Lock View", LockUnlock, enabled: true, lockunlock);
            ToolStripMenuItem zoomItem = GH_DocumentObject.Menu_AppendItem(menu, "Zoom Extents", ZoomExtents, enabled: true, zoomextents);
            
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Has four rows, one per setting, with labels in column 0 and inputs in column 1; the
            // fixed 160 by 114 size holds all four rows inside the menu.
            var panel = new TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 4,
                AutoSize = false,
                Height = 114,
                BackColor = Color.Transparent,
                Width = 160
            };

            
            var labelw = new Label
            {
                Text = "W Scale  ",
                AutoSize = true,
                Anchor = AnchorStyles.Right
                
            };
            // Accepts values from 1 to 100 in steps of 0.1 and starts at the current width factor.
            var numericUpDownw = new NumericUpDown
            {
                Minimum = 1,
                Maximum = 100,
                DecimalPlaces = 1,
                Value = (decimal)wfactor,
                Increment = 0.1m, 
                Width = 80,
                Anchor = AnchorStyles.Left
                
            };

            panel.Controls.Add(labelw, 0, 0);
            panel.Controls.Add(numericUpDownw, 1, 0);


            var labelh = new Label
            {
                Text = "H Scale  ",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            var numericUpDownh = new NumericUpDown
            {
                Minimum = 1,
                Maximum = 100,
                DecimalPlaces = 1,
                Value = (decimal)hfactor,
                Increment = 0.1m, // step size for increments
                Width = 80,
                Anchor = AnchorStyles.Left
            };

            panel.Controls.Add(labelh, 0, 1);
            panel.Controls.Add(numericUpDownh, 1, 1);


            var label1 = new Label
            {
                Text = "View  ",
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            var comboBox1 = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 80,
                Anchor = AnchorStyles.Left
            };
            comboBox1.Items.AddRange(viewNames.ToArray());
            // The selection is set before the SelectedIndexChanged handler is attached below, so
            // opening the menu does not trigger a projection change.
            comboBox1.SelectedIndex = viewId;

            panel.Controls.Add(label1, 0, 2);
            panel.Controls.Add(comboBox1, 1, 2);


            var label2 = new Label
            {
                Text = "Mode  ",
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            var comboBox2 = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 80,
                Anchor = AnchorStyles.Left
            };
            comboBox2.Items.AddRange(modeNames.ToArray());
            comboBox2.SelectedIndex = modeId;

            panel.Controls.Add(label2, 0, 3);
            panel.Controls.Add(comboBox2, 1, 3);


            GH_DocumentObject.Menu_AppendCustomItem(menu, panel);

            // Marking the wheel event handled keeps scrolling over the open menu from changing the
            // spinner value.
            numericUpDownw.MouseWheel += (sender, e) => { ((HandledMouseEventArgs)e).Handled = true; };
            // Sets the width to the factor times 10 pixels, so 6.5 gives 65.
            // UpdateViewportPosition recomputes every panel's size from the factor on the next
            // object render, so this width lasts only until then.
            numericUpDownw.ValueChanged += (sender, e) =>
            {
                this.wfactor = Convert.ToDouble(numericUpDownw.Value);
                if (m_items == null || m_items.Count == 0) return;
                foreach (var item in m_items)
                {
                    Panel itemPanel = item.Item1;
                    itemPanel.Width = (int)(wfactor * 10);
                }
                
            };
            numericUpDownh.MouseWheel += (sender, e) => { ((HandledMouseEventArgs)e).Handled = true; };
            numericUpDownh.ValueChanged += (sender, e) =>
            {
                this.hfactor = Convert.ToDouble(numericUpDownh.Value);
                if (m_items == null || m_items.Count == 0) return;
                foreach (var item in m_items)
                {
                    Panel itemPanel = item.Item1;
                    itemPanel.Height = (int)(hfactor * 10);
                }

            };
            // The index comparison ignores re-selecting the current entry. On a real change, each
            // label is rewritten with the view name, keeping the Locked suffix while locked, and
            // each viewport gets the matching projection before it repaints.
            comboBox1.SelectedIndexChanged += (sender, e) =>
            {
                if (viewId != comboBox1.SelectedIndex)
                {
                    viewId = comboBox1.SelectedIndex;
                    if (m_items == null || m_items.Count == 0) return;
                    foreach (var item in m_items)
                    {
                        var viewportControl = item.Item2;
                        var viewportLabel = item.Item3;
                        if(!lockunlock)
                            viewportLabel.Text = viewNames[viewId];
                        else
                            viewportLabel.Text = $"{viewNames[viewId]} (Locked)";

                        viewportControl.Viewport.SetProjection(views[viewId], viewNames[viewId],true);
                        viewportControl.Refresh();
                    }
                }
            };
            // The selected index goes straight into the array from RhinoDisplayModes rather than
            // being looked up by the name shown in the combo box, so the applied mode follows the
            // order in which Rhino returns its display modes.
            comboBox2.SelectedIndexChanged += (sender, e) =>
            {
                if (modeId != comboBox2.SelectedIndex)
                {
                    modeId = comboBox2.SelectedIndex;
                    if (m_items == null || m_items.Count == 0) return;
                    foreach (var item in m_items)
                    {
                        var viewportControl = item.Item2;
                        viewportControl.Viewport.DisplayMode = RhinoDisplayModes()[modeId];
                        viewportControl.Refresh();
                    }
                }
            };
        }

        /// <summary>
        /// Flips the lock flag and updates every panel. A locked panel gets a sunken border, a
        /// Locked suffix on its label and a disabled viewport control that ignores mouse input.
        /// Unlocking restores the Enabled state saved in the tuple's fifth item at creation.
        /// </summary>
        private void LockUnlock(object sender, EventArgs e)
        {
            lockunlock = !lockunlock;

            if (m_items == null || m_items.Count == 0) return;
            foreach (var item in m_items)
            {
                Panel panel = item.Item1;
                var viewportControl = item.Item2;
                var viewportLabel = item.Item3;
                var viewportBool = item.Item5;
                viewportControl.Enabled = lockunlock ? false : viewportBool;
                panel.BorderStyle = lockunlock ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
                viewportLabel.Text = lockunlock ? $"{viewNames[viewId]} (Locked)" : viewNames[viewId];
            }

        }
        /// <summary>
        /// Resets each viewport's lens to 50 mm, zooms to the extents of the model and then
        /// repaints the control.
        /// </summary>
        public void ZoomExtents(object sender, EventArgs e)
        {
            if (m_items == null || m_items.Count == 0) return;

            foreach (var item in m_items)
            {
                var control = item.Item2;
                control.Viewport.Camera35mmLensLength = 50;
                control.Viewport.ZoomExtents();
                control.Viewport.ZoomExtents();
                control.Refresh();
            }
        }





        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// Runs once per iteration with no inputs or outputs. Its job is to make sure a panel
        /// exists for this iteration index and carries the current display mode.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // docId is refreshed before the early return, so the document handlers know the owning
            // document even after a button-triggered solve.
            docId = OnPingDocument().DocumentID;
            // The attributes set isClicked just before they expire the solution for a button click
            // or double-click. That solve clears the flag and returns without creating panels or
            // adding to m_used_count.
            if (isClicked)
            {
                isClicked = false;
                return;
            }

            compId = InstanceGuid;

            Panel panel;
            ViewportControl viewportControl;


            // A new panel is built only when the stored list is shorter than this iteration index
            // plus one. For iteration 0 with an empty list, this creates the first entry;
            // otherwise the stored entry at that index is reused.
            if (m_items.Count < DA.Iteration + 1)
            {
                viewportControl = new ViewportControl
                {
                    Dock = DockStyle.Fill
                };
                viewportControl.Viewport.ZoomExtents();

                
                panel = new Panel
                {
                    BorderStyle = lockunlock ? BorderStyle.Fixed3D : BorderStyle.FixedSingle,
                    Size = new Size((int)(wfactor * 10), (int)(hfactor * 10)),
                    Visible = showViewport,
                };

                // The label is added to the panel before the viewport control, so it sits in front
                // of the filled control in WinForms z-order, at 5,5 in the top-left corner.
                Label viewportLabel = new Label
                {
                    Text = lockunlock ? $"{viewNames[viewId]} (Locked)" : viewNames[viewId],
                    ForeColor = Color.Black,
                    BackColor = Color.Transparent,
                    AutoSize = true,
                    Location = new Point(5, 5),
                    Padding = new Padding(4, 0, 4, 0)
                };
                viewportLabel.Font = new Font("Arial", 6, FontStyle.Regular);

                // Layout is suspended while the panel and its children are added to the canvas, so
                // the canvas lays out only once, when ResumeLayout runs.
                Instances.ActiveCanvas.SuspendLayout();
                panel.Controls.Add(viewportLabel);
                panel.Controls.Add(viewportControl);
                Instances.ActiveCanvas.Controls.Add(panel);
                // The tuple records the control's Enabled value before the lock check below can
                // disable it, so unlocking later returns the control to this state.
                m_items.Add(new Tuple<Panel, ViewportControl, Label, bool, bool> (panel, viewportControl, viewportLabel, showViewport, viewportControl.Enabled));
                if (lockunlock) viewportControl.Enabled = false;

                viewportControl.Viewport.SetProjection(views[viewId], viewNames[viewId], true);

                Instances.ActiveCanvas.ResumeLayout();
            }
            else
            {
                panel = m_items[DA.Iteration].Item1;
                viewportControl = m_items[DA.Iteration].Item2;
            }

            // The display mode is reapplied on every counted solve, for new and reused panels
            // alike, so it follows a modeId set from the menu or read from a file.
            viewportControl.Viewport.DisplayMode = RhinoDisplayModes()[modeId];
            m_used_count++;
        }

        /// <summary>
        /// When a document with the owning ID is added to the server, saves the current visibility
        /// state for it and hides all panels.
        /// </summary>
        private void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc.DocumentID == docId)
            {
                _documentStates[docId] = (IsPanelVisible(), showViewport);
                SetPanelVisibility(false);
                showViewport = false;
            }
        }

        /// <summary>
        /// When the owning document is removed, saves its visibility state and hides the panels.
        /// They stay hidden until a canvas switch back to that document restores the saved state.
        /// </summary>
        private void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc.DocumentID == docId)
            {
                _documentStates[docId] = (IsPanelVisible(), showViewport);
                SetPanelVisibility(false);
                showViewport = false; 
            }
        }

        /// <summary>
        /// A new canvas gets the DocumentChanged handler. Existing panels are hidden and
        /// showViewport is cleared, so the panels stay out of sight until a switch to the owning
        /// document shows them.
        /// </summary>
        private void OnCanvasCreated(GH_Canvas canvas)
        {
            if (canvas != null)
            {
                canvas.DocumentChanged += OnDocumentChanged;
                SetPanelVisibility(false);
                showViewport = false;
            }
        }

        /// <summary>
        /// Handles a document switch in two independent checks, so a switch from the owning
        /// document to itself first saves and hides, then restores the state just saved.
        /// </summary>
        private void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            if (sender == null) return;

            // Save the state of panel visibility when switching away
            if (e.OldDocument?.DocumentID == docId)
            {
                _documentStates[docId] = (IsPanelVisible(), showViewport);
                SetPanelVisibility(false);
                showViewport = false;
            }

            // Restore the saved state when switching back
            if (e.NewDocument?.DocumentID == docId)
            {
                // With no saved state for the document, the panels are shown and showViewport is
                // set to true.
                if (_documentStates.TryGetValue(docId, out var state))
                {
                    SetPanelVisibility(state.panelVisible);
                this.showViewport = state.showViewport;
                }
                else 
                {
                    SetPanelVisibility(true);
                    this.showViewport = true;
                }
            }
        }

        /// <summary>
        /// Sets Visible on each stored panel, skipping null and disposed panels, and swallows a
        /// disposal that happens between the check and the assignment. showViewport is left for the
        /// caller to update.
        /// </summary>
        public void SetPanelVisibility(bool visibility)
        {
            if (m_items != null )
            {
                foreach (var item in m_items)
                {
                    if (item.Item1 != null && !item.Item1.IsDisposed)
                    {
                        try
                        {
                            item.Item1.Visible = visibility;
                        }
                        catch (ObjectDisposedException)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when at least one stored panel is visible; a null or empty list gives
        /// false.
        /// </summary>
        private bool IsPanelVisible()
        {
            return m_items != null && m_items.Any(item => item.Item1.Visible);
        }

        /// <summary>
        /// Trims the stored list to its first m_used_count entries: each panel beyond that is
        /// removed from the canvas, hidden and disposed, and then its range is dropped from the
        /// list. For example, with three stored entries and a count of 2, only the entry at index 2
        /// is disposed and removed.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            for (int i = m_used_count; i < m_items.Count; i++)
            {
                Panel panel = m_items[i].Item1;
                Instances.ActiveCanvas.Controls.Remove(panel);
                panel.Hide();
                panel.Dispose();
                
            }
            int cnt = m_used_count;
            int num = m_items.Count - cnt;
            if (num > 0)
                m_items.RemoveRange(cnt, num);

            base.AfterSolveInstance();
        }

        /// <summary>
        /// Unsubscribes the static and canvas events added in the constructor, then removes and
        /// disposes every panel and empties the list, so no panel stays on the canvas after the
        /// component is deleted.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            Instances.CanvasCreated -= OnCanvasCreated;
            Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved -= OnDocumentRemoved;

            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged -= OnDocumentChanged;
            }

            if (m_items != null)
            {
                foreach (var item in m_items)
                {
                    if (item.Item1 != null && !item.Item1.IsDisposed)
                    {
                        try
                        {
                            if (Instances.ActiveCanvas != null)
                            {
                                Instances.ActiveCanvas.Controls.Remove(item.Item1);
                            }
                            item.Item1.Hide();
                            item.Item1.Dispose();
                        }
                        catch (ObjectDisposedException)
                        {
                            
                        }
                    }
                }
                m_items.Clear();
            }


            base.RemovedFromDocument(document);
        }
        /// <summary>
        /// Fetches Rhino's display mode list on each call; the menu handler and SolveInstance both
        /// index it with modeId.
        /// </summary>
        private static DisplayModeDescription[] RhinoDisplayModes()
        {
            DisplayModeDescription[] DisplayModes = DisplayModeDescription.GetDisplayModes();
            return DisplayModes;
        }

        private static void ChangeDisplayMode(RhinoViewport viewport, int id)
        {
            viewport.DisplayMode = RhinoDisplayModes()[id];
            viewport.ZoomExtents();
        }



        private void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && IsOnBorder(e.Location))
            {
                isResizing = true;
                lastMousePosition = e.Location;
            }
        }

        private void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (isResizing)
            {
                var control = sender as Panel;
                if (control != null)
                {
                    int newWidth = control.Width + (e.X - lastMousePosition.X);
                    int newHeight = control.Height + (e.Y - lastMousePosition.Y);
                    control.Size = new Size(Math.Max(100, newWidth), Math.Max(100, newHeight));
                }
            }
        }

        private void Panel_MouseUp(object sender, MouseEventArgs e)
        {
            if (isResizing)
            {
                isResizing = false;
            }
        }

        private bool IsOnBorder(Point location)
        {
            return (location.X >= m_items[0].Item1.Width - 10 || location.Y >= m_items[0].Item1.Height - 10);
        }
        /// <summary>
        /// Draws the component as a fixed 40 by 60 box with a Viewport toggle button and handles
        /// clicks on that button; each object-layer render also repositions the floating panels.
        /// </summary>
        private class ViewportDisplayAttributes : GH_ComponentAttributes
        {
            private readonly ViewportDisplayComponent _owner;

            public ViewportDisplayAttributes(ViewportDisplayComponent owner) : base(owner)
            {
                _owner = owner;
                previousPivot = owner.Attributes.Pivot;
            }


            private System.Drawing.PointF previousPivot = System.Drawing.PointF.Empty;
            /// <summary>
            /// Double-clicks outside the button toggle lockcomp. While it is set, Render clears the
            /// selection on every draw and the caption turns red.
            /// </summary>
            bool lockcomp = false;

            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {

                // The toggle hit area is 27 by 22 canvas units. With the 40 by 60 bounds from
                // Layout, it starts 6 units from the left edge and 5 units from the top.
                RectangleF buttonRectangle = new RectangleF(Bounds.Right - 34, Bounds.Bottom - 55, 27, 22);

                if (e.Button == MouseButtons.Left && buttonRectangle.Contains(e.CanvasLocation))
                {
                    // Toggles the visibility and enabled state of every panel directly, then
                    // expires the solution with isClicked set, so that solve returns early instead
                    // of touching the panels.
                    _owner.showViewport = !_owner.showViewport;

                    foreach (var item in _owner.m_items)
                    {
                        var panel = item.Item1;
                        panel.Visible = _owner.showViewport;
                        panel.Enabled = _owner.showViewport;
                    }
                    _owner.isClicked = true;

                    _owner.ExpireSolution(true);
                    
                    return GH_ObjectResponse.Handled;
                }

                return base.RespondToMouseDown(sender, e);
            }

            public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                RectangleF buttonRectangle = new RectangleF(Bounds.Right - 34, Bounds.Bottom - 55, 27, 22);

                // Any left double-click outside the toggle button toggles lockcomp; a double-click
                // inside it falls through to the default handling.
                if (e.Button == MouseButtons.Left && !buttonRectangle.Contains(e.CanvasLocation))
                {
                    lockcomp = !lockcomp;
                    _owner.isClicked = true;
                    _owner.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }
                return base.RespondToMouseDoubleClick(sender, e);
            }


            private void ZoomExtents(ViewportControl viewportControl)
            {
                viewportControl.Viewport.Camera35mmLensLength = 50;
                viewportControl.Viewport.ZoomExtents();
                viewportControl.Refresh();
            }

            /// <summary>
            /// Replaces the icon with a 1 by 1 bitmap and fixes the bounds at 40 by 60 canvas
            /// units, keeping the top-left corner computed by the base layout.
            /// </summary>
            protected override void Layout()
            {
                base.Layout();
                _owner.SetIconOverride(new Bitmap(1, 1));

                float height = 60;

                Bounds = new RectangleF(Bounds.Left, Bounds.Top, 40, height);
            }

            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {

                // Clearing Selected before drawing keeps a locked component from appearing
                // selected.
                if (lockcomp) this.Selected = false;

                base.Render(canvas, graphics, channel);
                // Button drawing and panel repositioning run only on the Objects channel, once per
                // canvas repaint, which is how the panels follow canvas pan and zoom.
                if (channel == GH_CanvasChannel.Objects)
                {
                    RenderViewportButton(graphics);

                    UpdateAllViewports();

                }
            }

            private void RenderViewportButton(Graphics graphics)
            {

                string text = "Viewport";
                Color brushcolor = Color.Black;
                if(lockcomp)  brushcolor = Color.Red;
                
                using (Font font = new Font("Arial", 8, FontStyle.Regular))
                {

                    // The button is blue while the panels are shown and light gray while they are
                    // hidden.
                    Color buttonColor = _owner.showViewport ? Color.DeepSkyBlue : Color.LightGray;

                    // The drawn rectangle sits one unit inside the hit rectangle used in
                    // RespondToMouseDown and measures 26 by 25 rather than 27 by 22.
                    Rectangle buttonRectangle = new Rectangle((int)(Bounds.Right - 33), (int)(Bounds.Bottom - 54), 26, 25);
                    using (GH_Capsule capsule = GH_Capsule.CreateCapsule(buttonRectangle, GH_Palette.Transparent, 6, 10))
                    {
                        capsule.HighlightShape.Reset();
                        capsule.HighlightShape.AddPath(capsule.OutlineShape, true);
                        capsule.Render(graphics, buttonColor);
                    }

                    SizeF textSize = graphics.MeasureString(text, font);
                    // Centers the caption horizontally over the component and places it above the
                    // top edge. Since Bottom equals Top plus 60, y works out to Top minus 40 plus
                    // half of 60 minus the text height, for example Top minus 16 for text 12 units
                    // tall.
                    float x = Bounds.Right - (41) + (Bounds.Width - textSize.Width) / 2;
                    float y = Bounds.Bottom - (100) + (Bounds.Height - textSize.Height) / 2;
                    graphics.DrawString(text, font, new SolidBrush(brushcolor), new PointF(x, y));
                }

            }

            public void UpdateAllViewports()
            {
                _owner.UpdateViewportPosition();
            }
        }

        /// <summary>
        /// Sizes every panel to the component bounds times the canvas zoom times the width and
        /// height factors, and anchors it 5 canvas units right of the component at its top edge,
        /// projected into canvas control coordinates. For example, 40 by 60 bounds at zoom 1 with
        /// factors 6 and 3 give a 240 by 180 pixel panel.
        /// </summary>
        private void UpdateViewportPosition()
        {
            if (m_items == null || m_items.Count == 0) return;

            float zoom = Instances.ActiveCanvas.Viewport.Zoom;
            RectangleF compBounds = this.Attributes.Bounds;

            int scaledWidth = (int)(compBounds.Width * zoom * wfactor);
            int scaledHeight = (int)(compBounds.Height * zoom * hfactor);

            PointF compositionalPosition = new PointF(compBounds.Right + 5, compBounds.Top);
            PointF mirroredposition = Instances.ActiveCanvas.Viewport.ProjectPoint(compositionalPosition);

            foreach (var item in m_items)
            {
                if (item.Item1 != null)
                {
                    Panel parentPanel = item.Item1;
                    parentPanel.Size = new Size(scaledWidth, scaledHeight);
                    parentPanel.Location = new Point((int)mirroredposition.X, (int)mirroredposition.Y);
                    // The padding and the label font also scale with zoom, so at zoom 2 the
                    // padding is 6 pixels and the label font is 12 points.
                    parentPanel.Padding = new Padding((int)(3 * zoom));

                }

                if (item.Item2 != null)
                {
                    Label textLabel = item.Item3;
                    textLabel.Font = new Font("Arial", 6 * zoom, FontStyle.Regular);
                }

            }


        }

        /// <summary>
        /// Stores the size factors, visibility, resize flag, view and mode indices and names, and
        /// the lock flag under the keys that Read looks up.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetDouble("WidthFactor", wfactor);
            writer.SetDouble("HeightFactor", hfactor);
            writer.SetBoolean("ShowViewportBool", showViewport);
            writer.SetBoolean("ResizeBool",isResizing);

            writer.SetInt32("ViewID", viewId);
            writer.SetInt32("ModeID", modeId);
            writer.SetString("ViewName", viewname);
            writer.SetString("ModeName", modename);

            writer.SetBoolean("LockUnlockVP", lockunlock);

            return base.Write(writer);
        }
        /// <summary>
        /// Reads each value only when its key exists, so a file without a key keeps the constructor
        /// default for that field. The loaded fields feed new panels in SolveInstance and panel
        /// sizes in UpdateViewportPosition.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("WidthFactor"))
                wfactor = reader.GetDouble("WidthFactor");
            if (reader.ItemExists("HeightFactor"))
                hfactor = reader.GetDouble("HeightFactor");
            if (reader.ItemExists("ShowViewportBool"))
                showViewport = reader.GetBoolean("ShowViewportBool");
            if (reader.ItemExists("ResizeBool"))
                isResizing = reader.GetBoolean("ResizeBool");

            if (reader.ItemExists("ViewID"))
                viewId = reader.GetInt32("ViewID");
            if (reader.ItemExists("ModeID"))
                modeId = reader.GetInt32("ModeID");
            if (reader.ItemExists("ViewName"))
                viewname = reader.GetString("ViewName");
            if (reader.ItemExists("ModeName"))
                modename = reader.GetString("ModeName");

            if (reader.ItemExists("LockUnlockVP"))
                lockunlock = reader.GetBoolean("LockUnlockVP");

            return base.Read(reader);
        }
    }
}
