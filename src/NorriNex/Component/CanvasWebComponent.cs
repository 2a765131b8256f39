/*
 * Hosts live web browser panels on the Grasshopper canvas. Each panel is a WinForms Panel that
 * holds a WebView2, an address TextBox and an Open button. The component has no inputs or outputs:
 * SolveInstance builds or rebuilds one panel per iteration into m_items, and AfterSolveInstance
 * disposes any entries past m_used_count. The custom attributes draw a toggle button that shows or
 * hides the panels, and on each wires-channel paint they resize and move the last panel next to
 * the component, following the canvas zoom. Context-menu controls change the size factors, the
 * page zoom and the preset link, and Write/Read persist the factors, the visibility and the zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;
using Rhino;
using Rhino.Display;
using Grasshopper;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Panel = System.Windows.Forms.Panel;
using Button = System.Windows.Forms.Button;
using Control = System.Windows.Forms.Control;

namespace NorriNex
{
    public class CanvasWebComponent : GH_Component
    {
        /// <summary>
        /// Replaces the standard component look with a fixed 40 by 60 box that holds a clickable
        /// toggle capsule and a label, and sets a lock mode on double-click.
        /// </summary>
        private class CanvasWebAttributes : GH_ComponentAttributes
        {
            private readonly CanvasWebComponent _owner;
            private PointF previousPivot = PointF.Empty;
            /// <summary>
            /// Flipped by a double-click outside the button. While true, Render clears Selected on
            /// every paint and the label is drawn red.
            /// </summary>
            private bool lockcomp = false;
            public CanvasWebAttributes(CanvasWebComponent owner) : base(owner)
            {
                _owner = owner;  // Store owner reference
                previousPivot = owner.Attributes.Pivot;
            }

            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                // With the 40 by 60 bounds set in Layout, this hit area runs from Left+6 to
                // Left+33 across and from Top+5 to Top+27 down.
                RectangleF rectButton = new RectangleF(Bounds.Right - 34, Bounds.Bottom - 55, 27, 22); // Button position

                if (e.Button == MouseButtons.Left && rectButton.Contains(e.CanvasLocation))
                {
                    // Toggle the visibility of the viewport                
                    _owner.showViewport = !_owner.showViewport;
                    // The same flag drives every panel, and Enabled follows Visible so hidden
                    // panels also stop taking input.
                    foreach (var item in _owner.m_items)
                    {                        
                        Panel panel = item.Item1;
                        panel.Visible = _owner.showViewport;
                        panel.Enabled = _owner.showViewport;
                    }

                    // This one-shot flag makes the solve triggered just below return early, so the
                    // existing browsers are not disposed and their pages are not reloaded.
                    _owner.isClicked = true;

                    // Trigger a re-solve of the component to update the display
                    _owner.ExpireSolution(true);                
                    
                    // Mark the event as handled
                    return GH_ObjectResponse.Handled;
                }
                // Clicks outside the button keep the default behaviour, such as selecting and
                // dragging.
                return base.RespondToMouseDown(sender, e);
            }

            public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                RectangleF rectButton = new RectangleF(Bounds.Right - 34, Bounds.Bottom - 55, 27, 22); // Button position

                // A double-click anywhere on the component except the button toggles the lock.
                if (e.Button == MouseButtons.Left && !rectButton.Contains(e.CanvasLocation))
                {
                    // Toggle the lock state of the component
                    lockcomp = !lockcomp;

                    _owner.isClicked = true;

                    // Trigger a re-solve of the component to update the display
                    _owner.ExpireSolution(true);

                    // Mark the event as handled
                    return GH_ObjectResponse.Handled;
                }
                return base.RespondToMouseDoubleClick(sender, e);
            }

            protected override void Layout()
            {
                base.Layout();
                // Ensure the component UI isn't broken
                _owner.SetIconOverride(new Bitmap(1, 1));

                // Define new bounds for the component.
                float newHeight = 60;  // Adjust as needed
                // Keeps the top-left corner from base.Layout but forces a fixed 40 by 60 size. All
                // button, label and hit-test offsets in this class are measured from these bounds.
                this.Bounds = new RectangleF(Bounds.Left, Bounds.Top, 40, newHeight);
            }

            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {
                if (lockcomp) Selected = false;
                // Call base.Render() to ensure proper Grasshopper rendering
                base.Render(canvas, graphics, channel);

                // Check if we are rendering the wires before rendering the grid and component
                if (channel == GH_CanvasChannel.Wires)
                {
                    // Render your custom content here
                    RenderViewportButton(graphics);
                    // Repositioning is tied to painting, so each canvas redraw (pan, zoom, drag)
                    // moves and scales the panel to follow the component on screen.
                    UpdateAllViewports();
                }
            }

            /// <summary>
            /// Fills the capsule orange while the panels are shown and light gray while they are
            /// hidden. The label is blue, or red when the component is locked.
            /// </summary>
            private void RenderViewportButton(Graphics graphics)
            {
                string label = "Web Browser";
                Color x = Color.Blue;
                if (lockcomp) x = Color.Red;
                using (Font font = new Font("Arial", 8, FontStyle.Regular))
                {                    
                    Color buttonColor = _owner.showViewport ? Color.Orange : Color.LightGray;
                    Rectangle buttonRectangle = new Rectangle((int)(Bounds.Right - 33), (int)(Bounds.Bottom - 54), 26, 25); // Button position
                    using (GH_Capsule capsule = GH_Capsule.CreateCapsule(buttonRectangle, GH_Palette.Transparent, 6, 10))
                    {
                        capsule.HighlightShape.Reset();
                        capsule.HighlightShape.AddPath(capsule.OutlineShape, true);
                        capsule.Render(graphics, buttonColor);                                                
                    }
                    // With 40 by 60 bounds this point is Left-16, Top-16, so the label sits above
                    // and slightly left of the box.
                    graphics.DrawString(label, font, new SolidBrush(x), new PointF(Bounds.Right - 56, Bounds.Bottom - 76)); // Label position
                }
            }
            
            public void UpdateAllViewports()
            {
                _owner.UpdateViewportPosition();
            }
        }

        /// <summary>
        /// One tuple per solve iteration, indexed by DA.Iteration. Item1 is the panel added to the
        /// canvas controls. Item2 to Item4 stay null until SolveInstance fills the panel.
        /// </summary>
        private List<Tuple<Panel, WebView2, TextBox, Button>> m_items = new List<Tuple<Panel, WebView2, TextBox, Button>>();
        /// <summary>
        /// Raised once per full SolveInstance. AfterSolveInstance disposes and drops the entries at
        /// or past this index.
        /// </summary>
        private int m_used_count = 0;
        private  bool isResizing = false;
        private Point lastMousePosition = Point.Empty;       
        /// <summary>
        /// Read by the attributes toggle, by new panels in SolveInstance, and by Write. The canvas
        /// and document event handlers reset it to false.
        /// </summary>
        public bool showViewport = false;
        /// <summary>
        /// Index into both links and linkNames, so the two lists must keep the same length and
        /// order.
        /// </summary>
        private int linkId= 0;
        /// <summary>
        /// The menu handlers and SolveInstance size panels at factor*10 pixels, so 8.0 gives 80.
        /// UpdateViewportPosition instead uses bounds*zoom*factor, so 8.0 on the 40-wide box at
        /// zoom 1 gives 320.
        /// </summary>
        private double wfactor = 8.0;
        private double hfactor = 8.0;
        public bool isTranslate = true;
        private Point lastCursorPosition = Point.Empty;
        /// <summary>
        /// Page zoom multiplier from 0.1 to 2, applied on top of the canvas zoom in
        /// UpdateViewportPosition.
        /// </summary>
        private double zoomWeb = 1.0;
        /// <summary>
        /// Used only as the checked state of the home menu item.
        /// </summary>
        bool gohome = false;
        public bool isClicked = false;
        /// <summary>
        /// Preset addresses in the same order as linkNames, selected through linkId.
        /// </summary>
        List<string> links = new List<string>
        {            
            "http://www.rhino3d.com/",
            "http://www.chatgpt.com",
            "http://www.claude.ai",
            "http://www.linkedin.com",
            "http://www.food4rhino.com/en",
            "http://127.0.0.1:8188/"            
        };

        List<string> linkNames = new List<string>
        {
            "rhino3d",
            "chatgpt",
            "claude.ai",
            "linkedin",
            "food4rhino",
            "ComfyUI"
        };

        public CanvasWebComponent() : base("Web Browser", "WebBrowser",
            "Display WebBrowser on canvas",
            "Wizard", "B | Extra")
        {
            // These handlers all hide the panels. RemovedFromDocument unsubscribes the same set.
            this.Attributes = new CanvasWebAttributes(this);
            Instances.CanvasCreated += OnCanvasCreated;
            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

            // There may be no canvas yet when the component is constructed; OnCanvasCreated then
            // subscribes to the new canvas instead.
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged += OnDocumentChanged;
            }
        }

        public override Guid ComponentGuid => new Guid("568856AB-B726-42BC-AF3B-6969F6910066");

        protected override Bitmap Icon
        {
            get
            {
                using (var ms = new System.IO.MemoryStream(Properties.Resources.web))  // Assuming icon is stored as a resource
                {
                    return new System.Drawing.Bitmap(ms);  // Use System.Drawing for bitmap loading
                }
            }
        }

        // Override IconCapableUI to always avoid rendering the comp icon
        public override bool IconCapableUI => false;
        public override bool IsBakeCapable => false;
        public override bool IsPreviewCapable => false;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Builds the menu controls fresh each time the menu opens. They start from the current
        /// field values, and their handlers write back to the fields and to every panel at once.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            ToolStripMenuItem tH = Menu_AppendItem(menu, "Google", GoHome, true, gohome);
            TableLayoutPanel tableLayout2 = new TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 1,
                AutoSize = false,
                Height = 30,
                BackColor = Color.Transparent,  // Ensure transparency
                Width = 160  // Explicitly set the width here
            };

            Label labelz = new Label
            {
                Text = "Zoom  ",
                Width = 50,
                Anchor = AnchorStyles.Right
            };

            NumericUpDown numericUpDownz = new NumericUpDown
            {
                Minimum = 0.1m,
                Maximum = 2m,
                DecimalPlaces = 2,
                Value = (decimal)zoomWeb,
                Increment = 0.01m,
                Width = 80,
                Anchor = AnchorStyles.Left
            };

            // Leaving Handled false lets the mouse wheel step this zoom value; the size fields
            // below set it true so the wheel does not change them.
            numericUpDownz.MouseWheel += (sender, e) =>
            {
                ((HandledMouseEventArgs)e).Handled = false;
            };

            numericUpDownz.ValueChanged += (sender, e) =>
            {
                // The direct ZoomFactor set is soon overwritten by UpdateViewportPosition with
                // canvas zoom times zoomWeb, so in effect this value acts as a multiplier.
                zoomWeb = Convert.ToDouble(numericUpDownz.Value);
                foreach (var item in m_items)
                {
                    WebView2 webView = item.Item2;
                    webView.ZoomFactor = zoomWeb;
                }
            };
            
            tableLayout2.Controls.Add(labelz, 0, 0);
            tableLayout2.Controls.Add(numericUpDownz, 1, 0);            
            Menu_AppendCustomItem(menu, tableLayout2);
            Menu_AppendSeparator(menu);

            TableLayoutPanel tableLayout = new TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 2,
                AutoSize = false,
                Height = 87,
                BackColor = Color.Transparent,  // Ensure transparency
                Width = 160  // Explicitly set the width here
            };

            Label labelW = new Label
            {
                Text = "W Scale  ",
                Width = 50,
                Anchor = AnchorStyles.Right
            };

            NumericUpDown numericUpDownw = new NumericUpDown
            {
                Minimum = 1,  // Minimum scale
                Maximum = 100,   // Maximum scale
                DecimalPlaces = 1,
                Value = (decimal)wfactor,
                Increment = 0.1m,
                Width = 80,
                Anchor = AnchorStyles.Left
            };

            tableLayout.Controls.Add(labelW, 0, 0);
            tableLayout.Controls.Add(numericUpDownw, 1, 0);

            Label labelH = new Label
            {
                Text = "H Scale  ",
                Width = 50,
                Anchor = AnchorStyles.Right
            };

            NumericUpDown numericUpDownh = new NumericUpDown
            {
                Minimum = 1,  // Minimum scale
                Maximum = 100,   // Maximum scale
                DecimalPlaces = 1,
                Value = (decimal)hfactor,
                Increment = 0.1m,
                Width = 80,
                Anchor = AnchorStyles.Left
            };

            tableLayout.Controls.Add(labelH, 0, 1);
            tableLayout.Controls.Add(numericUpDownh, 1, 1);

            Label labelL = new Label
            {
                Text = "Links  ",
                Width = 50,
                Anchor = AnchorStyles.Left
            };

            ComboBox linkComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 80,
                Anchor = AnchorStyles.Left
            };
            // The names are added in the same order as links, so SelectedIndex maps straight to a
            // URL.
            linkComboBox.Items.AddRange(linkNames.ToArray());
            linkComboBox.SelectedIndex = linkId;

            tableLayout.Controls.Add(labelL, 0, 2);
            tableLayout.Controls.Add(linkComboBox, 1, 2);

            Menu_AppendCustomItem(menu, tableLayout);

            // Setting Handled true stops wheel scrolling over the menu from changing the width.
            numericUpDownw.MouseWheel += (sender, e) =>
            {
                ((HandledMouseEventArgs)e).Handled = true;
            }; 

            numericUpDownw.ValueChanged += (sender, e) =>
            {
                wfactor = Convert.ToDouble(numericUpDownw.Value);                
                foreach (var item in m_items)
                {
                    Panel panel = item.Item1;
                    // Sets the width to factor*10, for example 12.5 gives 125 px. The next paint
                    // resizes the last panel again with the bounds*zoom*factor formula.
                    panel.Width = (int)(wfactor*10);
                }
            };

            numericUpDownh.MouseWheel += (sender, e) =>
            {
                ((HandledMouseEventArgs)e).Handled = true;
            };

            numericUpDownh.ValueChanged += (sender, e) =>
            {
                hfactor = Convert.ToDouble(numericUpDownh.Value);
                foreach (var item in m_items)
                {
                    Panel panel = item.Item1;
                    panel.Height = (int)(hfactor*10);
                }                
            };

            linkComboBox.SelectedIndexChanged += (sender, e) =>
            {
                // Choosing the entry that is already selected does nothing, so the pages are not
                // reloaded.
                if (linkId == linkComboBox.SelectedIndex) return;
                linkId = linkComboBox.SelectedIndex;                
                foreach (var item in m_items)
                {                    
                    WebView2 webView = item.Item2;
                    TextBox textboxurl = item.Item3;
                    // The address box is updated first, so it shows the preset that is being
                    // loaded.
                    textboxurl.Text = links[linkId];
                    NavigateOrSearch(webView, textboxurl.Text);
                }
            };
        }

        /// <summary>
        /// Puts the search engine home address in every address box and loads it in each browser.
        /// </summary>
        public void GoHome(object sender, EventArgs e)
        {            
            foreach (var item in m_items)
            {
                WebView2 webView = item.Item2;
                TextBox textboxurl = item.Item3;
                textboxurl.Text = "http://www.google.com/";
                NavigateOrSearch(webView, textboxurl.Text);
            }

        }

        /// <summary>
        /// The component takes no inputs and produces no outputs; it exists only to host the
        /// browser panels.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {            
            // One-shot skip set by the attribute click handlers; it is cleared here so that later
            // solves rebuild again.
            if (isClicked)
            {
                isClicked = false;
                return;
            }
            Panel panel;
            // The first solve for this iteration index creates the panel and a placeholder tuple.
            // Later solves reuse the panel but dispose its old browser, box and button, so each
            // full solve starts a fresh page.
            if (this.m_items.Count < DA.Iteration + 1)
            {
                panel = new Panel
                {
                    
                    BorderStyle = BorderStyle.FixedSingle,
                    Size = new Size((int)(wfactor*10), (int)(hfactor*10)),
                    Visible = showViewport, // Now shows correctly in Grasshopper
                    Padding = new Padding(4)
                };

                // Suspending layout batches the canvas re-layout around adding the panel.
                Instances.ActiveCanvas.SuspendLayout();
                Instances.ActiveCanvas.Controls.Add(panel);               
                this.m_items.Add(new Tuple<Panel, WebView2, TextBox, Button>(panel, null, null, null));
                Instances.ActiveCanvas.ResumeLayout();
            }
            else 
            {
                panel = this.m_items[DA.Iteration].Item1;
                this.m_items[DA.Iteration].Item2?.Dispose();
                this.m_items[DA.Iteration].Item3?.Dispose();
                this.m_items[DA.Iteration].Item4?.Dispose();
                panel.Controls.Clear();                
            }
            var webView = new WebView2
            {
                Dock = DockStyle.Fill
            };

            // Initialization runs asynchronously and is not awaited. CoreWebView2, which
            // NavigateToUrl uses, exists only after it completes.
            webView.EnsureCoreWebView2Async();

            webView.CoreWebView2InitializationCompleted += async (sender, e) =>
            {
                if (e.IsSuccess)
                {                    
                    await webView.EnsureCoreWebView2Async(null, null);
                }
                else
                {
                    MessageBox.Show("WebView2 initialization failed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // The box is prefilled with the selected preset, but nothing loads until Open is
            // pressed or a menu action navigates.
            var urlTextBox = new TextBox
            {
                Dock = DockStyle.Top,
                Text = links[linkId],
                Height = 20,
                Font = new Font("Arial", 6, FontStyle.Regular)
            };

            var navigateButton = new Button
            {
                Dock = DockStyle.Top,
                Text = "Open",                
                Font = new Font("Arial", 6, FontStyle.Regular), // Set font size and style                
            };
            navigateButton.Height = urlTextBox.Height;
            // The box text is read when the button is clicked, so edits the user has typed are
            // picked up.
            navigateButton.Click += (sender, e) =>
            {
                string url = urlTextBox.Text;
                NavigateOrSearch(webView, url);
            };

            panel.SuspendLayout();
            // Docking is laid out from the last-added control backwards, so the address box ends
            // up on top, the Open button below it, and the browser fills the rest.
            panel.Controls.Add(webView);           
            panel.Controls.Add(navigateButton);
            panel.Controls.Add(urlTextBox);
            // Storing the new controls lets the next solve dispose them before building
            // replacements.
            this.m_items[DA.Iteration] = new Tuple<Panel, WebView2, TextBox, Button>(panel, webView, urlTextBox, navigateButton);            
            panel.ResumeLayout();          
            
            this.m_used_count++;
        }

        private async Task EmulateMobileDevice(WebView2 webView)
        {
            try
            {
                string command = "{\"width\": 360, \"height\": 640, \"deviceScaleFactor\": 2.0, \"mobile\": true}";
                await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Emulation.setDeviceMetricsOverride", command);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error emulating mobile device: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Only absolute http or https URIs are loaded as typed. Anything else becomes an escaped
        /// search query, for example "rhino grasshopper" becomes q=rhino%20grasshopper, and so does
        /// a bare host name with no scheme.
        /// </summary>
        private void NavigateOrSearch(WebView2 webview, string userInput)
        {
            // Check if the input is a valid URL or IP address
            bool isValidUrl = Uri.TryCreate(userInput, UriKind.Absolute, out var validatedUri) &&
                              (validatedUri.Scheme == Uri.UriSchemeHttp || validatedUri.Scheme == Uri.UriSchemeHttps);            

            // If the input isn't a URL or IP address, perform a search
            if (!isValidUrl)
            {                                
                string searchUrl = $"https://www.google.com/search?q={Uri.EscapeDataString(userInput)}";
                NavigateToUrl(webview, searchUrl);
            }
            else
            {
                NavigateToUrl(webview, userInput);
            }
        }

        /// <summary>
        /// Needs the WebView2 core to be initialized before Navigate is called.
        /// </summary>
        private void NavigateToUrl(WebView2 webview, string url)
        {
            // Ensure that the URL has a valid scheme
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;  // Default to HTTP if no scheme is provided
            }

            // Navigate to the URL
            webview.CoreWebView2.Navigate(url);
        }

        /// <summary>
        /// Opening another document hides every panel. The toggle reads showViewport, so one click
        /// shows them again.
        /// </summary>
        private void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            SetPanelVisibility(false);
            showViewport = false;
        }

        private void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
        {
            SetPanelVisibility(false);
            showViewport = false;
        }

        /// <summary>
        /// Canvases created after this component also get the document-change handler.
        /// </summary>
        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Subscribe to the DocumentChanged event
            if (canvas != null)
            {
                canvas.DocumentChanged += OnDocumentChanged;
                SetPanelVisibility(false);
                showViewport = false;
            }
        }

        private void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            // Check if the canvas is not null
            if (sender != null)
            {
                SetPanelVisibility(false);
                showViewport = false;
            }            
        }

        /// <summary>
        /// Only Visible is set here, not Enabled. Panels that are null or already disposed are
        /// skipped, and a panel disposed between the check and the setter is ignored.
        /// </summary>
        public void SetPanelVisibility(bool isVisible)
        {
            if (m_items != null)
            {
                foreach (var item in m_items)
                {
                    if (item.Item1 != null && !item.Item1.IsDisposed)
                    {
                        try
                        {
                            item.Item1.Visible = isVisible;
                        }
                        catch (ObjectDisposedException)
                        {
                            // Handle the case where the Panel is disposed
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the panels at or past m_used_count from the canvas, disposes them and trims the
        /// list. For example, with 3 entries and m_used_count 1, entries 1 and 2 go and one
        /// remains.
        /// </summary>
        protected override void AfterSolveInstance()
        {            
            for (int i = m_used_count; i < m_items.Count; ++i) 
            {
                Panel panel = m_items[i].Item1;
                Instances.ActiveCanvas.Controls.Remove(panel);
                panel.Hide();
                panel.Dispose();
            }
            var index = this.m_used_count;
            var count = this.m_items.Count - index;
            if (count > 0) this.m_items.RemoveRange(index, count);

            base.AfterSolveInstance();
        }

        /// <summary>
        /// Undoes the constructor's subscriptions and then tears down every panel. Disposing a
        /// panel also disposes the controls it contains.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            // Unsubscribe from the events
            Instances.CanvasCreated -= OnCanvasCreated;
            Instances.DocumentServer.DocumentAdded -= OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved -= OnDocumentRemoved;            
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged -= OnDocumentChanged;
            }

            // Dispose of the controls and hide the panel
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
                            // Handle the case where the Panel is already disposed
                        }
                    }
                }
                // Emptying the list leaves no references to the disposed panels.
                m_items.Clear();
            }

            base.RemovedFromDocument(document);
        }

        private static DisplayModeDescription[] RhinoDisplayModes()
        {
            var displayModes = DisplayModeDescription.GetDisplayModes();
            return displayModes;
        }

        private static void ChangeDisplayMode(RhinoViewport viewport, int id)
        {
            viewport.DisplayMode = RhinoDisplayModes()[id];
            viewport.ZoomExtents();
        }

        private bool IsOnBorder(Point location)
        {
            return location.X >= m_items[0].Item1.Width - 10 || location.Y >= m_items[0].Item1.Height - 10;
        }

        /// <summary>
        /// Works on the last tuple in m_items. It sizes the panel as component bounds times canvas
        /// zoom times factor, so 40 by 60 at zoom 1.5 with factors 8 gives 480 by 720. It then
        /// places the panel at the projected point and sets the page zoom to canvas zoom times
        /// zoomWeb, for example 1.5 times 1.0 gives 1.5.
        /// </summary>
        private void UpdateViewportPosition()
        {
            // These placeholders are replaced by the loop whenever the list has entries.
            Panel panel = new Panel();
            WebView2 webview = new WebView2();
            TextBox urlTextBox = new TextBox();
            Button navigateButton = new Button();

            foreach (var item in m_items) 
            {
                panel = item.Item1;
                webview = item.Item2;
                urlTextBox = item.Item3;
                navigateButton = item.Item4;

            }

            float zoom = Instances.ActiveCanvas.Viewport.Zoom;
            SizeF ratio = Instances.ActiveCanvas.Viewport.TargetRatio;
            RectangleF boundsregion = Attributes.Bounds;
            int panelWidth = (int)(boundsregion.Width * zoom * wfactor);
            int panelHeight = (int)(boundsregion.Height * zoom * hfactor);
            panel.Size = new Size(panelWidth, panelHeight);
            PointF boundpoint = new PointF(boundsregion.Right + 5, boundsregion.Top);
            // Projects a canvas point 5 units right of the component's top-right corner into
            // control coordinates, so the panel sits just beside the component.
            PointF pp = Instances.ActiveCanvas.Viewport.ProjectPoint(boundpoint);

            panel.Location = new Point((int)pp.X,(int)pp.Y);
            webview.ZoomFactor = (double)zoom * zoomWeb;
            // The text scales with the canvas, so 6 points at zoom 0.5 becomes 3.
            urlTextBox.Font = new Font("Arial", 6*zoom, FontStyle.Regular);
            navigateButton.Font = new Font("Arial", 6*zoom, FontStyle.Regular); // Set font size and style
            navigateButton.Height = urlTextBox.Height;
        }

        public override bool Write(GH_IWriter writer)
        {            
            // These keys must match the names checked in Read.
            writer.SetDouble("WidthFactor", wfactor);
            writer.SetDouble("HeightFactor", hfactor);
            writer.SetBoolean("ShowViewportBool", showViewport);
            writer.SetBoolean("ResizeBool", isResizing);
            writer.SetDouble("ZoomWeb", zoomWeb);
            return base.Write(writer);
        }

        // Read method to load panel size and visibility
        public override bool Read(GH_IReader reader)
        {                      
            // Read the panel size if it exists
            if (reader.ItemExists("WidthFactor"))
            {
                // Each key is optional, so files saved without it keep the field's default value.
                wfactor = reader.GetDouble("WidthFactor");
            }
            if (reader.ItemExists("HeightFactor"))
            {
                hfactor = reader.GetDouble("HeightFactor");
            }
            // Read the visibility state if it exists
            if (reader.ItemExists("ShowViewportBool"))
            {
                showViewport = reader.GetBoolean("ShowViewportBool");
            }
            if (reader.ItemExists("ResizeBool"))
            {
                isResizing = reader.GetBoolean("ResizeBool");
            }
            if (reader.ItemExists("ZoomWeb"))
            {
                zoomWeb = reader.GetDouble("ZoomWeb");
            }
            return base.Read(reader);
        }
    }
}
