/*
 * A Grasshopper canvas component with no inputs or outputs that only stores display settings for a
 * shape: rectangle, ellipse, polygon or a custom outline. The drawing itself comes from the
 * SimpleShapeAttributes object made in CreateAttributes. The context menu edits the settings, and
 * each handler records an undo event, changes one property, then expires the solution so the
 * canvas redraws. "Create Custom Shape..." asks the user to pick Rhino geometry, reduces it to
 * closed planar boundary loops and flattens them into a centered, Y-flipped GraphicsPath. That
 * path goes into a new component placed beside this one, not into this one. Write and Read persist
 * the settings under fixed keys, storing the custom path as JSON of its points and point-type
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Net.Http;
using System.Xml.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI.Gradient;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using GH_IO.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;



using Font = System.Drawing.Font;
using HorizontalAlignment = System.Drawing.StringAlignment;


namespace NorriNex
{
    public class SimpleShapeComponent : GH_Component
    {
        #region Properties

        /// <summary>
        /// Picks which shape is drawn and which menu items appear; Custom hides the built-in shape
        /// choices.
        /// </summary>
        public ShapeType CurrentShape { get; set; } = ShapeType.Rectangle;
        /// <summary>
        /// Only used when CurrentShape is Polygon; the menu spinner limits it to 3..50, but Read
        /// assigns whatever the file holds.
        /// </summary>
        public int PolygonSides { get; set; } = 6;
        /// <summary>
        /// Alpha 200 gives a semi-transparent fill; Read falls back to this same colour when the
        /// key is missing, so the two defaults must be changed together.
        /// </summary>
        public Color FillColor { get; set; } = Color.FromArgb(200, 100, 200, 100);
        public Color BorderColor { get; set; } = Color.Black;
        public float Rotation { get; set; } = 0f;
        /// <summary>
        /// Null unless the shape is Custom; points are in source geometry units, centered on the
        /// geometry bounds' center with Y negated (see CreateNormalizedPathFromCurves).
        /// </summary>
        public GraphicsPath CustomPath { get; set; } = null;
        public float BorderThickness { get; set; } = 2f;
        public bool ShowText { get; set; } = true;
        public bool ShowBoundsRectangle { get; set; } = true;
        /// <summary>
        /// Bounds of the source Rhino curves for a custom shape; Empty otherwise, and Write only
        /// stores it when valid.
        /// </summary>
        public BoundingBox OriginalGeometryBounds { get; set; } = BoundingBox.Empty;
        /// <summary>
        /// Factor from geometry units to canvas pixels, chosen in CreateNewCustomShapeComponent so
        /// the larger extent becomes 100..200 pixels.
        /// </summary>
        public double GeometryToCanvasScale { get; set; } = 1.0;

        // shadow properties
        public bool EnableShadow { get; set; } = false;
        public float ShadowOffsetX { get; set; } = 5.0f;
        public float ShadowOffsetY { get; set; } = 5.0f;
        /// <summary>
        /// Alpha value in 0..255, the same range as the opacity trackbar.
        /// </summary>
        public int ShadowOpacity { get; set; } = 100;

        #endregion

        #region Constructor and Core Methods

        public SimpleShapeComponent()
          : base("Simple Shape", "Shape", "A resizable shape with effects. Right-click to create a custom shape from Rhino geometry.", "Wizard", "A | Legacy")
        { }

        /// <summary>
        /// Grasshopper identifies the component type in saved documents by this GUID, so it must
        /// not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A4975F27-C626-4038-B6C3-EB4885FF8885");
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.cshapes;

        public override void CreateAttributes()
        {
            // Replaces the default attributes; the Attributes.Bounds read when placing a new
            // custom shape come from this object.
            m_attributes = new SimpleShapeAttributes(this);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Base items first, so the shape items follow the standard Grasshopper ones.
            base.AppendAdditionalMenuItems(menu);

            // --- Core Menu Items ---
            Menu_AppendItem(menu, "Show Bounds Rectangle", (s, e) => {
                // The undo event is recorded before the property changes, so undoing restores the
                // value held before the toggle.
                RecordUndoEvent("Toggle Bounds Visibility");
                ShowBoundsRectangle = !ShowBoundsRectangle;
                // Expiring with recompute set makes Grasshopper re-solve and redraw the canvas,
                // which shows the new setting.
                ExpireSolution(true);
            }, true, ShowBoundsRectangle);

            Menu_AppendSeparator(menu);

            // A custom component offers no way back to the built-in shapes, since SetShapeType
            // would discard its path.
            if (CurrentShape != ShapeType.Custom)
            {
                Menu_AppendItem(menu, "Rectangle", (s, e) => SetShapeType(ShapeType.Rectangle), true, CurrentShape == ShapeType.Rectangle);
                Menu_AppendItem(menu, "Ellipse", (s, e) => SetShapeType(ShapeType.Ellipse), true, CurrentShape == ShapeType.Ellipse);
                Menu_AppendItem(menu, "Polygon", (s, e) => SetShapeType(ShapeType.Polygon), true, CurrentShape == ShapeType.Polygon);
            }
            // Leaves this component unchanged; a successful pick adds a separate Custom component
            // to the document.
            Menu_AppendItem(menu, "Create Custom Shape...", (s, e) => CreateFromRhinoGeometry());



            Menu_AppendSeparator(menu);

            // --- Shape and Text Controls ---
            var shapePanel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Width = 220,
                BackColor = System.Drawing.Color.Transparent
            };
            // Counts the label/control pairs so each pair gets its own table row; the final count
            // also sets the panel height.
            int row = 0;

            // Rotation
            var rotationLabel = new Label { Text = "Rotation", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // Spinner range -360..360 in steps of 0.1, seeded from the current Rotation.
            var rotationNumeric = new NumericUpDown { Minimum = -360, Maximum = 360, Width = 110, Height = 23, DecimalPlaces = 1, Value = (decimal)Rotation, Increment = 0.1M };
            // ValueChanged fires for every change, so each arrow click or typed value becomes its
            // own undo step.
            rotationNumeric.ValueChanged += (s, e) => {
                RecordUndoEvent("Set Rotation");
                Rotation = (float)rotationNumeric.Value;
                ExpireSolution(true);
            };
            shapePanel.Controls.Add(rotationLabel, 0, row);
            shapePanel.Controls.Add(rotationNumeric, 1, row++);

            // Polygon Sides (conditional)
            if (CurrentShape == ShapeType.Polygon)
            {
                var sidesLabel = new Label { Text = "Sides", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
                var sidesNumeric = new NumericUpDown { Minimum = 3, Maximum = 50, Width = 110, Height = 23, Value = PolygonSides };
                sidesNumeric.ValueChanged += (s, e) => {
                    RecordUndoEvent("Set Sides");
                    PolygonSides = (int)sidesNumeric.Value;
                    ExpireSolution(true);
                };
                shapePanel.Controls.Add(sidesLabel, 0, row);
                shapePanel.Controls.Add(sidesNumeric, 1, row++);
            }

            // Border Thickness
            var borderLabel = new Label { Text = "Border", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // Border thickness 0..20 in 0.1 steps; 0 is allowed.
            var borderNumeric = new NumericUpDown { Minimum = 0, Maximum = 20, Width = 110, Height = 23, DecimalPlaces = 1, Value = (decimal)BorderThickness, Increment = 0.1M };
            borderNumeric.ValueChanged += (s, e) => {
                RecordUndoEvent("Set Border");
                BorderThickness = (float)borderNumeric.Value;
                ExpireSolution(true);
            };
            shapePanel.Controls.Add(borderLabel, 0, row);
            shapePanel.Controls.Add(borderNumeric, 1, row++);

            // Show Text Checkbox
            var textLabel = new Label { Text = "Show Text", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            var textCheckBox = new CheckBox { Checked = ShowText, Width = 110, Height = 23 };
            textCheckBox.CheckedChanged += (s, e) => {
                RecordUndoEvent("Toggle Text");
                ShowText = textCheckBox.Checked;
                ExpireSolution(true);
            };
            shapePanel.Controls.Add(textLabel, 0, row);
            shapePanel.Controls.Add(textCheckBox, 1, row++);
            // Height follows the row count: a polygon gives 4 rows and 120 pixels, other shapes 3
            // rows and 90 pixels.
            shapePanel.Height = row * 30;
            Menu_AppendCustomItem(menu, shapePanel);

            Menu_AppendSeparator(menu);

            // --- Shadow Controls ---
            var shadowPanel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Width = 220,
                BackColor = System.Drawing.Color.Transparent
            };
            int shadowRow = 0;

            // Enable Shadow
            var shadowEnableLabel = new Label { Text = "Drop Shadow", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // The offset and opacity controls stay editable even while the shadow checkbox is off.
            var shadowEnableCheckBox = new CheckBox { Checked = EnableShadow, Width = 110, Height = 23 };
            shadowEnableCheckBox.CheckedChanged += (s, e) => {
                RecordUndoEvent("Toggle Shadow");
                EnableShadow = shadowEnableCheckBox.Checked;
                ExpireSolution(true);
            };
            shadowPanel.Controls.Add(shadowEnableLabel, 0, shadowRow);
            shadowPanel.Controls.Add(shadowEnableCheckBox, 1, shadowRow++);

            // Shadow Offset X
            var shadowXLabel = new Label { Text = "   Offset X", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // Offsets range -50..50 in 0.1 steps on each axis.
            var shadowXNumeric = new NumericUpDown { Minimum = -50, Maximum = 50, Width = 110, Height = 23, DecimalPlaces = 1, Value = (decimal)ShadowOffsetX, Increment = 0.1M };
            shadowXNumeric.ValueChanged += (s, e) => {
                RecordUndoEvent("Set Shadow X");
                ShadowOffsetX = (float)shadowXNumeric.Value;
                ExpireSolution(true);
            };
            shadowPanel.Controls.Add(shadowXLabel, 0, shadowRow);
            shadowPanel.Controls.Add(shadowXNumeric, 1, shadowRow++);

            // Shadow Offset Y
            var shadowYLabel = new Label { Text = "   Offset Y", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            var shadowYNumeric = new NumericUpDown { Minimum = -50, Maximum = 50, Width = 110, Height = 23, DecimalPlaces = 1, Value = (decimal)ShadowOffsetY, Increment = 0.1M };
            shadowYNumeric.ValueChanged += (s, e) => {
                RecordUndoEvent("Set Shadow Y");
                ShadowOffsetY = (float)shadowYNumeric.Value;
                ExpireSolution(true);
            };
            shadowPanel.Controls.Add(shadowYLabel, 0, shadowRow);
            shadowPanel.Controls.Add(shadowYNumeric, 1, shadowRow++);

            // Shadow Opacity
            var shadowOpacityLabel = new Label { Text = "   Opacity", Margin = new Padding(5, 5, 0, 0), Width = 80, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // Ticks every 16 steps across the 0..255 alpha range.
            var shadowOpacityTrackbar = new TrackBar { Minimum = 0, Maximum = 255, Width = 110, Height = 23, Value = ShadowOpacity, TickFrequency = 16 };
            // Scroll only fires on user interaction with the trackbar, so seeding Value above
            // records no undo event.
            shadowOpacityTrackbar.Scroll += (s, e) => {
                RecordUndoEvent("Set Shadow Opacity");
                ShadowOpacity = shadowOpacityTrackbar.Value;
                ExpireSolution(true);
            };
            shadowPanel.Controls.Add(shadowOpacityLabel, 0, shadowRow);
            shadowPanel.Controls.Add(shadowOpacityTrackbar, 1, shadowRow++);

            // Always four rows here, giving a 120-pixel panel.
            shadowPanel.Height = shadowRow * 30;
            Menu_AppendCustomItem(menu, shadowPanel);

            Menu_AppendSeparator(menu);

            // --- Color Pickers ---
            var fillColourMenu = Menu_AppendItem(menu, "Fill Color...");
            // The picker sits in the submenu and reports each chosen colour to FillColorChanged.
            Menu_AppendColourPicker(fillColourMenu.DropDown, FillColor, FillColorChanged);

            var borderColourMenu = Menu_AppendItem(menu, "Border Color...");
            Menu_AppendColourPicker(borderColourMenu.DropDown, BorderColor, BorderColorChanged);
        }

        private void FillColorChanged(GH_ColourPicker sender, GH_ColourPickerEventArgs e)
        {
            RecordUndoEvent("Set Fill Color");
            FillColor = e.Colour;
            ExpireSolution(true);
        }

        private void BorderColorChanged(GH_ColourPicker sender, GH_ColourPickerEventArgs e)
        {
            RecordUndoEvent("Set Border Color");
            BorderColor = e.Colour;
            ExpireSolution(true);
        }

        /// <summary>
        /// Does nothing when the type is unchanged, so reselecting the current shape adds no undo
        /// step and no redraw.
        /// </summary>
        private void SetShapeType(ShapeType type)
        {
            if (CurrentShape != type)
            {
                // Moving to a built-in shape drops the custom path, bounds and scale, so Write no
                // longer persists stale custom data.
                if (type != ShapeType.Custom)
                {
                    CustomPath = null;
                    OriginalGeometryBounds = BoundingBox.Empty;
                    GeometryToCanvasScale = 1.0;
                }
                RecordUndoEvent("Set Shape Type");
                CurrentShape = type;
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Flow: pick curves or surfaces in Rhino, collect their boundary curves, join them, build
        /// planar faces, take each face's loops in a consistent winding, then hand them to
        /// CreateNewCustomShapeComponent.
        /// </summary>
        private void CreateFromRhinoGeometry()
        {
            GH_Document doc = OnPingDocument();
            // A component not placed in a document has nowhere to add the new shape.
            if (doc == null) return;

            GetObject getter = new GetObject();
            getter.SetCommandPrompt("Select closed planar curves or planar surfaces/polysurfaces");
            getter.GeometryFilter = ObjectType.Curve | ObjectType.Surface | ObjectType.Brep;
            // At least one object is required; a maximum of 0 leaves the number unbounded.
            getter.GetMultiple(1, 0);
            // A cancelled or failed pick ends here without any message.
            if (getter.CommandResult() != Rhino.Commands.Result.Success) return;

            var rhinoCurves = new List<Curve>();
            // The active Rhino document's absolute tolerance governs the planarity test, the join
            // and the face creation.
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Starts empty and grows by union with each collected curve's box, giving the extent
            // used later for centering and scaling.
            var totalBounds = BoundingBox.Empty;

            foreach (var objRef in getter.Objects())
            {
                var geometry = objRef.Geometry();
                Curve[] curvesToAdd = null;
                if (geometry is Curve curveGeom)
                {
                    // Open or non-planar curves are skipped silently; if nothing else qualifies
                    // the count check below reports it.
                    if (curveGeom.IsPlanar(tolerance) && curveGeom.IsClosed) curvesToAdd = new Curve[] { curveGeom };
                }
                else if (geometry is Brep brepGeom)
                { curvesToAdd = brepGeom.DuplicateNakedEdgeCurves(true, true); }
                else if (geometry is Surface surface)
                { var brep = surface.ToBrep(); if (brep != null) curvesToAdd = brep.DuplicateNakedEdgeCurves(true, true); }

                // Brep and surface branches yield their naked edges, which for a planar face are
                // its outer and hole boundaries.
                if (curvesToAdd != null)
                {
                    foreach (var curve in curvesToAdd)
                    { rhinoCurves.Add(curve); totalBounds.Union(curve.GetBoundingBox(true)); }
                }
            }

            if (rhinoCurves.Count == 0) { MessageBox.Show("No valid, planar geometry was selected.", "Selection Error", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            // Joining turns the separate edge segments into closed loops that planar face creation
            // can use.
            var joinedCurves = Curve.JoinCurves(rhinoCurves, tolerance);
            if (joinedCurves == null || joinedCurves.Length == 0) { MessageBox.Show("Could not process selected geometry.", "Processing Error", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            // Nested closed loops become holes in the resulting planar faces.
            var breps = Brep.CreatePlanarBreps(joinedCurves, tolerance);
            if (breps == null || breps.Length == 0) { MessageBox.Show("Could not create a valid planar shape from the selected geometry. Ensure curves form closed regions.", "Shape Creation Error", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            // Curves are re-extracted from the face loops, not taken from the joined curves,
            // because each loop carries its Inner or Outer type.
            var extractedCurves = new List<Curve>();
            foreach (var brep in breps)
            {
                // Orientation is judged against the first face's plane; if it has none, World XY
                // is used.
                Plane referencePlane; if (brep.Faces.Any() && brep.Faces[0].TryGetPlane(out referencePlane)) { } else { referencePlane = Plane.WorldXY; }
                foreach (BrepLoop loop in brep.Loops)
                {
                    var curve = loop.To3dCurve(); if (curve == null) continue;
                    var orientation = curve.ClosedCurveOrientation(referencePlane);
                    // Outer loops end up clockwise and inner loops counter-clockwise, opposite
                    // windings that make holes stay unfilled under the path's Winding fill mode;
                    // the later Y-flip reverses both alike, so they stay opposite.
                    if (loop.LoopType == BrepLoopType.Inner && orientation == CurveOrientation.Clockwise) { curve.Reverse(); }
                    else if (loop.LoopType == BrepLoopType.Outer && orientation == CurveOrientation.CounterClockwise) { curve.Reverse(); }
                    extractedCurves.Add(curve);
                }
            }

            if (extractedCurves.Count == 0) { MessageBox.Show("Could not extract any valid boundaries from the selected geometry.", "Boundary Extraction Error", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            // The new component goes 50 pixels right of this one, top-aligned with it.
            var pivotLocation = new PointF(Attributes.Bounds.Right + 50, Attributes.Bounds.Y);

            CreateNewCustomShapeComponent(extractedCurves, totalBounds, pivotLocation, "Custom");
        }


        /// <summary>
        /// Builds the display path, sizes it for the canvas and adds a new Custom component to the
        /// document with its own undo record.
        /// </summary>
        private void CreateNewCustomShapeComponent(List<Curve> resultCurves, BoundingBox geometryBounds, PointF pivotLocation, string nickName)
        {
            var doc = OnPingDocument();
            if (doc == null || resultCurves == null || !resultCurves.Any() || !geometryBounds.IsValid)
            {
                MessageBox.Show("Internal error: Could not generate the final shape component.", "Factory Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Bounds are passed so every loop is centered on the same point and keeps its place
            // relative to the others.
            var displayPath = CreateNormalizedPathFromCurves(resultCurves, geometryBounds);

            if (displayPath == null || displayPath.PointCount == 0)
            {
                MessageBox.Show("Could not convert the result to a display path.", "Display Path Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            double sizeX = geometryBounds.Max.X - geometryBounds.Min.X;
            double sizeY = geometryBounds.Max.Y - geometryBounds.Min.Y;
            // Clamps the larger extent to 100..200 pixels: a 500 by 250 outline gives a target of
            // 200 and a scale of 0.4, so 200 by 100 pixels; a 30-unit outline gives a target of
            // 100 and a scale of about 3.33.
            double targetCanvasSize = Math.Max(100, Math.Min(200, Math.Max(sizeX, sizeY)));
            // Degenerate geometry with no real extent keeps a scale of 1 instead of dividing by
            // near zero.
            double scale = Math.Max(sizeX, sizeY) > 1e-6 ? targetCanvasSize / Math.Max(sizeX, sizeY) : 1.0;
            var pickupSize = new SizeF((float)(sizeX * scale), (float)(sizeY * scale));

            // Fill, border colour and thickness are copied from this component; shadow settings
            // and polygon sides keep their defaults, and text is turned off.
            var newShape = new SimpleShapeComponent
            {
                NickName = nickName,
                CurrentShape = ShapeType.Custom,
                CustomPath = displayPath,
                OriginalGeometryBounds = geometryBounds,
                GeometryToCanvasScale = scale,
                FillColor = this.FillColor,
                BorderColor = this.BorderColor,
                BorderThickness = this.BorderThickness,
                Rotation = 0f,
                ShowText = false
            };

            var newBounds = new RectangleF(pivotLocation, pickupSize);
            // Bounds are set directly from the scaled size, and the pivot is placed at their
            // top-left corner.
            newShape.Attributes.Bounds = newBounds;
            newShape.Attributes.Pivot = newBounds.Location;

            // The object is added without an immediate update; the undo record is created
            // afterwards so undo removes it, and NewSolution then redraws.
            doc.AddObject(newShape, false);
            doc.UndoUtil.RecordAddObjectEvent($"Create {nickName} Shape", newShape);
            doc.NewSolution(false);
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Every key written here has to match the key Read looks for, or the value falls back to
        /// its default on load.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("shape_type", (int)CurrentShape);
            writer.SetDrawingColor("fill_color", FillColor);
            writer.SetDrawingColor("border_color", BorderColor);
            writer.SetSingle("rotation", Rotation);
            writer.SetSingle("border_thickness", BorderThickness);
            writer.SetInt32("poly_sides", PolygonSides);
            writer.SetBoolean("show_text", ShowText);
            writer.SetBoolean("show_bounds_rect", ShowBoundsRectangle);

            // shadow serialization
            writer.SetBoolean("shadow_enable", EnableShadow);
            writer.SetSingle("shadow_offset_x", ShadowOffsetX);
            writer.SetSingle("shadow_offset_y", ShadowOffsetY);
            writer.SetInt32("shadow_opacity", ShadowOpacity);

            // Bounds are only written when valid; Read checks only the min key and then reads
            // both.
            if (OriginalGeometryBounds.IsValid)
            {
                var min = OriginalGeometryBounds.Min;
                var max = OriginalGeometryBounds.Max;
                writer.SetPoint3D("orig_bounds_min", new GH_IO.Types.GH_Point3D(min.X, min.Y, min.Z));
                writer.SetPoint3D("orig_bounds_max", new GH_IO.Types.GH_Point3D(max.X, max.Y, max.Z));
            }
            writer.SetDouble("geometry_to_canvas_scale", GeometryToCanvasScale);
            // The path is stored only for Custom shapes; PathToString yields an empty string on
            // failure, which PathFromString maps back to null.
            if (CurrentShape == ShapeType.Custom && CustomPath != null)
            {
                writer.SetString("custom_path_json", PathToString(CustomPath));
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            // A file without this key yields 0, cast straight to the enum.
            int shapeTypeInt = 0; reader.TryGetInt32("shape_type", ref shapeTypeInt);
            CurrentShape = (ShapeType)shapeTypeInt;
            Color fc = Color.FromArgb(200, 100, 200, 100); reader.TryGetDrawingColor("fill_color", ref fc); FillColor = fc;
            Color bc = Color.Black; reader.TryGetDrawingColor("border_color", ref bc); BorderColor = bc;
            float rot = 0f; reader.TryGetSingle("rotation", ref rot); Rotation = rot;
            float thick = 2f; reader.TryGetSingle("border_thickness", ref thick); BorderThickness = thick;
            int sides = 6; reader.TryGetInt32("poly_sides", ref sides); PolygonSides = sides;
            bool text = true; reader.TryGetBoolean("show_text", ref text); ShowText = text;
            // The fallback here is false, while a new component starts with true, so a file
            // lacking this key loads with the bounds rectangle hidden.
            bool boundsRect = false; reader.TryGetBoolean("show_bounds_rect", ref boundsRect); ShowBoundsRectangle = boundsRect;

            // shadow deserialization
            bool shadowEnable = false; reader.TryGetBoolean("shadow_enable", ref shadowEnable); EnableShadow = shadowEnable;
            float shadowXOffset = 5.0f; reader.TryGetSingle("shadow_offset_x", ref shadowXOffset); ShadowOffsetX = shadowXOffset;
            float shadowYOffset = 5.0f; reader.TryGetSingle("shadow_offset_y", ref shadowYOffset); ShadowOffsetY = shadowYOffset;
            int shadowOp = 100; reader.TryGetInt32("shadow_opacity", ref shadowOp); ShadowOpacity = shadowOp;

            // Without the key, OriginalGeometryBounds keeps whatever value it already holds.
            if (reader.ItemExists("orig_bounds_min"))
            {
                var min = reader.GetPoint3D("orig_bounds_min");
                var max = reader.GetPoint3D("orig_bounds_max");
                OriginalGeometryBounds = new BoundingBox(new Rhino.Geometry.Point3d(min.x, min.y, min.z), new Rhino.Geometry.Point3d(max.x, max.y, max.z));
            }
            double scale = 1.0; reader.TryGetDouble("geometry_to_canvas_scale", ref scale);
            GeometryToCanvasScale = scale;
            // For non-custom shapes CustomPath is not touched, so any path stored in the file is
            // ignored.
            if (CurrentShape == ShapeType.Custom && reader.ItemExists("custom_path_json"))
            {
                CustomPath = PathFromString(reader.GetString("custom_path_json"));
            }
            return true;
        }

        /// <summary>
        /// Stores the path's points and its per-point type bytes, which together are enough to
        /// rebuild it; any exception gives an empty string.
        /// </summary>
        private string PathToString(GraphicsPath path)
        {
            if (path == null) return string.Empty;
            try
            {
                var serializableData = new _SerializablePathData { Points = path.PathPoints, Types = path.PathTypes };
                using (var ms = new MemoryStream())
                {
                    var serializer = new DataContractJsonSerializer(typeof(_SerializablePathData));
                    serializer.WriteObject(ms, serializableData);
                    // The serializer writes UTF-8 bytes, decoded back to a string for the
                    // Grasshopper writer.
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Rebuilds a path from the JSON made by PathToString; empty input, missing arrays or any
        /// exception give null.
        /// </summary>
        private GraphicsPath PathFromString(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(_SerializablePathData));
                    var deserializedData = (_SerializablePathData)serializer.ReadObject(ms);
                    if (deserializedData?.Points != null && deserializedData.Types != null)
                    {
                        var path = new GraphicsPath(deserializedData.Points, deserializedData.Types);
                        // Fill mode is not part of the stored data, so Winding is set again to
                        // keep hole loops unfilled.
                        path.FillMode = FillMode.Winding; // Keep winding for robustness
                        return path;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The property names become the JSON keys, so renaming them would stop saved paths from
        /// loading.
        /// </summary>
        [DataContract]
        private class _SerializablePathData
        {
            [DataMember]
            public PointF[] Points { get; set; }
            [DataMember]
            public byte[] Types { get; set; }
        }

        #endregion

        #region Geometry Helpers

        /// <summary>
        /// Each curve becomes one closed polygon figure; every point is shifted by the bounds
        /// center and Y is negated, so with center (10, 5) the point (12, 8) becomes (2, -3).
        /// </summary>
        private GraphicsPath CreateNormalizedPathFromCurves(List<Curve> curves, BoundingBox geometryBounds)
        {
            var resultPath = new GraphicsPath { FillMode = FillMode.Winding };
            Point3d geometryCenter = geometryBounds.Center;

            foreach (var curve in curves)
            {
                var points = CurveToPointF(curve);
                // Fewer than three points cannot form a polygon, so such curves are left out of
                // the path.
                if (points != null && points.Length > 2)
                {
                    // Normalize points to be centered at origin, matching rectangle/ellipse logic
                    var normalizedPoints = points.Select(p => new PointF(
                        p.X - (float)geometryCenter.X,
                        -(p.Y - (float)geometryCenter.Y) // Also apply the Y-flip here
                    )).ToArray();

                    resultPath.AddPolygon(normalizedPoints);
                }
            }
            return resultPath;
        }

        /// <summary>
        /// Converts a curve to planar points; Z is dropped, so the outline is projected onto the XY
        /// plane.
        /// </summary>
        private PointF[] CurveToPointF(Curve curve)
        {
            if (curve == null) return null;
            try
            {
                // The arguments allow at most 0.1 radians between segments and 0.1 absolute
                // tolerance, and keep the start point.
                var polylineCurve = curve.ToPolyline(0, 0, 0.1, 0.0, 0.0, 0.1, 0.0, 0.0, true);
                // A conversion with fewer than two points yields null, which the caller skips.
                if (polylineCurve == null || polylineCurve.PointCount < 2) return null;
                var points = polylineCurve.ToPolyline().ToArray();
                return Array.ConvertAll(points, pt => new PointF((float)pt.X, (float)pt.Y));
            }
            catch { return null; }
        }
        #endregion

        #region Unused Base Methods
        /// <summary>
        /// No parameters and an empty SolveInstance: the component carries only its display
        /// settings.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { }
        protected override void SolveInstance(IGH_DataAccess DA) { }
        #endregion
    }
}
