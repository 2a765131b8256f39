/*
 * Places a Windows Forms panel on the Grasshopper canvas beside a small component and plays a
 * user-chosen video in it through an embedded WebView2 browser. SolveInstance creates or reuses
 * the panel and its Load Video button. The button opens a file dialog and builds a WebView2 that
 * shows a generated page. The custom attributes draw a toggle button and, on each objects-channel
 * render, move and scale the panel to follow the component and the canvas zoom. Document and
 * canvas events hide the panels and pause playback. The width and height factors and the
 * visibility flag are shared by the context menu, the layout code and file serialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using File = System.IO.File;
using Rhino.PlugIns;
using GH_IO;
using Grasshopper.GUI.Gradient;
using Rectangle = System.Drawing.Rectangle;
using Microsoft.Web.WebView2.Core;
using System.IO;


namespace NorriNex
{
    public class HtmlVideoPlayerComponent : GH_Component
    {
        /// <summary>
        /// One entry per solve iteration: the panel added to the canvas, the WebView2 inside it
        /// (null until a video is loaded) and the value of showViewport when that video was loaded.
        /// </summary>
        private readonly List<Tuple<Panel, WebView2, bool>> m_items = new List<Tuple<Panel, WebView2, bool>>();
        /// <summary>
        /// Document this component last solved in. The document add and remove handlers compare
        /// against it so they only react to their own document.
        /// </summary>
        private System.Guid docId;
        /// <summary>
        /// Keyed by document id. Holds whether any panel was visible and the showViewport value at
        /// the moment that document was added or removed.
        /// </summary>
        private readonly Dictionary<Guid, (bool previousState, bool showViewportState)> _documentStates = new Dictionary<Guid, (bool, bool)>();

        /// <summary>
        /// Subscribes to canvas and document-server events so panels can be hidden and videos
        /// paused when the canvas or document changes. RemovedFromDocument removes the same
        /// subscriptions.
        /// </summary>
        public HtmlVideoPlayerComponent()
          : base("Video Player", "VideoPlayer", "Display VideoPlayer on canvas", "Wizard", "B | Extra")
        {
            // The right side runs before the assignment, so the PlayerAttributes constructor still
            // sees the attributes that were in place before this line.
            Attributes = new PlayerAttributes(this);
            Instances.CanvasCreated += OnCanvasCreated;
            Instances.DocumentServer.DocumentAdded += OnDocumentAdded;
            Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;
     
            // A canvas that already exists gets its DocumentChanged handler here. Canvases created
            // later are hooked in OnCanvasCreated.
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged += OnDocumentChanged;
            }
        }

        /// <summary>
        /// Fixed identifier that Grasshopper uses to match saved instances to this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C3F36FCB-C7F0-4664-92B1-12F658B9CCEE");

        protected override Bitmap Icon
        {
            get
            {
                // Decodes the embedded resource bytes into a bitmap on each call to the getter.
                using (var ms = new System.IO.MemoryStream(NorriNex.Properties.Resources.w_pl))
                {
                    return new Bitmap(ms);
                }
            }
        }
        public override bool IconCapableUI => false;
        public override bool IsBakeCapable => false;
        public override bool IsPreviewCapable => false;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Clicking this item sets both spinners back to 8 and 4. Their ValueChanged handlers
            // then apply the sizes.
            var gohomeSizeMenu = GH_DocumentObject.Menu_AppendItem(menu, "Default Size", null, true, gohome);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            var panel = new TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 2,
                AutoSize = false,
                Height = 60,
                BackColor = Color.Transparent,
                Width = 160
            };

            var labelw = new Label { Text = "W Scale  ", Width = 50, Anchor = AnchorStyles.Right };
            // Width factor spinner. It ranges from 1 to 100 in steps of 0.1 and starts at the
            // current wfactor.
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

            var labelh = new Label { Text = "H Scale  ", Width = 50, Anchor = AnchorStyles.Right };
            var numericUpDownh = new NumericUpDown
            {
                Minimum = 1,
                Maximum = 100,
                DecimalPlaces = 1,
                Value = (decimal)hfactor,
                Increment = 0.1m,
                Width = 80,
                Anchor = AnchorStyles.Left
            };
            panel.Controls.Add(labelh, 0, 1);
            panel.Controls.Add(numericUpDownh, 1, 1);

            Menu_AppendCustomItem(menu, panel);

            // Marks wheel events as handled so scrolling over the open menu does not change the
            // value.
            numericUpDownw.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;
            numericUpDownw.ValueChanged += (sender, e) =>
            {
                // Stores the factor and sets each panel width to factor times 10 pixels, so 8
                // gives 80. UpdateViewportPosition recomputes the size from the same factor on the
                // next objects render.
                wfactor = Convert.ToDouble(numericUpDownw.Value);
                if (m_items == null || m_items.Count == 0) return;
                foreach (var item in m_items)
                {
                    var btn = item.Item1;
                    btn.Width = (int)(wfactor * 10);
                }
            };

            numericUpDownh.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true;
            numericUpDownh.ValueChanged += (sender, e) =>
            {
                // Same as the width spinner: a factor of 4 sets each panel height to 40 pixels
                // until the next render recomputes it.
                hfactor = Convert.ToDouble(numericUpDownh.Value);
                if (m_items == null || m_items.Count == 0) return;
                foreach (var item in m_items)
                {
                    var btn = item.Item1;
                    btn.Height = (int)(hfactor * 10);
                }
            };

            gohomeSizeMenu.Click += (sender, e) =>
            {
                numericUpDownw.Value = 8;
                numericUpDownh.Value = 4;
            };
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        /// <summary>
        /// Builds the video panel on the first solve and afterwards only makes sure its Load Video
        /// button is present.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Panel panel;
            // Stored on every solve so the document event handlers can recognize this component's
            // document.
            docId = OnPingDocument().DocumentID;
            // Set by the attribute mouse handlers before they expire the solution. That solve is
            // skipped once, so a visibility toggle or lock toggle does not rebuild or count
            // panels.
            if (isClicked)
            {
                isClicked = false;
                return;
            }

            // True while the list has no entry for this iteration, for example iteration 0 with an
            // empty list. A new bordered panel is then created, sized from the factors and shown
            // only if showViewport is set.
            if (m_items.Count < DA.Iteration + 1)
            {
                panel = new Panel
                {
                    BorderStyle = BorderStyle.FixedSingle,
                    Size = new Size((int)(wfactor * 10), (int)(hfactor * 10)),
                    Visible = showViewport,
                    Padding = new Padding(3)
                };

                var button = new Button
                {
                    Text = "Load Video",
                    Dock = DockStyle.Top,
                    Height = 20
                };


                button.Font = new Font("Arial", 6, FontStyle.Regular);
                // The lambda captures this panel, so the dialog loads the video into the panel
                // that owns the clicked button.
                button.Click += (sender, e) => LoadVideoFile(panel); // Attach the click event here

                // Layout is suspended while the panel and button are added and the tuple is
                // stored, then resumed once.
                Instances.ActiveCanvas.SuspendLayout();
                Instances.ActiveCanvas.Controls.Add(panel);
                panel.Controls.Add(button);
                m_items.Add(new Tuple<Panel, WebView2, bool>(panel, null, false));
                Instances.ActiveCanvas.ResumeLayout();
            }
            else
            {
                // Reuses the stored panel. A button is recreated only when the first child is
                // missing or is not a Button. After a video loads, the button stays first and the
                // WebView2 comes after it, so the check passes.
                panel = m_items[DA.Iteration].Item1;
                if (panel.Controls.Count == 0 || !(panel.Controls[0] is Button))
                {
                    panel.Controls.Clear();
                    var button = new Button
                    {
                        Text = "Load Video",
                        Dock = DockStyle.Top,
                        Height = 30
                    };
                    button.Click += (sender, e) => LoadVideoFile(panel); // Attach the click event here
                    panel.Controls.Add(button);
                }
            }
            // Counts panels in use this solution. AfterSolveInstance removes and disposes every
            // entry at or beyond this count.
            m_used_count++;
        }

        // Load the video file
        private void LoadVideoFile(Panel panel)
        {
            // The dialog is disposed at the end of the using block. Cancelling it leaves the panel
            // unchanged.
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                // Set filter for .mp4 files, with an "All files" option
                fileDialog.Filter = "Video files (*.mp4)|*.mp4|All files (*.*)|*.*";
                fileDialog.FilterIndex = 1;  // Defaults to the "Video files" filter

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    string selectedVideoPath = fileDialog.FileName;

                    // Remove existing WebView2 control if present (to avoid overlapping)
                    WebView2 existingWebView = null;
                    // Only the first WebView2 found is removed and disposed. A video loaded a
                    // second time into the same panel replaces the first one instead of stacking
                    // on top of it.
                    foreach (Control control in panel.Controls)
                    {
                        if (control is WebView2)
                        {
                            existingWebView = (WebView2)control;
                            break;
                        }
                    }

                    if (existingWebView != null)
                    {
                        panel.Controls.Remove(existingWebView);
                        existingWebView.Dispose();  // Free resources
                    }

                    // Create a new WebView2 control for the selected video, taking full panel size
                    WebView2 webView = new WebView2
                    {
                        Dock = DockStyle.Fill
                    };

                    // The new control fills whatever space the docked Load Video button leaves in
                    // the panel.
                    panel.Controls.Add(webView);

                    // Find the index of the target item in m_items
                    int index = -1;
                    // Finds the panel by reference. Tuples cannot be changed, so the entry is
                    // replaced with one that holds the new WebView2. If the panel is not in the
                    // list, the list is left as it is.
                    for (int i = 0; i < m_items.Count; i++)
                    {
                        if (m_items[i].Item1 == panel)
                        {
                            index = i;
                            break;
                        }
                    }

                    // If found, update the tuple in the list with the new WebView2 object
                    if (index != -1)
                    {
                        // Replace the tuple with a new one containing the updated WebView2
                        m_items[index] = new Tuple<Panel, WebView2, bool>(panel, webView, showViewport);
                    }

                    // Now initialize WebView2 and pass the video file path
                    InitializeWebView2(webView, selectedVideoPath);  // Pass video file path
                }
            }
        }

        /// <summary>
        /// Async void: the caller returns at the first await, and any failure in setup or
        /// navigation is shown in a message box rather than thrown.
        /// </summary>
        private async void InitializeWebView2(WebView2 webView, string videoFilePath)
        {
            try
            {
                // Ensure CoreWebView2 is fully initialized before use
                await webView.EnsureCoreWebView2Async();

                // Set CoreWebView2 settings (optional)
                webView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                // Zoom by the user is turned off here. UpdateViewportPosition controls ZoomFactor
                // to match the canvas zoom instead.
                webView.CoreWebView2.Settings.AreHostObjectsAllowed = true;
                webView.CoreWebView2.Settings.IsZoomControlEnabled = false;

                // Set up virtual host mapping to load the local file via HTTPS
                string hostName = "localvideo";
                string virtualFolderPath = Path.GetDirectoryName(videoFilePath);

                // Map the virtual host to the folder containing the video
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    hostName,
                    virtualFolderPath,
                    CoreWebView2HostResourceAccessKind.Allow
                );

                // Get the file name from the full file path
                string videoFileName = Path.GetFileName(videoFilePath);

                // Create the HTML content that will load the video player, using the exact file name
                string htmlContent = $@"
<!DOCTYPE html>
<html>
<head>
    <title>Video Player</title>
    <style>
        /* Remove all padding and margin from body */
        body {{ margin: 0; padding: 0; overflow: hidden; }}
        
        /* Style video to fit full screen within the panel without cropping */
        video {{ 
            width: 100vw;
            height: 100vh;
            object-fit: contain; /* Ensures the entire video is visible, resizing with the panel */
            background-color: black; /* Optional: adds a black background to fill empty spaces */
        }}
    </style>
