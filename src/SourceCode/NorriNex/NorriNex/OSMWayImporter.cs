/*
 * Holds part of a Grasshopper component that imports an .osm file: its inputs and outputs, cached
 * state kept between solves, height parsing, a UTM projection description builder, and a viewport
 * trace image. CalculateBitmapPlacement builds a plane and size from _cachedBoundsUTM, moving the
 * plane toward the origin when the Center at Origin input is true. UpdateTraceImage uses that
 * placement to show _imageFilePath behind the active view. The trace image is cleared from every
 * view when the component leaves the document or the canvas switches documents, but only while
 * _showInBackground is set. Both image methods return early, or clear the image, while
 * _cachedBoundsUTM is still Unset.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace NorriNex
{
    public partial class OSMImporter : GH_Component
    {
        public OSMImporter()
            : base("OSM Importer", "OSMImport", "Reads an .osm file and can display the corresponding map image. It automatically uses the file's <bounds> tag for the projection origin, or falls back to manual Lat/Lon inputs. Always uses UTM for accuracy.", "Wizard", "F | Geos")
        {
        }


        // Cached composite geometry
        private List<Curve> _cachedBuildingsUTM;
        private List<double> _cachedBuildingHeights;
        private List<Curve> _cachedHighwaysUTM;
        private List<Curve> _cachedOtherWaysUTM;
        private string _lastFilePath = null;
        private DateTime _lastFileWriteTime = DateTime.MinValue;
        private bool _lastRunState = false;
        private double _lastFallbackHeight = -1.0;
        private double _lastHeightPerLevel = -1.0;

        // Fields for the trace image functionality
        private bool _showInBackground = false;
        private bool _lastShowInBackgroundState = false;
        private string _imageFilePath;
        /// <summary>
        /// Starts Unset, so IsValid is false and no trace image is placed until real bounds are
        /// stored.
        /// </summary>
        private Rectangle3d _cachedBoundsUTM = Rectangle3d.Unset;
        private Point3d _cachedOriginUtmPoint;
        private string _cachedCoordinateSystem;

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // The handler is attached only when a canvas exists; it removes the trace image when
            // the canvas shows another document.
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                Grasshopper.Instances.ActiveCanvas.DocumentChanged += ActiveCanvas_DocumentChanged;
            }
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            if (Grasshopper.Instances.ActiveCanvas != null)
            {
                Grasshopper.Instances.ActiveCanvas.DocumentChanged -= ActiveCanvas_DocumentChanged;
            }
            // Clears the image before the base removal so the trace image does not outlive the
            // component.
            ClearTraceImageFromViewport();
            base.RemovedFromDocument(document);
        }

        private void ActiveCanvas_DocumentChanged(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.Canvas.GH_CanvasDocumentChangedEventArgs e)
        {
            ClearTraceImageFromViewport();
        }

        private void ClearTraceImageFromViewport()
        {
            // Views are touched only while this component's background toggle is on, so other
            // trace images are left alone when it is off.
            if (this._showInBackground)
            {
               
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc != null)
                {
                    // Every view is cleared, while UpdateTraceImage sets the image only on the
                    // active view.
                    foreach (var view in doc.Views)
                    {
                        if (view != null)
                        {
                            view.ActiveViewport.ClearTraceImage();
                            view.Redraw();
                        }
                    }
                }
            }
        }


        public override Guid ComponentGuid => new Guid("25BC6159-C9F4-4248-AAC6-371F137EEBB1");
       public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.osm;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
           

            pManager.AddParameter(new Param_FilePath(), "OSM File Path", "Path", "The file path for the .osm file.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Latitude", "Lat", "Latitude for the origin point. [Optional: Inferred from file if <bounds> exist]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Longitude", "Lon", "Longitude for the origin point. [Optional: Inferred from file if <bounds> exist]", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Center at Origin", "Center", "If true, moves the projected geometry from its global UTM position to the Rhino origin.", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Fallback Height", "FbH", "Height for buildings that have no height or level data.", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Height Per Level", "H/L", "The height to use for each level when only 'building:levels' data is available.", GH_ParamAccess.item, 3.0);
            pManager.AddBooleanParameter("Trim", "T", "Trim output curves.", GH_ParamAccess.item, false);
            // Input for showing the background image
            pManager.AddBooleanParameter("Show Background", "Show", "If an image with the same name exists, show it in the background.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Run", "R", "Set to true to read the file.", GH_ParamAccess.item, false);

            // Latitude and longitude may stay unwired; every other input either has a default
            // value or, for the path, must be supplied.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Buildings", "B", "Closed polylines representing building outlines.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Building Heights", "BH", "A list of calculated heights for each building outline.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Highways", "H", "Polylines representing highways, roads, and paths.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Other Ways", "O", "All other ways that are not buildings or highways.", GH_ParamAccess.list);
            pManager.AddRectangleParameter("Region", "R", "The bounding box of the OSM data.", GH_ParamAccess.item);
            pManager.AddTextParameter("Coordinate System", "CS", "The coordinate system used for the projection.", GH_ParamAccess.item);
            pManager.AddTransformParameter("Transform", "X", "The transformation applied to center the geometry. Apply this to other projected points to align them.", GH_ParamAccess.item);
            pManager.AddPointParameter("Projection Origin (UTM)", "P", "The global UTM coordinate of the projection origin.", GH_ParamAccess.item);


            // Turns off viewport preview for output 7, the UTM projection origin point.
            pManager.HideParameter(7);
        }

        private System.Nullable<(Rhino.Geometry.Plane Plane, double width, double height)> CalculateBitmapPlacement()
        {
            if (!_cachedBoundsUTM.IsValid) return null;

            var bounds = _cachedBoundsUTM;
            double imageWidth = bounds.Width;
            double imageHeight = bounds.Height;

            // Base plane on the SW (bottom-left) corner, using World axes
            Point3d sw = bounds.Corner(0);
            var pl = new Rhino.Geometry.Plane(sw, Vector3d.XAxis, Vector3d.YAxis);

            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return null;

            // The input is looked up by name and its value is read directly, because this method
            // runs outside SolveInstance and has no IGH_DataAccess.
            var centerParam = this.Params.Input
                .FirstOrDefault(p => p.Name == "Center at Origin");

            if (centerParam != null)
            {
                bool center = false;
                // Only wired sources are read; with none, center stays false whatever the
                // parameter's own stored value is.
                if (centerParam.SourceCount > 0)
                {
                    centerParam.CollectData();
                    // Uses the first item of the first branch, and only if that item is a
                    // GH_Boolean.
                    if (centerParam.VolatileData.PathCount > 0 && centerParam.VolatileData.get_Branch(0).Count > 0 && centerParam.VolatileData.get_Branch(0)[0] is Grasshopper.Kernel.Types.GH_Boolean gb)
                        center = gb.Value;
                }

                if (center)
                {
                    // Move the plane by the same delta the geometry was moved from its global UTM position to the origin.
                    Vector3d toOrigin = Point3d.Origin - _cachedBoundsUTM.Center;
                    pl.Transform(Rhino.Geometry.Transform.Translation(toOrigin));
                }
            }

            return (pl, imageWidth, imageHeight);
        }

        private void UpdateTraceImage()
        {
            var av = RhinoDoc.ActiveDoc?.Views.ActiveView;
            if (av == null) return;

            // Validate shared file and cached bounds
            if (_showInBackground && !string.IsNullOrEmpty(_imageFilePath) && File.Exists(_imageFilePath) && _cachedBoundsUTM.IsValid)
            {
                var placement = CalculateBitmapPlacement();
                if (placement.HasValue)
                {
                    // The two false flags ask for no grayscale and no filtering of the image.
                    av.ActiveViewport.SetTraceImage(_imageFilePath, placement.Value.Plane, placement.Value.width, placement.Value.height, false, false);
                }
            }
            else
            {
                av.ActiveViewport.ClearTraceImage();
            }
            av.Redraw();
        }

        private double? ParseHeightValue(string value)
        {
            // A null or empty tag value means no height.
            if (string.IsNullOrEmpty(value)) return null;

            // Takes the first number in the text: "12.5 m" gives 12.5 and "3,5" gives 3. Text with
            // no digits gives null.
            var match = Regex.Match(value.Trim(), @"-?\d+(\.\d+)?");
            // Invariant culture reads '.' as the decimal separator whatever the machine's locale.
            if (match.Success && double.TryParse(match.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double height))
            {
                return height;
            }
            return null;
        }

        /// <summary>
        /// Builds OGC WKT for WGS 84 / UTM with the given zone and hemisphere.
        /// </summary>
        private string CreateUtmWkt(int zone, bool north)
        {
            string hemisphere = north ? "N" : "S";
            // The EPSG code is 326 plus the two-digit zone in the north and 327 plus the zone in
            // the south; for example, zone 5 south gives 32705.
            string epsgCode = (north ? "326" : "327") + zone.ToString("D2");
            return string.Format("PROJCS[\"WGS 84 / UTM zone {0}{1}\", GEOGCS[\"WGS 84\", DATUM[\"WGS_1984\", SPHEROID[\"WGS 84\",6378137,298.257223563]], PRIMEM[\"Greenwich\",0], UNIT[\"degree\",0.01745329251994328]], PROJECTION[\"Transverse_Mercator\"], PARAMETER[\"latitude_of_origin\",0], PARAMETER[\"central_meridian\",{2}], PARAMETER[\"scale_factor\",0.9996], PARAMETER[\"false_easting\",500000], PARAMETER[\"false_northing\",{3}], UNIT[\"metre\",1], AUTHORITY[\"EPSG\",\"{4}\"]]",
                zone, hemisphere, zone * 6 - 183, north ? 0 : 10000000, epsgCode);
        }
    }
}
