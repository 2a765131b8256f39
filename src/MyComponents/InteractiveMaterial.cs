/*
 * A Grasshopper component that builds a Rhino DisplayMaterial from colour, shine and transparency
 * values held as component properties rather than inputs, outputs it, and shades any input
 * geometry with it in the viewport. BeforeSolveInstance clears the preview list and clipping box,
 * SolveInstance fills them, and the draw overrides read them afterwards. Write and Read store the
 * property values in the document, and CreateAttributes attaches a custom attributes class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace NorriNex
{
    public class InteractiveMaterialComponent : GH_Component
    {
        public Color DiffuseColor { get; set; } = Color.FromArgb(255, 180, 180, 180);
        public Color SpecularColor { get; set; } = Color.White;
        public Color EmissionColor { get; set; } = Color.Black;
        public double Transparency { get; set; } = 0.0;
        public double Shine { get; set; } = 0.5;
        public string MaterialName { get; set; } = "My Material";
        public bool IsExpanded { get; set; } = true;
        /// <summary>
        /// Shared between a solution and the later draw calls; all three are rebuilt on every
        /// solve.
        /// </summary>
        private List<IGH_PreviewData> _previewItems;
        private BoundingBox _clippingBox;
        private DisplayMaterial _material;

        public InteractiveMaterialComponent()
          : base("Interactive Material", "IntMaterial",
                 "Creates a material and optionally previews it on geometry.",
                 "Wizard", "B | Extra") { }
        public override Guid ComponentGuid => new Guid("29C63EE4-05EE-41CB-B151-B22B876FAD11");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.wmat;

        public override GH_Exposure Exposure => GH_Exposure.septenary;
        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        public override void CreateAttributes()
        {
            m_attributes = new InteractiveMaterialAttributes(this);
        }

        /// <summary>
        /// The undo event is recorded before the flip, so undoing restores the earlier state;
        /// ExpireLayout makes the attributes recompute their bounds for the new state.
        /// </summary>
        public void ToggleExpandedState()
        {
            RecordUndoEvent("Toggle Expansion");
            IsExpanded = !IsExpanded;
            Attributes.ExpireLayout();
            Instances.ActiveCanvas.Refresh();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to assign the material to for preview.", GH_ParamAccess.list);
            // Optional, so the component still outputs a material when nothing is connected.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_OGLShader(), "Material", "M", "The resulting DisplayMaterial.", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            // Without this reset, previews and bounds from earlier solutions would pile up. An
            // Unset box lets the first Union take the first preview's box as it is.
            _previewItems = new List<IGH_PreviewData>();
            _clippingBox = BoundingBox.Unset;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Ambient is fixed to black; Shine and Transparency are passed through without
            // clamping.
            _material = new DisplayMaterial(DiffuseColor, SpecularColor, Color.Black, EmissionColor, Shine, Transparency);
            // The output is set before geometry is read, so the material is produced even when
            // GetDataList finds no geometry and returns early.
            DA.SetData(0, new GH_Material(_material));

            var geometry = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, geometry)) return;

            foreach (var g in geometry)
            {
                // Goo that does not implement IGH_PreviewData is skipped without a warning.
                var preview = g as IGH_PreviewData;
                if (preview != null)
                {
                    _previewItems.Add(preview);
                    _clippingBox.Union(preview.ClippingBox);
                }
            }
        }

        /// <summary>
        /// Before the first solve the list is null, so the null check keeps this false.
        /// </summary>
        public override bool IsPreviewCapable => _previewItems != null && _previewItems.Count > 0;
        public override BoundingBox ClippingBox => _clippingBox;

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (!args.Display.SupportsShading) return;
            // A selected component draws with Grasshopper's selection material instead of the
            // custom one.
            DisplayMaterial mat = Attributes.Selected ? args.ShadeMaterial_Selected : _material;
            if (mat == null) return;
            var meshArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, mat, args.MeshingParameters);
            foreach (var item in _previewItems)
            {
                item.DrawViewportMeshes(meshArgs);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_previewItems == null || _previewItems.Count == 0) return;
            // Unselected wires take the diffuse colour, so outlines match the shading.
            Color wireColor = Attributes.Selected ? args.WireColour_Selected : DiffuseColor;
            var wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, wireColor, args.DefaultCurveThickness);
            foreach (var item in _previewItems)
            {
                // Mesh edges are drawn only when the global mesh-edge preview setting is on; other
                // geometry always draws its wires.
                if (!(item is GH_Mesh) || CentralSettings.PreviewMeshEdges)
                    item.DrawViewportWires(wireArgs);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones Read uses.
            writer.SetString("MaterialName", MaterialName);
            writer.SetBoolean("IsExpanded", IsExpanded);
            writer.SetDrawingColor("DiffuseColor", DiffuseColor);
            writer.SetDrawingColor("SpecularColor", SpecularColor);
            writer.SetDrawingColor("EmissionColor", EmissionColor);
            writer.SetDouble("Transparency", Transparency);
            writer.SetDouble("Shine", Shine);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            MaterialName = reader.GetString("MaterialName");
            IsExpanded = reader.GetBoolean("IsExpanded");
            DiffuseColor = reader.GetDrawingColor("DiffuseColor");
            SpecularColor = reader.GetDrawingColor("SpecularColor");
            EmissionColor = reader.GetDrawingColor("EmissionColor");
            Transparency = reader.GetDouble("Transparency");
            Shine = reader.GetDouble("Shine");
            // Properties are restored before the base class reads the standard component data.
            return base.Read(reader);
        }
    }
}