</head>
<body>
    <video controls autoplay>
        <source src=""https://{hostName}/{videoFileName}"" type=""video/mp4"">
        Your browser does not support the video tag.
    </video>
</body>
</html>";

                // Navigate the WebView2 to the content with the local video
                webView.NavigateToString(htmlContent);
                
            }
            catch (Exception ex)
            {
                // Reports failures of runtime start-up, host mapping or navigation without
                // stopping Grasshopper.
                MessageBox.Show("Error initializing WebView2: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Runs for every document the server adds, but acts only when it is this component's
        /// document.
        /// </summary>
        private void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc.DocumentID == docId)
            {
                // Saves the visibility before the panels are forced hidden below.
                _documentStates[docId] = (IsPanelVisible(), showViewport);
                SetPanelVisibility(false);
                showViewport = false;
                if (m_items == null || m_items.Count == 0)
                    return;
                foreach (var item in m_items)
                {
                    var webView = item.Item2;
                    // The generated page holds a single video element, so querySelector finds it
                    // and pauses it. Panels whose browser is not initialized yet are skipped.
                    if (webView?.CoreWebView2 != null) webView.CoreWebView2.ExecuteScriptAsync("document.querySelector('video').pause();");
                }
            }
        }
        /// <summary>
        /// Same steps as OnDocumentAdded: record state, hide the panels, clear showViewport and
        /// pause each initialized video, but only for this component's document.
        /// </summary>
        private void OnDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
        {
            if (doc.DocumentID == docId)
            {
                _documentStates[docId] = (IsPanelVisible(), showViewport);
                SetPanelVisibility(false);
                showViewport = false;
                if (m_items == null || m_items.Count == 0)
                    return;
                foreach (var item in m_items)
                {
                    var webView = item.Item2;
                    if (webView?.CoreWebView2 != null) webView.CoreWebView2.ExecuteScriptAsync("document.querySelector('video').pause();");
                }
            }
        }

        /// <summary>
        /// Hooks DocumentChanged on each new canvas, then hides the panels and pauses playback.
        /// </summary>
        private void OnCanvasCreated(GH_Canvas canvas)
        {
            if (canvas != null)
            {
                canvas.DocumentChanged += OnDocumentChanged;
                SetPanelVisibility(false);
                showViewport = false;
                if (m_items == null || m_items.Count == 0)
                    return;
                foreach (var item in m_items)
                {
                    var webView = item.Item2;
                    if (webView?.CoreWebView2 != null) webView.CoreWebView2.ExecuteScriptAsync("document.querySelector('video').pause();");
                }
            }
        }

        /// <summary>
        /// Fires for any document switch on the canvas, with no document id check. Every switch
        /// hides the panels, clears showViewport and pauses the videos.
        /// </summary>
        private void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            if (sender != null)
            {
                SetPanelVisibility(false);
                showViewport = false;
                if (m_items == null || m_items.Count == 0)
                    return;
                foreach (var item in m_items)
                {
                    var webView = item.Item2;
                    if (webView?.CoreWebView2 != null) webView.CoreWebView2.ExecuteScriptAsync("document.querySelector('video').pause();");
                }
            }
        }

        /// <summary>
        /// Skips null or already disposed panels. An ObjectDisposedException raised during the
        /// assignment is ignored so one dead panel does not stop the loop.
        /// </summary>
        public void SetPanelVisibility(bool visibility)
        {
            if (m_items != null)
            {
                foreach (var item in m_items)
                {
                    if (item.Item1 != null && !item.Item1.IsDisposed)
                    {
                        try
                        {
                            item.Item1.Visible = visibility;
                        }
                        catch (System.ObjectDisposedException)
                        {
                        }
                    }
                }
            }
        }

        private bool IsPanelVisible()
        {
            // True if at least one panel is visible. An empty list gives false.
            return m_items != null && m_items.Any(item => item.Item1.Visible);
        }

        /// <summary>
        /// Removes panels beyond the used count from the canvas, hides and disposes them, then
        /// trims the list to match.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            for (var i = m_used_count; i < m_items.Count; i++)
            {
                var b = m_items[i].Item1;
                Instances.ActiveCanvas.Controls.Remove(b);
                b.Hide();
                b.Dispose();
            }

            var start = m_used_count;
            var count = m_items.Count - start;
            if (count > 0) m_items.RemoveRange(start, count);
            base.AfterSolveInstance();
        }

        /// <summary>
        /// Incremented once per completed solve. Skipped solves do not change it.
        /// </summary>
        private int m_used_count = 0;
        bool isResizing = false;
        Point lastMousePosition = Point.Empty;
        /// <summary>
        /// Shared visibility flag. It is toggled by the attribute button, cleared by the document
        /// and canvas events, and saved to the file.
        /// </summary>
        public bool showViewport = true; // Для отображения Rhino Viewport
        /// <summary>
        /// Panel size multipliers. UpdateViewportPosition multiplies them by the 40 by 60 component
        /// bounds and the canvas zoom.
        /// </summary>
        private double wfactor = 8, hfactor = 4;
        public bool isTranslate = true;
        Point lastCursorPosition = Point.Empty;
        private double zoomWeb = 1;
        /// <summary>
        /// One-shot flag that tells SolveInstance to skip the next solve.
        /// </summary>
        public bool isClicked = false;
        bool gohome = false;

        /// <summary>
        /// Removes the handlers added in the constructor and in OnCanvasCreated, then takes each
        /// live panel off the canvas, hides it and disposes it before clearing the list.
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
                        catch (System.ObjectDisposedException)
                        {
                        }
                    }
                }
                m_items.Clear();
            }
            base.RemovedFromDocument(document);
        }

        private static DisplayModeDescription[] RhinoDisplayModes()
        {
            var modes = DisplayModeDescription.GetDisplayModes();
            return modes;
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
        /// Draws the component as a fixed 40 by 60 box with a toggle button and a caption. It moves
        /// the owner's panels every time the objects channel renders.
        /// </summary>
        private class PlayerAttributes : GH_ComponentAttributes
        {
            private readonly HtmlVideoPlayerComponent _owner;

            private System.Drawing.PointF previousPivot = System.Drawing.PointF.Empty;
            private bool lockcomp = false;

            public PlayerAttributes(HtmlVideoPlayerComponent owner) : base(owner)
            {
                _owner = owner;
                // Copies the pivot of the attributes the owner holds at construction time.
                previousPivot = owner.Attributes.Pivot;
            }

            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                // Hit area for the toggle button. With bounds fixed at 40 by 60 by Layout, it
                // spans 6 to 33 units from the left edge and 5 to 27 units from the top.
                RectangleF buttonBounds = new RectangleF(
                Bounds.Right - 34, // x-позиция кнопки
                Bounds.Bottom - 55, // y-позиция кнопки
                27, // ширина кнопки
                22 // высота кнопки
                );

                if (e.Button == MouseButtons.Left && buttonBounds.Contains(e.CanvasLocation))
                {
                    // Flips visibility and applies it to every panel. Hidden panels are also
                    // disabled and their loaded videos are paused.
                    _owner.showViewport = !_owner.showViewport;
                    foreach (var item in _owner.m_items)
                    {
                        var panel = item.Item1;
                        panel.Visible = _owner.showViewport;
                        panel.Enabled = _owner.showViewport;
                        var webView = item.Item2;
                        if (webView != null)
                        {
                            if (!_owner.showViewport)
                                webView.CoreWebView2.ExecuteScriptAsync("document.querySelector('video').pause();");
                        }
                    }
                    // The flag makes the solve triggered by ExpireSolution return early, so the
                    // toggle does not touch panel creation.
                    _owner.isClicked = true;
                    _owner.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }
                else
                {
                    return base.RespondToMouseDown(sender, e);
                }
            }

            public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                RectangleF buttonBounds = new RectangleF(
                Bounds.Right - 34, // x-позиция кнопки
                Bounds.Bottom - 55, // y-позиция кнопки
                27, // ширина кнопки
                22); // высота кнопки

                // A left double-click anywhere outside the toggle area flips the lock. While
                // locked, Render keeps the component deselected and the caption is drawn in red.
                if (e.Button == MouseButtons.Left && !buttonBounds.Contains(e.CanvasLocation))
                {
                    lockcomp = !lockcomp;
                    _owner.isClicked = true;
                    _owner.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }
                else
                {
                    return base.RespondToMouseDoubleClick(sender, e);
                }

            }

            protected override void Layout()
            {
                base.Layout();
                // Replaces the icon with a 1 by 1 pixel bitmap, so no visible icon is drawn inside
                // the box.
                _owner.SetIconOverride(new Bitmap(1, 1));
                var desiredHeight = 60f;
                // Keeps the top-left corner from base layout but forces the size to 40 wide and 60
                // tall. The button hit areas are computed from this size.
                Bounds = new RectangleF(Bounds.Left, Bounds.Top, 40, desiredHeight);
            }

            protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
            {
                // Clearing Selected before drawing means a locked component never appears
                // selected.
                if (lockcomp) Selected = false;

                base.Render(canvas, graphics, channel);

                if (channel == GH_CanvasChannel.Objects)
                {
                    // Draws the button and repositions the panels only on the objects channel, so
                    // this runs once per canvas redraw.
                    RenderViewportButton(graphics);
                    UpdateAllViewports();
                }
            }



            private void RenderViewportButton(System.Drawing.Graphics graphics)
            {
                string _inputText = "Video Player";
                var inputColor = System.Drawing.Color.Blue;
                if (lockcomp) inputColor = System.Drawing.Color.Red;

                // Создаем полупрозрачную кнопку-переключатель
                using (Font font = new Font("Arial", 8, FontStyle.Regular))
                {
                    // Orange means the panels are shown, light gray means they are hidden.
                    System.Drawing.Color backgroundColor = _owner.showViewport ? System.Drawing.Color.Orange : System.Drawing.Color.LightGray;
                    // The drawn rectangle is offset by one unit and is three units taller than the
                    // hit area used by the mouse handlers.
                    Rectangle buttonBounds = new Rectangle(
                        (int)(Bounds.Right - 33), // x-позиция кнопки
                        (int)(Bounds.Bottom - 54), // y-позиция кнопки
                        26, // ширина кнопки
                        25 // высота кнопки
                    );

                    using (GH_Capsule background = GH_Capsule.CreateCapsule(buttonBounds, GH_Palette.Blue, 6, 10))
                    {
                        // Replaces the default highlight with the full outline, so the capsule's
                        // highlight follows its outline.
                        background.HighlightShape.Reset();
                        background.HighlightShape.AddPath(background.OutlineShape, true);
                        background.Render(graphics, backgroundColor);
                    }

                    // Рисуем текст на кнопке
                    graphics.DrawString(_inputText, font, new SolidBrush(inputColor), new PointF(Bounds.Right - 56, Bounds.Bottom - 76));
                }
            }

            public void UpdateAllViewports()
            {
                _owner.UpdateViewportPosition();
            }
        }

        /// <summary>
        /// Converts the component's canvas position and the zoom into control coordinates for each
        /// panel.
        /// </summary>
        private void UpdateViewportPosition()
        {
            if (m_items == null || m_items.Count == 0)
                return;

            float zoom = Instances.ActiveCanvas.Viewport.Zoom;
            SizeF targetRatio = Instances.ActiveCanvas.Viewport.TargetRatio;

            RectangleF bounds = Attributes.Bounds;
            // At zoom 1 with the default factors 8 and 4, the 40 by 60 bounds give a 320 by 240
            // pixel panel. At zoom 0.5 the panel is 160 by 120.
            int width = (int)(bounds.Width * zoom * wfactor);
            int height = (int)(bounds.Height * zoom * hfactor);

            // Anchors the panel 5 canvas units to the right of the component's top edge.
            // ProjectPoint maps this point to canvas control pixels.
            PointF scriptToCanvasOrigin = new PointF(bounds.Right + 5, bounds.Top);

            PointF canvasOrigin = Instances.ActiveCanvas.Viewport.ProjectPoint(scriptToCanvasOrigin);

            foreach (var item in m_items)
            {
                if (item.Item1 != null)
                {
                    var panel = item.Item1;
                    panel.Size = new Size(width, height);
                    panel.Location = new Point((int)canvasOrigin.X, (int)canvasOrigin.Y);
                    // Padding scales with zoom, so the 3-pixel border gap from panel creation
                    // holds at zoom 1.
                    panel.Padding = new Padding((int)(3 * zoom));

                    foreach (Control control in panel.Controls)
                    {
                        if (control is Button btn)
                        {
                            // The button never shrinks below 20 pixels. Zoom 0.5 keeps 20, while
                            // zoom 2 gives 40. The font scales from 6 points.
                            int buttonHeight = Math.Max(20, (int)(20 * zoom));
                            btn.Height = buttonHeight;
                            btn.Font = new Font("Arial", 6 * zoom, FontStyle.Regular);
                        }
                    }
                }

                if (item.Item2 is WebView2 webView)
                {
                    // Matches the page zoom to the canvas zoom. Any exception from setting it is
                    // ignored, so rendering continues.
                    try
                    {
                        // Set zoom factor for WebView2
                        webView.ZoomFactor = zoom;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Saves the factors and flags under fixed keys before the base data. Read uses the same
        /// key names.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetDouble("WidthFactor", wfactor);
            writer.SetDouble("HeightFactor", hfactor);
            writer.SetBoolean("ShowViewportBool", showViewport);
            writer.SetBoolean("ResizeBool", isResizing);
            writer.SetDouble("ZoomWeb", zoomWeb);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Each value is read only if its key exists. A file without a key leaves the field at
            // its current value.
            if (reader.ItemExists("WidthFactor")) wfactor = reader.GetDouble("WidthFactor");
            if (reader.ItemExists("HeightFactor")) hfactor = reader.GetDouble("HeightFactor");
            if (reader.ItemExists("ShowViewportBool")) showViewport = reader.GetBoolean("ShowViewportBool");
            if (reader.ItemExists("ResizeBool")) isResizing = reader.GetBoolean("ResizeBool");
            if (reader.ItemExists("ZoomWeb")) zoomWeb = reader.GetDouble("ZoomWeb");
            return base.Read(reader);
        }
    }
}
