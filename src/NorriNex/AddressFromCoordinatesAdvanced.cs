/*
 * Turns a latitude/longitude pair into address text by reverse geocoding. On request it also
 * downloads OpenStreetMap data for a square box around the point and builds a map image of that
 * box from stitched web tiles. The image can be shown in the Rhino viewport or added as a picture
 * frame. SolveInstance runs as a multi-pass state machine: each pass starts background tasks and
 * returns, and each task's continuation uses the UI thread to schedule a new solution. The later
 * pass then reads the results from fields shared with those tasks. The order is fixed: the address
 * lookup must succeed before a download starts, and the download must succeed before the bitmap
 * capture starts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using System.Xml.Linq;
using System.Windows.Forms;
using Rhino.Geometry;

namespace NorriNex
{
    /// <summary>
    /// Keeps all request state in instance fields, because results arrive on thread-pool threads
    /// between solutions. The fields are read back on later passes of SolveInstance.
    /// </summary>
    public class AddressFromCoordinatesAdvanced : GH_Component
    {
        /// <summary>
        /// Non-null only while the map window is open; the window's Closed handler resets it so the
        /// next ShowMapWindow creates a fresh one.
        /// </summary>
        private MapFormEtoAdvanced _mapForm;
        /// <summary>
        /// One client is shared by the geocoding, Overpass and tile requests, so the User-Agent set
        /// in the constructor goes with every call.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient();
        
        /// <summary>
        /// Null means no lookup is pending; SolveInstance starts one when it sees null and sets it
        /// back to null once the result is consumed.
        /// </summary>
        private Task<GeocodingResult> _geocodingTask;
        /// <summary>
        /// A non-null task, finished or not, blocks a new download; only a location change or a new
        /// trigger clears it.
        /// </summary>
        private Task _osmDownloadTask;
        
        /// <summary>
        /// Starts empty, so IsValid is false and no address outputs are set until a lookup
        /// succeeds.
        /// </summary>
        private GeocodingResult _lastGeocodingResult = new GeocodingResult();
        private string _lastOSMFilePath = "";
        private string _lastImageFilePath = "";
        private string _lastOSMBounds = "";
        /// <summary>
        /// Sentinel values outside any real latitude/longitude, so the first real input always
        /// counts as a location change.
        /// </summary>
        private double _lastRequestLat = -999.0;
        private double _lastRequestLon = -999.0;
        /// <summary>
        /// Sentinel radius, so the first download with any real radius counts as a radius change.
        /// </summary>
        private double _lastRadius = -1.0; 
        /// <summary>
        /// Previous value of the Get input, used to detect a false-to-true edge.
        /// </summary>
        private bool _lastDownloadState = false;
        /// <summary>
        /// Last location sent to the map window; SolveInstance compares against these so it calls
        /// UpdateLocation only when something moved.
        /// </summary>
        private double _lastMapLat;
        private double _lastMapLon;
        private double _lastMapRadius;

        /// <summary>
        /// Owned by the component: it is disposed when replaced, on a location change and on
        /// removal, so outputs get copies instead.
        /// </summary>
        private Bitmap _regionBitmap;
        /// <summary>
        /// Bounds string of the last started capture; a capture starts only when the download
        /// bounds differ from it.
        /// </summary>
        private string _lastBitmapBounds = "";
        private Task _bitmapCaptureTask;

        /// <summary>
        /// Current preview state; it is persisted in the file and checked by
        /// ClearTraceImageFromViewport.
        /// </summary>
        private bool _showInBackground = false;
        /// <summary>
        /// Last value of the Show input, so the viewport is touched only when that input changes.
        /// </summary>
        private bool _lastShowInBackgroundState = false;

        public AddressFromCoordinatesAdvanced()
          : base("Address from Coordinates", "GeoAddress",
              "Performs a reverse geocoding lookup and can download OSM data. Double-click to view the location on a map.",
              "Wizard", "F | Geos")
        {
            // Every request from this client carries this identifying User-Agent string.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("Grasshopper C# Component for Architectural Analysis");
        }

        /// <summary>
        /// Subscribes to canvas document switches so the viewport preview is cleared when the user
        /// changes documents; if no canvas exists yet, nothing is subscribed.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged += ActiveCanvas_DocumentChanged;
            }
        }

        private void ActiveCanvas_DocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            ClearTraceImageFromViewport();
        }

        /// <summary>
        /// Unsubscribes first so the handler can no longer fire. It then clears the preview, frees
        /// the bitmap and closes any open map window.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged -= ActiveCanvas_DocumentChanged;
            }
            ClearTraceImageFromViewport();
            _regionBitmap?.Dispose();
            _mapForm?.Close();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Acts only while the background preview is on; otherwise the viewport's trace image is
        /// left as it is.
        /// </summary>
        private void ClearTraceImageFromViewport()
        {
            if (_showInBackground)
            {
                var view = Rhino.RhinoDoc.ActiveDoc?.Views.ActiveView;
                if (view != null)
                {
                    view.ActiveViewport.ClearTraceImage();
                    view.Redraw();
                }
            }
        }

        /// <summary>
        /// Fixed identity that saved Grasshopper files use to find this component again.
        /// </summary>
        public override Guid ComponentGuid => new Guid("81E7FA00-7BDA-4037-932F-ED65A1898427");
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.homeaddress;

        public override void CreateAttributes()
        {
            m_attributes = new AddressFromCoordinatesAdvancedAttributes(this);
        }

        /// <summary>
        /// Stores the address fields, file paths, bounds and preview flag; the bitmap itself and
        /// the task state are not written.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("FullAddress", _lastGeocodingResult.FullAddress);
            writer.SetString("Road", _lastGeocodingResult.Road);
            writer.SetString("City", _lastGeocodingResult.City);
            writer.SetString("Country", _lastGeocodingResult.Country);
            writer.SetString("PostalCode", _lastGeocodingResult.PostalCode);
            writer.SetString("OSMFilePath", _lastOSMFilePath);
            writer.SetString("ImageFilePath", _lastImageFilePath);
            writer.SetString("OSMBounds", _lastOSMBounds);
            writer.SetBoolean("ShowInBackground", _showInBackground);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            _lastGeocodingResult.FullAddress = reader.GetString("FullAddress");
            _lastGeocodingResult.Road = reader.GetString("Road");
            _lastGeocodingResult.City = reader.GetString("City");
            _lastGeocodingResult.Country = reader.GetString("Country");
            _lastGeocodingResult.PostalCode = reader.GetString("PostalCode");
            _lastOSMFilePath = reader.GetString("OSMFilePath");
            _lastImageFilePath = reader.GetString("ImageFilePath");
            _lastOSMBounds = reader.GetString("OSMBounds");
            // TryGetBoolean leaves the flag unchanged when the key is missing from the file.
            reader.TryGetBoolean("ShowInBackground", ref _showInBackground);
            return base.Read(reader);
        }

        /// <summary>
        /// The item is enabled only when both a bitmap and bounds exist; the handler still checks
        /// placement again before using them.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            bool enabled = (_regionBitmap != null && !string.IsNullOrEmpty(_lastOSMBounds));
            var item = Menu_AppendItem(menu, "Send Bitmap to Rhino", SendToRhinoHandler, enabled);
            item.ToolTipText = "Places the captured map image into the Rhino viewport as a Picture Frame object.";
        }

        /// <summary>
        /// Can run outside a solution, so it pulls input data itself and reads only the first item
        /// of the first branch of each input. Radius falls back to 500 when its input holds
        /// nothing.
        /// </summary>
        public void ShowMapWindow()
        {
            double lat = 0.0;
            double lon = 0.0;
            double radius = 500.0;

            // CollectData fills VolatileData from upstream sources, which is needed because no
            // IGH_DataAccess is available here.
            Params.Input[0].CollectData();
            Params.Input[1].CollectData();
            Params.Input[2].CollectData();

            if (Params.Input[0].VolatileData.IsEmpty || Params.Input[1].VolatileData.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please connect Latitude and Longitude inputs.");
                return;
            }

            // The cast assumes the collected item is a GH_Number, which matches the number
            // parameters registered for inputs 0–2.
            lat = ((GH_Number)Params.Input[0].VolatileData.get_Branch(0)[0]).Value;
            lon = ((GH_Number)Params.Input[1].VolatileData.get_Branch(0)[0]).Value;

            if (!Params.Input[2].VolatileData.IsEmpty)
            {
                radius = ((GH_Number)Params.Input[2].VolatileData.get_Branch(0)[0]).Value;
            }

            // An open window is moved to the new location and raised instead of opening a second
            // one.
            if (_mapForm != null)
            {
                _mapForm.UpdateLocation(lat, lon, radius);
                _mapForm.BringToFront();
            }
            else
            {
                _mapForm = new MapFormEtoAdvanced(lat, lon, radius);
                // Resetting the field on close lets SolveInstance and the next double-click see
                // that no window is open.
                _mapForm.Closed += (s, e) => _mapForm = null;
                
                _mapForm.ShowInTaskbar = false;
                // Ties the window to Rhino's main window and keeps it out of the taskbar.
                _mapForm.Owner = Rhino.UI.RhinoEtoApp.MainWindow;
                
                _mapForm.Show();
            }

            // Recording these stops SolveInstance from sending the same location to the window
            // again.
            _lastMapLat = lat;
            _lastMapLon = lon;
            _lastMapRadius = radius;
        }

        /// <summary>
        /// Order matters: SolveInstance and ShowMapWindow read inputs by index 0–5.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Latitude", "Lat", "Latitude of the point to look up.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Longitude", "Lon", "Longitude of the point to look up.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Radius", "Rad", "Radius in meters for OSM data download (default: 500m)", GH_ParamAccess.item, 500.0);
            pManager.AddBooleanParameter("Download OSM & Image", "Get", "Set to true to download OSM data and the corresponding map image.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Show Background", "Show", "Toggles a preview of the map image directly in the Rhino viewport.", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Save Folder", "Dir", "Folder to save the OSM and image files (optional, will use temp folder if empty)", GH_ParamAccess.item, "");
        }

        /// <summary>
        /// SetAllOutputs and SolveInstance address these outputs by their full names, so renaming
        /// one here breaks those calls.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Full Address", "A", "The full, formatted address.", GH_ParamAccess.item);
            pManager.AddTextParameter("Road", "Rd", "The road or street name.", GH_ParamAccess.item);
            pManager.AddTextParameter("City", "C", "The city, town, or village.", GH_ParamAccess.item);
            pManager.AddTextParameter("Country", "Co", "The country.", GH_ParamAccess.item);
            pManager.AddTextParameter("Postal Code", "PC", "The postal code.", GH_ParamAccess.item);
            pManager.AddTextParameter("OSM File", "OSMFile", "Path to the downloaded OSM file.", GH_ParamAccess.item);
            pManager.AddTextParameter("Image File Path", "ImgPath", "Path to the saved map image file.", GH_ParamAccess.item);
            pManager.AddTextParameter("OSM Bounds", "Bounds", "Bounding box used for OSM download (south,west,north,east)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Region Bitmap", "Bitmap", "Bitmap image of the OSM region matching the downloaded data bounds", GH_ParamAccess.item);
            pManager.AddTextParameter("Image Dimensions", "ImgSize", "Width x Height of the captured image in pixels", GH_ParamAccess.item);
        }

        /// <summary>
        /// Runs as a state machine across passes. A missing location resets state; a new location
        /// drops all cached results. Without a pending lookup it starts one and returns, and a
        /// finished lookup is consumed. A rising Get edge or a changed radius then starts the
        /// download, whose continuation starts the bitmap capture.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double lat = 0.0, lon = 0.0, radius = 500.0;
            bool performDownload = false;
            string saveFolder = "";
            bool toggleShowInBackground = false;

            // Without both coordinates the sentinels return, so any later real input counts as a
            // location change; every output is cleared.
            if (!DA.GetData(0, ref lat) || !DA.GetData(1, ref lon))
            {
                _lastRequestLat = -999.0; _lastRequestLon = -999.0;
                _lastGeocodingResult = new GeocodingResult();
                Message = "Idle";
                for (int i = 0; i < Params.Output.Count; i++) DA.SetData(i, null);
                return;
            }

            DA.GetData(2, ref radius);
            DA.GetData(3, ref performDownload);
            DA.GetData(4, ref toggleShowInBackground);
            DA.GetData(5, ref saveFolder);

            // The Show input is applied only on change, so a steady true does not reset the trace
            // image on every pass.
            if (toggleShowInBackground != _lastShowInBackgroundState)
            {
                _showInBackground = toggleShowInBackground;
                UpdateTraceImage(_showInBackground);
                _lastShowInBackgroundState = toggleShowInBackground;
            }

            // A 1e-9 degree tolerance absorbs float noise; that is well under a millimetre on the
            // ground.
            bool locationChanged = Math.Abs(lat - _lastRequestLat) > 1e-9 || Math.Abs(lon - _lastRequestLon) > 1e-9;

            // A new point discards every cached result and drops the task references. It also
            // removes the preview, and the -1 radius makes the next download count as a radius
            // change.
            if (locationChanged)
            {
                _geocodingTask = null; _osmDownloadTask = null; _bitmapCaptureTask = null;
                _lastGeocodingResult = new GeocodingResult();
                _lastOSMFilePath = ""; _lastImageFilePath = "";
                _lastOSMBounds = "";
                _regionBitmap?.Dispose();
                _regionBitmap = null;
                _lastBitmapBounds = "";
                _lastRadius = -1.0;
                
                UpdateTraceImage(false);
            }

            _lastRequestLat = lat;
            _lastRequestLon = lon;

            // Repeats on each pass while the faulted task is still referenced.
            if (_osmDownloadTask != null && _osmDownloadTask.IsFaulted)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "OSM download failed: " + _osmDownloadTask.Exception?.InnerException?.Message);

            // Outputs come from the cached result right away, so they stay filled while a new
            // lookup or download runs.
            if (_lastGeocodingResult.IsValid) SetAllOutputs(DA, _lastGeocodingResult, _lastOSMFilePath, _lastImageFilePath, _lastOSMBounds);

            if (_lastGeocodingResult.IsValid)
            {
                Message = $"{_lastGeocodingResult.City}\n{_lastGeocodingResult.Country}";
                if (_regionBitmap != null)
                {
                    DA.SetData("Region Bitmap", new Bitmap(_regionBitmap)); // a copy: a new region frees _regionBitmap
                    DA.SetData("Image Dimensions", $"{_regionBitmap.Width} x {_regionBitmap.Height}");
                }
            }

            if (_mapForm != null)
            {
                // Exact comparison against the values last sent; Invoke runs the update on the UI
                // thread that owns the window.
                if (lat != _lastMapLat || lon != _lastMapLon || radius != _lastMapRadius)
                {
                    Eto.Forms.Application.Instance.Invoke(() => {
                        _mapForm.UpdateLocation(lat, lon, radius);
                    });
                    _lastMapLat = lat;
                    _lastMapLon = lon;
                    _lastMapRadius = radius;
                }
            }

            // Whenever no lookup is pending, one starts for the current point and the pass ends
            // here. On completion the continuation schedules a solution 1 ms later that expires
            // this component, and that pass consumes the result.
            if (_geocodingTask == null)
            {
                _geocodingTask = GetGeocodingDataAsync(lat, lon);
                _geocodingTask.ContinueWith(t => Eto.Forms.Application.Instance.Invoke(() => OnPingDocument()?.ScheduleSolution(1, d => ExpireSolution(false))), TaskScheduler.Default);
                ExpireSolution(true);
                return;
            }

            if (!_geocodingTask.IsCompleted) return;

            if (_geocodingTask != null)
            {
                // The task's AggregateException wraps the real error, so the inner message is the
                // one reported.
                if (_geocodingTask.IsFaulted)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Address lookup failed: " + _geocodingTask.Exception?.InnerException?.Message);
                else
                {
                    if (!_lastGeocodingResult.IsValid) SetAllOutputs(DA, _geocodingTask.Result, _lastOSMFilePath, _lastImageFilePath, _lastOSMBounds);
                    _lastGeocodingResult = _geocodingTask.Result;
                }

                _geocodingTask = null;
            }

            // Example: Get went false→true, so justTriggered is true. With Get held true and the
            // radius moved from 500 to 750, radiusChanged is true instead. The 0.001 tolerance is
            // in metres.
            bool justTriggered = performDownload && !_lastDownloadState;
            bool radiusChanged = performDownload && Math.Abs(radius - _lastRadius) > 0.001;

            // Clearing the finished task is what allows the block below to run again; without a
            // valid address nothing is cleared.
            if ((justTriggered || radiusChanged) && _lastGeocodingResult.IsValid)
            {
                _osmDownloadTask = null;
            }

            if (performDownload && _lastGeocodingResult.IsValid && _osmDownloadTask == null)
            {
                _lastRadius = radius;
                var bounds = CalculateBounds(lat, lon, radius);
                // Invariant culture gives "south,west,north,east" with dot decimals, which
                // CalculateBitmapPlacement and CaptureRegionBitmapAsync split on commas and parse
                // back.
                _lastOSMBounds = FormattableString.Invariant($"{bounds.south},{bounds.west},{bounds.north},{bounds.east}");
                
                // An empty or whitespace folder falls back to the system temp folder.
                string targetFolder = string.IsNullOrWhiteSpace(saveFolder) ? Path.GetTempPath() : saveFolder;
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                // Example: lat 47.37689, lon 8.54169, radius 500.7 gives "47.3769_8.5417_Rad500m_"
                // plus the timestamp. The radius is truncated, and the timestamp makes every
                // download write new files.
                string baseName = $"{lat:F4}_{lon:F4}_Rad{(int)radius}m_{timestamp}";
                
                _lastOSMFilePath = Path.Combine(targetFolder, baseName + ".osm");
                _lastImageFilePath = Path.Combine(targetFolder, baseName + ".png");
                
                // The continuation runs on a pool thread. On success it starts the capture once
                // per bounds; on failure it blanks both paths. Either way it schedules a solution
                // so the new paths or the error message appear.
                _osmDownloadTask = DownloadOSMDataAsync(bounds.south, bounds.west, bounds.north, bounds.east, _lastOSMFilePath);
                
                _osmDownloadTask.ContinueWith(t => {
                    if (!t.IsFaulted)
                    {
                        if (_lastOSMBounds != _lastBitmapBounds)
                        {
                            _lastBitmapBounds = _lastOSMBounds;
                            // Not awaited here; the capture schedules its own solution when the
                            // image is ready.
                            _bitmapCaptureTask = CaptureRegionBitmapAsync(_lastImageFilePath);
                        }
                    }
                    else
                    {
                        _lastOSMFilePath = ""; _lastImageFilePath = "";
                    }
                    Eto.Forms.Application.Instance.Invoke(() => {
                        var doc = OnPingDocument();
                        doc?.ScheduleSolution(1, d => ExpireSolution(false));
                    });
                }, TaskScheduler.Default);
            }
            // Passes that return early while a lookup is pending do not record the Get state.
            _lastDownloadState = performDownload;
        }

        /// <summary>
        /// Uses about 111320 m per degree of latitude and shrinks longitude degrees by cos(lat).
        /// Example: lat 60 and 500 m give latDiff ≈ 0.004492° and lonDiff ≈ 0.008983°. Near ±90°
        /// the cosine nears zero and the longitude span grows without bound.
        /// </summary>
        private (double south, double west, double north, double east) CalculateBounds(double lat, double lon, double radiusMeters)
        {
            double latDiff = radiusMeters / 111320.0;
            double lonDiff = radiusMeters / (111320.0 * Math.Cos(lat * Math.PI / 180.0));
            return (lat - latDiff, lon - lonDiff, lat + latDiff, lon + lonDiff);
        }

        /// <summary>
        /// Sets only the text outputs; the bitmap and its size are set separately in SolveInstance.
        /// </summary>
        private void SetAllOutputs(IGH_DataAccess DA, GeocodingResult result, string osmPath, string imgPath, string osmBounds)
        {
            DA.SetData("Full Address", result.FullAddress);
            DA.SetData("Road", result.Road);
            DA.SetData("City", result.City);
            DA.SetData("Country", result.Country);
            DA.SetData("Postal Code", result.PostalCode);
            DA.SetData("OSM File", osmPath);
            DA.SetData("Image File Path", imgPath);
            DA.SetData("OSM Bounds", osmBounds);
        }

        /// <summary>
        /// Shows the saved PNG as the active viewport's trace image, sized and placed like the
        /// picture frame. If show is false or the file is missing, it clears the trace image
        /// instead. If placement fails, nothing is set, but the view still redraws.
        /// </summary>
        private void UpdateTraceImage(bool show)
        {
            var view = Rhino.RhinoDoc.ActiveDoc?.Views.ActiveView;
            if (view == null) return;

            if (show && !string.IsNullOrEmpty(_lastImageFilePath) && File.Exists(_lastImageFilePath))
            {
                var placement = CalculateBitmapPlacement();
                if (placement.HasValue)
                {
                    view.ActiveViewport.SetTraceImage(_lastImageFilePath, placement.Value.Plane, placement.Value.Width, placement.Value.Height, false, false);
                }
            }
            else
            {
                view.ActiveViewport.ClearTraceImage();
            }

            view.Redraw();
        }

        /// <summary>
        /// Adds the map image to the active Rhino document as a picture frame laid on the active
        /// construction plane.
        /// </summary>
        private void SendToRhinoHandler(object sender, EventArgs e)
        {
            var placement = CalculateBitmapPlacement();

            if (!placement.HasValue)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Bitmap or bounds data not available to send.");
                return;
            }

            try
            {
                string imagePath = _lastImageFilePath;
                // Falls back to writing the in-memory bitmap to a uniquely named temp PNG when no
                // saved image file exists.
                if (string.IsNullOrEmpty(imagePath) || !System.IO.File.Exists(imagePath))
                {
                    imagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{Guid.NewGuid()}.png");
                    _regionBitmap.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
                }

                var doc = Rhino.RhinoDoc.ActiveDoc;
                if (doc == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document found.");
                    return;
                }

                // The arguments give a picture frame that is not a mesh and not self-illuminated,
                // with the bitmap embedded in the document, so it does not depend on the file
                // staying on disk.
                doc.Objects.AddPictureFrame(
                    placement.Value.Plane,
                    imagePath,
                    false,
                    placement.Value.Width,
                    placement.Value.Height,
                    false,
                    true
                );

                doc.Views.Redraw();
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to send image to Rhino: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns the stored bounds into a rectangle centred on the active construction plane's
        /// origin. The width is the ground length of the south edge and the height that of the west
        /// edge, both in metres, passed on unchanged as model lengths. The returned plane's origin
        /// is the lower-left corner.
        /// </summary>
        private (Plane Plane, double Width, double Height)? CalculateBitmapPlacement()
        {
            if (string.IsNullOrEmpty(_lastOSMBounds)) return null;

            string[] boundsArray = _lastOSMBounds.Split(',');
            if (boundsArray.Length != 4) return null;

            double south, west, north, east;
            // A part that fails to parse leaves its value at 0.
            double.TryParse(boundsArray[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out south);
            double.TryParse(boundsArray[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out west);
            double.TryParse(boundsArray[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out north);
            double.TryParse(boundsArray[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out east);

            // Example: lat 60 with radius 500 gives about 999 × 999, slightly under 1000, because
            // 111320 m per degree exceeds this sphere's roughly 111195 m.
            double width = CalculateDistance(south, west, south, east);
            double height = CalculateDistance(south, west, north, west);

            var doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc == null) return null;

            var cplane = doc.Views.ActiveView.ActiveViewport.GetConstructionPlane().Plane;

            Point3d originPoint = cplane.Origin - (cplane.XAxis * width * 0.5) - (cplane.YAxis * height * 0.5);
            Plane planeAtOrigin = new Plane(originPoint, cplane.XAxis, cplane.YAxis);

            return (planeAtOrigin, width, height);
        }


        /// <summary>
        /// Haversine great-circle distance on a sphere of radius 6371000 m; the result is in
        /// metres.
        /// </summary>
        private double CalculateDistance(double lat1, double lon1, double lat2, double lon2)
            {
                double dLat = (lat2 - lat1) * Math.PI / 180.0;
                double dLon = (lon2 - lon1) * Math.PI / 180.0;
                double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                           Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) *
                           Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
                double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
                return 6371000.0 * c;
            }

            /// <summary>
            /// Reads _lastOSMBounds when it runs, not when it was started. It lays tiles onto a
            /// light-gray canvas so failed tiles show gray, then crops to the bounds. It swaps in
            /// the new bitmap and saves the PNG. Finally, on the UI thread, it refreshes the
            /// preview and schedules a solution.
            /// </summary>
            private async Task CaptureRegionBitmapAsync(string imageSavePath)
            {
                if (string.IsNullOrEmpty(_lastOSMBounds)) return;

                string[] boundsArray = _lastOSMBounds.Split(',');
                if (boundsArray.Length != 4) return;

                double south, west, north, east;
                double.TryParse(boundsArray[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out south);
                double.TryParse(boundsArray[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out west);
                double.TryParse(boundsArray[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out north);
                double.TryParse(boundsArray[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out east);

                try
                {
                    TileLayout tileInfo = CalculateOptimalTileLayout(south, west, north, east);

                    Bitmap fullTilesBitmap = new Bitmap(tileInfo.totalWidth, tileInfo.totalHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    using (Graphics graphics = Graphics.FromImage(fullTilesBitmap))
                    {
                        graphics.Clear(Color.LightGray);
                        await CompositeTilesAsync(graphics, tileInfo);
                    }

                    // The crop is a separate bitmap, so the full canvas can be disposed right
                    // away.
                    Bitmap croppedBitmap = CropToExactBounds(fullTilesBitmap, tileInfo);
                    fullTilesBitmap.Dispose();

                    _regionBitmap?.Dispose();
                    _regionBitmap = croppedBitmap;

                    // An empty path skips saving; the bitmap is still kept for outputs and for
                    // SendToRhinoHandler.
                    if (!string.IsNullOrEmpty(imageSavePath))
                    {
                        string directory = Path.GetDirectoryName(imageSavePath);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                        _regionBitmap.Save(imageSavePath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    Eto.Forms.Application.Instance.Invoke(() => {
                        UpdateTraceImage(_showInBackground);
                        var doc = OnPingDocument();
                        doc?.ScheduleSolution(1, d => ExpireSolution(false));
                    });
                }
                catch (Exception ex)
                {
                    // Rethrows with only the message, which faults the capture task.
                    throw new Exception("Failed to capture region bitmap: " + ex.Message);
                }
            }

            /// <summary>
            /// Sends a reverse-geocoding request with coordinates in invariant culture, asking for
            /// XML with address details. GetStringAsync throws on a non-success status, which
            /// faults the task. City falls back from city to town to village to "N/A"; other
            /// missing fields become "N/A".
            /// </summary>
            private async Task<GeocodingResult> GetGeocodingDataAsync(double lat, double lon)
            {
                string url = $"{Properties.Settings.Default.NominatimBaseUrl}/reverse?format=xml&lat={lat.ToString(System.Globalization.CultureInfo.InvariantCulture)}&lon={lon.ToString(System.Globalization.CultureInfo.InvariantCulture)}&zoom=18&addressdetails=1";

                string xmlResponse = await httpClient.GetStringAsync(url);
                if (string.IsNullOrEmpty(xmlResponse))
                {
                    throw new Exception("No response from geocoding server.");
                }

                XDocument xml = XDocument.Parse(xmlResponse);

                var result = xml.Element("reversegeocode")?.Element("result");
                var addressParts = xml.Element("reversegeocode")?.Element("addressparts");

                // Both the result element and the address parts are required; without either, the
                // lookup fails and no result is cached.
                if (result == null || addressParts == null)
                {
                    throw new Exception("Could not find a valid address for this location.");
                }

                return new GeocodingResult
                {
                    FullAddress = CleanString(result.Value),
                    Road = CleanString(addressParts.Element("road")?.Value ?? "N/A"),
                    City = CleanString(addressParts.Element("city")?.Value ?? addressParts.Element("town")?.Value ?? addressParts.Element("village")?.Value ?? "N/A"),
                    Country = CleanString(addressParts.Element("country")?.Value ?? "N/A"),
                    PostalCode = CleanString(addressParts.Element("postcode")?.Value ?? "N/A")
                };
            }

            private async Task DownloadOSMDataAsync(double south, double west, double north, double east, string filePath)
            {
                // Overpass QL: unions all nodes, ways and relations inside the box (south, west,
                // north, east order) and prints them with metadata. It then recurses down (">") to
                // fetch referenced nodes and members. The 25 is a server-side timeout in seconds.
                string overpassQuery =
                    $"[out:xml][timeout:25];" +
                    $"(" +
                    $"node({south.ToString(System.Globalization.CultureInfo.InvariantCulture)},{west.ToString(System.Globalization.CultureInfo.InvariantCulture)},{north.ToString(System.Globalization.CultureInfo.InvariantCulture)},{east.ToString(System.Globalization.CultureInfo.InvariantCulture)});" +
                    $"way({south.ToString(System.Globalization.CultureInfo.InvariantCulture)},{west.ToString(System.Globalization.CultureInfo.InvariantCulture)},{north.ToString(System.Globalization.CultureInfo.InvariantCulture)},{east.ToString(System.Globalization.CultureInfo.InvariantCulture)});" +
                    $"relation({south.ToString(System.Globalization.CultureInfo.InvariantCulture)},{west.ToString(System.Globalization.CultureInfo.InvariantCulture)},{north.ToString(System.Globalization.CultureInfo.InvariantCulture)},{east.ToString(System.Globalization.CultureInfo.InvariantCulture)})" +
                    $");out meta;>;out meta skel qt;";

                string apiUrl = Properties.Settings.Default.OverpassApiUrl;

                HttpContent content = new StringContent(overpassQuery, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage response = await httpClient.PostAsync(apiUrl, content);
                // A non-success status throws here, so the task faults and its continuation blanks
                // the file paths.
                response.EnsureSuccessStatusCode();
                string osmDataString = await response.Content.ReadAsStringAsync();

                // A bounds element matching the requested box is inserted into the output so the
                // file records the box it was cut from.
                string boundsTag = $"  <bounds minlat=\"{south.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" minlon=\"{west.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" maxlat=\"{north.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" maxlon=\"{east.ToString(System.Globalization.CultureInfo.InvariantCulture)}\"/>";

                // Finds the '>' that closes the opening <osm ...> tag; the bounds element goes
                // right after it.
                int osmTagEnd = osmDataString.IndexOf(">", osmDataString.IndexOf("<osm"));
                if (osmTagEnd != -1)
                {
                    osmDataString = osmDataString.Insert(osmTagEnd + 1, "\n" + boundsTag + "\n");
                }


                string directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // FileMode.Create overwrites any existing file of the same name.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(fileStream, System.Text.Encoding.UTF8))
                {
                    await writer.WriteAsync(osmDataString);
                }
            }

            /// <summary>
            /// Drops control characters, collapses whitespace runs to one space and trims. Null or
            /// empty input is returned as is. Example: "  Main   Street " becomes "Main Street". A
            /// tab or newline between words is dropped, not replaced, so "Main\nStreet" becomes
            /// "MainStreet".
            /// </summary>
            private string CleanString(string input)
            {
                if (string.IsNullOrEmpty(input)) return input;
                var sb = new StringBuilder();
                foreach (char c in input)
                {
                    if (!char.IsControl(c))
                    {
                        sb.Append(c);
                    }
                }
                return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
            }
            /// <summary>
            /// Picks a zoom of CalculateZoomLevel plus 3, clamped to 10–18, and finds the tile
            /// range covering the box. Tile Y grows southwards, so north gives the smaller Y. Crop
            /// values are pixel offsets of the box edges within the 256-pixel tile canvas,
            /// truncated. Example: a 500 m box at lat 60 spans about 0.018°, so 16 + 3 = 19,
            /// clamped to 18.
            /// </summary>
            private TileLayout CalculateOptimalTileLayout(double south, double west, double north, double east)
            {
                int zoom = Math.Min(18, Math.Max(10, CalculateZoomLevel(south, west, north, east) + 3));

                int minTileX = LonToTileX(west, zoom);
                int maxTileX = LonToTileX(east, zoom);
                int minTileY = LatToTileY(north, zoom);
                int maxTileY = LatToTileY(south, zoom);

                int tilesWide = (maxTileX - minTileX + 1);
                int tilesHigh = (maxTileY - minTileY + 1);

                return new TileLayout
                {
                    zoom = zoom,
                    minTileX = minTileX,
                    maxTileX = maxTileX,
                    minTileY = minTileY,
                    maxTileY = maxTileY,
                    tilesWide = tilesWide,
                    tilesHigh = tilesHigh,
                    totalWidth = tilesWide * 256,
                    totalHeight = tilesHigh * 256,
                    cropLeft = (int)((LonToTileXPrecise(west, zoom) - minTileX) * 256),
                    cropTop = (int)((LatToTileYPrecise(north, zoom) - minTileY) * 256),
                    cropRight = (int)((LonToTileXPrecise(east, zoom) - minTileX) * 256),
                    cropBottom = (int)((LatToTileYPrecise(south, zoom) - minTileY) * 256)
                };
            }

            /// <summary>
            /// Starts every tile download at once and waits for all of them. Each tile is drawn at
            /// its 256-pixel offset from the top-left tile. A null tile is skipped, leaving the
            /// canvas background showing.
            /// </summary>
            private async Task CompositeTilesAsync(Graphics graphics, TileLayout layout)
            {
                var downloadTasks = new System.Collections.Generic.List<Task<(int x, int y, Bitmap tile)>>();

                for (int ty = layout.minTileY; ty <= layout.maxTileY; ty++)
                {
                    for (int tx = layout.minTileX; tx <= layout.maxTileX; tx++)
                    {
                        int localTx = tx;
                        int localTy = ty;
                        downloadTasks.Add(DownloadTileAsync(localTx, localTy, layout.zoom));
                    }
                }

                var tiles = await Task.WhenAll(downloadTasks);

                foreach (var (x, y, tile) in tiles)
                {
                    if (tile != null)
                    {
                        int pixelX = (x - layout.minTileX) * 256;
                        int pixelY = (y - layout.minTileY) * 256;
                        graphics.DrawImage(tile, pixelX, pixelY);
                        // Tiles are disposed once drawn; the canvas holds the pixels.
                        tile.Dispose();
                    }
                }
            }

            /// <summary>
            /// Copies the box's pixel rectangle out of the tile canvas, clamped to the canvas
            /// edges. If the box has no positive width or height, the whole canvas is copied
            /// instead.
            /// </summary>
            private Bitmap CropToExactBounds(Bitmap fullBitmap, TileLayout layout)
            {
                int cropWidth = layout.cropRight - layout.cropLeft;
                int cropHeight = layout.cropBottom - layout.cropTop;

                if (cropWidth <= 0 || cropHeight <= 0)
                {
                    return new Bitmap(fullBitmap);
                }

                Rectangle cropRect = new Rectangle(
                    Math.Max(0, layout.cropLeft),
                    Math.Max(0, layout.cropTop),
                    Math.Min(cropWidth, fullBitmap.Width - Math.Max(0, layout.cropLeft)),
                    Math.Min(cropHeight, fullBitmap.Height - Math.Max(0, layout.cropTop))
                );

                Bitmap croppedBitmap = new Bitmap(cropRect.Width, cropRect.Height);
                using (Graphics g = Graphics.FromImage(croppedBitmap))
                {
                    Rectangle destRect = new Rectangle(0, 0, cropRect.Width, cropRect.Height);
                    g.DrawImage(fullBitmap, destRect, cropRect, GraphicsUnit.Pixel);
                }

                return croppedBitmap;
            }

            /// <summary>
            /// Fetches one tile as {base}/{zoom}/{x}/{y}.png after a 50 ms pause. A failed status
            /// or any exception yields a null tile instead of failing the whole capture.
            /// </summary>
            private async Task<(int x, int y, Bitmap tile)> DownloadTileAsync(int tileX, int tileY, int zoom)
            {
                try
                {
                    string tileUrl = $"{Properties.Settings.Default.TileServerBaseUrl}/{zoom}/{tileX}/{tileY}.png";
                    await Task.Delay(50);

                    using (HttpResponseMessage response = await httpClient.GetAsync(tileUrl))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            byte[] tileData = await response.Content.ReadAsByteArrayAsync();
                            using (MemoryStream ms = new MemoryStream(tileData))
                            using (Bitmap decoded = new Bitmap(ms))
                            {
                                // Copying the decoded image frees it from the MemoryStream, which
                                // GDI+ would otherwise need kept open for the bitmap's whole life.
                                return (tileX, tileY, new Bitmap(decoded));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Failed to download tile {tileX},{tileY}: {ex.Message}");
                }

                return (tileX, tileY, null);
            }
            /// <summary>
            /// Floors the precise tile coordinate to get the index of the tile that contains the
            /// point.
            /// </summary>
            private int LonToTileX(double lon, int zoom)
            {
                return (int)Math.Floor(LonToTileXPrecise(lon, zoom));
            }

            private int LatToTileY(double lat, int zoom)
            {
                return (int)Math.Floor(LatToTileYPrecise(lat, zoom));
            }

            /// <summary>
            /// Web Mercator tile X. Example: zoom 1 and lon 90 give (270 / 360) × 2 = 1.5, which is
            /// tile 1.
            /// </summary>
            private double LonToTileXPrecise(double lon, int zoom)
            {
                return (lon + 180.0) / 360.0 * Math.Pow(2.0, zoom);
            }

            /// <summary>
            /// Web Mercator tile Y, which counts from the north. Example: lat 0 gives ln(1) = 0, so
            /// y = 2^zoom / 2, the middle row.
            /// </summary>
            private double LatToTileYPrecise(double lat, int zoom)
            {
                double latRad = lat * Math.PI / 180.0;
                return (1.0 - Math.Log(Math.Tan(latRad) + 1.0 / Math.Cos(latRad)) / Math.PI) / 2.0 * Math.Pow(2.0, zoom);
            }

            /// <summary>
            /// Maps the larger of the two degree spans to a base zoom; bigger areas get lower
            /// zooms. Example: a span of 0.018° passes the 0.01 test and returns 16.
            /// </summary>
            private int CalculateZoomLevel(double south, double west, double north, double east)
            {
                double latDiff = north - south;
                double lonDiff = east - west;
                double maxDiff = Math.Max(latDiff, lonDiff);

                if (maxDiff > 10.0) return 6;  
                if (maxDiff > 5.0) return 8; 
                if (maxDiff > 1.0) return 10;  
                if (maxDiff > 0.5) return 12;  
                if (maxDiff > 0.1) return 14;  
                if (maxDiff > 0.01) return 16;
                return 18;
            }

            /// <summary>
            /// Tile range and canvas size for one capture, plus the box edges as pixel offsets
            /// within that canvas.
            /// </summary>
            private struct TileLayout
            {
                public int zoom;
                public int minTileX;
                public int maxTileX;
                public int minTileY;
                public int maxTileY;
                public int tilesWide;
                public int tilesHigh;
                public int totalWidth;
                public int totalHeight;
                public int cropLeft;
                public int cropTop;
                public int cropRight;
                public int cropBottom;
            }

            /// <summary>
            /// An address counts as valid only when FullAddress is non-empty; the other fields may
            /// still be "N/A".
            /// </summary>
            private class GeocodingResult
            {
                public string FullAddress { get; set; } = "";
                public string Road { get; set; } = "";
                public string City { get; set; } = "";
                public string Country { get; set; } = "";
                public string PostalCode { get; set; } = "";
                public bool IsValid => !string.IsNullOrEmpty(FullAddress);
            }
        }
    }
