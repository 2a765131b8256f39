/*
 * Previews an Earth globe in the Rhino viewport and has no outputs. A solve checks the radius,
 * loads the country meshes and curves once from a gzip-compressed 3dm file beside the assembly,
 * rebuilds the latitude/longitude circles at the current radius and sets the clipping box. The
 * draw overrides then show one of two modes: a textured sphere, using a cached material per
 * texture file, or a translucent ocean sphere with land meshes and border curves. In the second
 * mode, stored geometry is scaled from the base radius to the current one at draw time. The mode
 * and texture index come from the right-click menu, are saved with the document, and each change
 * expires the solution so the preview redraws.
 */
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace NorriNex
{
    /// <summary>
    /// Solve and draw methods share state through these fields: a solve only fills them, and the
    /// draw overrides read them on every viewport redraw.
    /// </summary>
    public class EarthGlobe : GH_Component
    {
        // Geometry containers
        private Mesh _countries;
        /// <summary>
        /// Curves from the "Boundaries" layer, stored at the file's own scale and scaled by the
        /// draw code.
        /// </summary>
        private List<Curve> _boundaryCurves;
        private List<Curve> _countryCurves;
        private List<Curve> _latitudeCurves;
        private List<Curve> _longitudeCurves;
        /// <summary>
        /// Stays 0 until a solve succeeds, so the draw methods skip drawing. A later solve with a
        /// bad radius leaves the last valid value in place, so the old preview remains.
        /// </summary>
        private double _currentRadius;
        /// <summary>
        /// Stored geometry is treated as built at this radius, so a radius of 10 scales it by 10 /
        /// 5 = 2.
        /// </summary>
        private const double BaseRadius = 5.0;
        /// <summary>
        /// Empty until the first valid solve.
        /// </summary>
        private BoundingBox _boundingBox = BoundingBox.Empty;
        /// <summary>
        /// Becomes true only after a load completes. A failed load leaves it false, so the next
        /// solve tries again.
        /// </summary>
        private bool _geographyLoaded = false;
        private bool _showLatLon = true;
        
        // Texture state fields
        private bool _useTexturedSphere = false;
        /// <summary>
        /// Index into _textureFileNames; 2 selects "earthmap.jpg". It is saved and restored with
        /// the document.
        /// </summary>
        private int _selectedTextureIndex = 2; // Default to Earth Map
        /// <summary>
        /// Keyed by texture file name. A null value records a texture that was missing or failed to
        /// load, so it is not looked up again.
        /// </summary>
        private readonly Dictionary<string, DisplayMaterial> _loadedMaterials = new Dictionary<string, DisplayMaterial>();
        /// <summary>
        /// The order here sets the menu Tag indices and the meaning of the saved index.
        /// </summary>
        private static readonly List<string> _textureFileNames = new List<string> { "earthday.jpg", "earthnight.jpg", "earthmap.jpg" };

        /// <summary>
        /// Registers the component's name, nickname, description, category and subcategory with
        /// Grasshopper.
        /// </summary>
        public EarthGlobe()
          : base("Earth Globe", "Earth",
              "Earth with geos from a compressed 3dm file and dynamic lat/long curves",
              "Wizard", "F | Geos")
        {
        }

        // Right-click menu for texture toggle
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // Base items are added first, so the texture entries appear below the standard menu.
            base.AppendAdditionalMenuItems(menu);
            
            Menu_AppendSeparator(menu);
            // The check mark reflects the current mode; clicking it calls
            // ToggleTextureModeHandler.
            var toggleTextureItem = Menu_AppendItem(menu, "Use Textured Sphere", ToggleTextureModeHandler, true, _useTexturedSphere);
            toggleTextureItem.ToolTipText = "If checked, displays a single sphere with a texture. If unchecked, displays the geometric continents.";
            
            Menu_AppendSeparator(menu);

            var textureMenu = new System.Windows.Forms.ToolStripMenuItem("Select Texture");
            // The texture submenu stays disabled in geometric mode, because there the choice has
            // no effect.
            textureMenu.Enabled = _useTexturedSphere;

            for (int i = 0; i < _textureFileNames.Count; i++)
            {
                var filename = _textureFileNames[i];
                var nameWithoutExt = Path.GetFileNameWithoutExtension(filename);
                // Upper-cases the first letter, so "earthday" becomes "Earthday". The name must
                // not be empty.
                nameWithoutExt = char.ToUpper(nameWithoutExt[0]) + nameWithoutExt.Substring(1); // Capitalize
                var item = new System.Windows.Forms.ToolStripMenuItem(nameWithoutExt, null, TextureSelectionHandler);
                // TextureSelectionHandler reads this index back.
                item.Tag = i;
                item.Checked = (i == _selectedTextureIndex);
                textureMenu.DropDownItems.Add(item);
            }
            menu.Items.Add(textureMenu);
        }

        private void ToggleTextureModeHandler(object sender, EventArgs e)
        {
            _useTexturedSphere = !_useTexturedSphere;
            // No geometry changes here; the solution is expired so the preview redraws with the
            // new mode.
            ExpireSolution(true);
        }

        private void TextureSelectionHandler(object sender, EventArgs e)
        {
            // Senders without an int Tag are ignored.
            if (sender is System.Windows.Forms.ToolStripMenuItem menuItem && menuItem.Tag is int index)
            {
                _selectedTextureIndex = index;
                ExpireSolution(true);
            }
        }
        
        // Save/load state
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match those used in Read.
            writer.SetBoolean("UseTexturedSphere", _useTexturedSphere);
            writer.SetInt32("SelectedTextureIndex", _selectedTextureIndex);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // If a key is absent, the TryGet calls leave the fields unchanged, so they keep their
            // defaults.
            reader.TryGetBoolean("UseTexturedSphere", ref _useTexturedSphere);
            // This value is not range-checked here; GetCurrentTextureMaterial returns null for an
            // index outside the list.
            reader.TryGetInt32("SelectedTextureIndex", ref _selectedTextureIndex);
            return base.Read(reader);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default value equals BaseRadius, so unscaled geometry is drawn at its stored
            // size.
            pManager.AddNumberParameter("Radius", "R", "Radius of the sphere", GH_ParamAccess.item, BaseRadius);
            pManager.AddBooleanParameter("LatLon Circles", "LatLon", "Show or hide lat/lon circles", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double radius = BaseRadius;
            bool show = true;
            // The toggle is read before the radius but is applied only if the radius turns out
            // valid.
            DA.GetData(1, ref show);
            
            // If there is no radius, the method returns before any state changes.
            if (!DA.GetData(0, ref radius)) return;
            if (radius <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Radius must be greater than zero.");
                return;
            }

            _showLatLon = show;
            _currentRadius = radius;

            // Geography loads once per component instance; later solves only rescale it at draw
            // time.
            if (!_geographyLoaded)
            {
                LoadGeographyFrom3dm();
            }

            // Unlike the geography, these curves are rebuilt on each solve at the actual radius,
            // so drawing them needs no scaling.
            GenerateLatLongCurves(_currentRadius);

            Sphere unitSphere = new Sphere(Point3d.Origin, radius);
            _boundingBox = unitSphere.BoundingBox;
            // Grows the box by 1.25 units on every side: radius 5 gives a box from -6.25 to 6.25,
            // which encloses the axis lines drawn up to 1.25 × radius.
            _boundingBox.Inflate(1.25);
        }

        private void LoadGeographyFrom3dm()
        {
            // New containers on each call, so a retry after a failure does not duplicate geometry.
            _countries = new Mesh();
            _boundaryCurves = new List<Curve>();
            _countryCurves = new List<Curve>();

            string tempPath = null;
            try
            {
                var assemblyPath = Assembly.GetExecutingAssembly().Location;
                var assemblyDir = Path.GetDirectoryName(assemblyPath);
                string gzFilePath = Path.Combine(assemblyDir, "Globe_Mesh.3dm.gz");

                if (!File.Exists(gzFilePath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data file not found: {gzFilePath}");
                    return;
                }

                byte[] gzBytes = File.ReadAllBytes(gzFilePath);
                byte[] decompressedBytes;
                // The whole file is decompressed in memory before anything is parsed.
                using (var compressedStream = new MemoryStream(gzBytes))
                using (var decompressedStream = new MemoryStream())
                {
                    using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                    {
                        gzipStream.CopyTo(decompressedStream);
                    }
                    decompressedBytes = decompressedStream.ToArray();
                }
                // File3dm.Read takes a path, so the decompressed bytes go to a temporary file,
                // which the finally block removes.
                tempPath = Path.GetTempFileName();
                File.WriteAllBytes(tempPath, decompressedBytes);

                var model = Rhino.FileIO.File3dm.Read(tempPath);
                if (model == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to read 3dm file.");
                    return;
                }

                // Layers are matched by exact name; a missing layer yields -1 and a warning below.
                int landLayerIndex = model.AllLayers.FirstOrDefault(layer => layer.Name == "Countries")?.Index ?? -1;
                int curvesLayerIndex = model.AllLayers.FirstOrDefault(layer => layer.Name == "Curves")?.Index ?? -1;
                int boundariesLayerIndex = model.AllLayers.FirstOrDefault(layer => layer.Name == "Boundaries")?.Index ?? -1;

                if (landLayerIndex == -1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Layer 'Countries' not found.");
                if (curvesLayerIndex == -1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Layer 'Curves' not found.");
                if (boundariesLayerIndex == -1) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Layer 'Boundaries' not found.");

                foreach (var obj in model.Objects)
                {
                    // All country meshes are merged into one mesh. A curve is checked against both
                    // curve layers separately, and objects on other layers are dropped.
                    if (obj.Geometry is Mesh mesh && obj.Attributes.LayerIndex == landLayerIndex)
                        _countries.Append(mesh);
                    else if (obj.Geometry is Curve crv)
                    {
                        if (obj.Attributes.LayerIndex == boundariesLayerIndex)
                            _boundaryCurves.Add(crv);
                        if (obj.Attributes.LayerIndex == curvesLayerIndex)
                            _countryCurves.Add(crv);
                    }
                }
                // Set only after every object has been sorted.
                _geographyLoaded = true;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error loading data: {ex.Message}");
                _geographyLoaded = false;
            }
            finally
            {
                // File.Exists returns false for null, so failures before the temp file exists skip
                // the delete.
                if (File.Exists(tempPath))
                {
                    // A failed delete is ignored, so it cannot hide the load result.
                    try { File.Delete(tempPath); } catch { }
                }
            }
        }

        // Gets the currently selected texture material
        private DisplayMaterial GetCurrentTextureMaterial()
        {
            // Protects against an out-of-range index restored from a saved file.
            if (_selectedTextureIndex < 0 || _selectedTextureIndex >= _textureFileNames.Count)
                return null;

            var filename = _textureFileNames[_selectedTextureIndex];

            // Use a cache to load each texture only once per session
            if (_loadedMaterials.ContainsKey(filename))
            {
                // The cached value may be null, in which case nothing textured is drawn and no new
                // warning appears.
                return _loadedMaterials[filename];
            }

            try
            {
                var assemblyPath = Assembly.GetExecutingAssembly().Location;
                var assemblyDir = Path.GetDirectoryName(assemblyPath);
                string texturePath = Path.Combine(assemblyDir, filename);

                if (!File.Exists(texturePath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Texture not found: {texturePath}");
                    // Caching null stops each redraw from searching for the file again.
                    _loadedMaterials[filename] = null;
                    return null;
                }

                // Create a material with the bitmap texture
                var bmp = new Rhino.DocObjects.Material { Name = filename };
                bmp.SetBitmapTexture(texturePath);
                var material = new DisplayMaterial(bmp);
                
                _loadedMaterials[filename] = material;
                return material;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to load texture '{filename}': {ex.Message}");
                _loadedMaterials[filename] = null;
                return null;
            }
        }

        private void GenerateLatLongCurves(double radius)
        {
            _latitudeCurves = new List<Curve>();
            _longitudeCurves = new List<Curve>();

            Sphere sphere = new Sphere(Point3d.Origin, radius);

            // Thirteen latitudes from -90 to 90 in 15° steps. Any circle that fails IsValid is
            // skipped.
            for (int latDeg = -90; latDeg <= 90; latDeg += 15)
            {
                Circle circle = sphere.LatitudeDegrees(latDeg);
                if (circle.IsValid)
                    _latitudeCurves.Add(circle.ToNurbsCurve());
            }

            // Each longitude circle is a full great circle through both poles, covering lon and
            // lon + 180, so twelve circles from 0 to 165 mark every 15° meridian.
            for (int lonDeg = 0; lonDeg < 180; lonDeg += 15)
            {
                Circle circle = sphere.LongitudeDegrees(lonDeg);
                if (circle.IsValid)
                    _longitudeCurves.Add(circle.ToNurbsCurve());
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn before a valid solve.
            if (_currentRadius <= 0) return;

            // Handles both geometric and texture modes
            if (_useTexturedSphere)
            {
                // A null material means no texture can be shown, so nothing is drawn in this mode.
                var textureMaterial = GetCurrentTextureMaterial();
                if (textureMaterial != null)
                {
                    var sphere = new Sphere(Point3d.Origin, _currentRadius);
                    
                    // Rotate the sphere 180 degrees around the Z-axis to align the texture.
                    sphere.Rotate(Math.PI, Vector3d.ZAxis);
                    
                    // The sphere is meshed again on every redraw; see SphereToMesh.
                    var mesh = SphereToMesh(sphere);
                    if (mesh != null)
                    {
                        args.Display.DrawMeshShaded(mesh, textureMaterial);
                    }
                }
            }
            else // Geometric mode
            {
                // For example, a radius of 7.5 gives 7.5 / 5 = 1.5.
                double scale = _currentRadius / BaseRadius;
                var xform = Transform.Scale(Point3d.Origin, scale);

                // Ocean
                var scaledSphere = new Sphere(Point3d.Origin, _currentRadius * 0.9965);
                // The second argument is transparency, so the ocean is partly see-through.
                var oceanMaterial = new DisplayMaterial(Color.SkyBlue, 0.35);
                // A 60 × 30 mesh is built from the shrunken sphere, which has radius 4.9825 for
                // radius 5. It sits just inside the land meshes so they show on top.
                var unitOceanMesh = Mesh.CreateFromSphere(scaledSphere, 60, 30);
                if (unitOceanMesh != null)
                    args.Display.DrawMeshShaded(unitOceanMesh, oceanMaterial);

                // Land
                var countryMaterial = new DisplayMaterial(Color.SandyBrown, 0.15);
                if (_countries != null)
                {
                    // Works on a copy, so the stored mesh stays at base scale; transforming it in
                    // place would compound the scaling on every redraw.
                    var scaledCountries = _countries.DuplicateMesh();
                    scaledCountries.Transform(xform);
                    args.Display.DrawMeshShaded(scaledCountries, countryMaterial);
                }
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_currentRadius <= 0) return;

            var display = args.Display;
            // The same scale as in DrawViewportMeshes, so the curves line up with the land meshes.
            double scale = _currentRadius / BaseRadius;
            var xform = Transform.Scale(Point3d.Origin, scale);

            // Geometry curves are only drawn in the geometric mode
            if (_geographyLoaded && !_useTexturedSphere)
            {
                if (_boundaryCurves != null)
                {
                    foreach (var curve in _boundaryCurves)
                    {
                        // Copied before the transform for the same reason as the country mesh.
                        var crv = curve.DuplicateCurve();
                        crv.Transform(xform);
                        display.DrawCurve(crv, Color.FromArgb(30, 30, 30), 1);
                    }
                }
                if (_countryCurves != null)
                {
                    foreach (var curve in _countryCurves)
                    {
                        var crv = curve.DuplicateCurve();
                        crv.Transform(xform);
                        display.DrawCurve(crv, Color.FromArgb(30, 30, 30), 2);
                    }
                }
            }

            // Lat/Lon curves are always drawn if the toggle is on
            if (_showLatLon)
            {
                // These curves already match the current radius, so no transform is applied.
                if (_latitudeCurves != null)
                {
                    foreach (var curve in _latitudeCurves)
                        display.DrawCurve(curve, Color.LightGray, 1);
                }
                if (_longitudeCurves != null)
                {
                    foreach (var curve in _longitudeCurves)
                        display.DrawCurve(curve, Color.LightGray, 1);
                }
            }
            // Polar axis stubs run from each pole outward by a quarter of the radius; for radius 4
            // the upper one spans z = 4 to 5.
            var axisPos = new Line(new Point3d(0, 0, _currentRadius), new Point3d(0, 0, _currentRadius * 1.25));
            var axisNeg = new Line(new Point3d(0, 0, -_currentRadius), new Point3d(0, 0, -_currentRadius * 1.25));
            display.DrawLine(axisPos, Color.White);
            display.DrawLine(axisNeg, Color.White);
        }

        private Mesh SphereToMesh(Sphere sphere)
        {
            // MaximumEdgeLength is in model units, so larger spheres get more faces before the
            // grid limits apply.
            MeshingParameters meshingParams = new MeshingParameters
            {
                JaggedSeams = true,
                GridMinCount = 16,
                GridMaxCount = 400,
                GridAspectRatio = 20.0,
                MinimumEdgeLength = 0.0,
                MaximumEdgeLength = 4.0,
                SimplePlanes = false,
                RefineGrid = true,
                GridAngle = 20.0,
                RefineAngle = 20.0
            };

            // If ToBrep returns null, this empty mesh is returned and DrawViewportMeshes draws it
            // as given.
            Mesh mesh = new Mesh();
            Brep sphereBrep = sphere.ToBrep();

            // Create the mesh using the parameters
            if (sphereBrep != null)
            {
                // Only the first mesh from the Brep meshing is used.
                mesh = Mesh.CreateFromBrep(sphereBrep, meshingParams).ToList()[0];
            }
            return mesh;
        }

        /// <summary>
        /// Makes the viewport include the globe when it sets its clipping planes.
        /// </summary>
        public override BoundingBox ClippingBox => _boundingBox;
        public override bool IsPreviewCapable => true;
        /// <summary>
        /// Saved documents identify the component by this GUID, so it must stay constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B630F32B-B63F-44F6-BDCF-EF18E0A3B8B8");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.earthglobe;
    }
}
