/*
 * Provides a Grasshopper parameter for hatch data that mirrors the annotation parameter. Users can
 * pick hatches from the Rhino document, the stored values are drawn in the viewport, and they can
 * be baked back into a Rhino document. Each picked Hatch is wrapped as a one-element list inside
 * its own GH_Hatch, so every selected object becomes a separate goo item.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NorriNex
{
    public class GH_HatchParam : GH_PersistentParam<GH_Hatch>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        /// <summary>
        /// Backing flag for Hidden. The constructor sets it to false, and it changes only through
        /// the property setter.
        /// </summary>
        bool m_hidden;

        public bool Hidden
        {
            get => m_hidden;
            set
            {
                m_hidden = value;
            }
        }
        public GH_HatchParam()
          : base("Hatch", "Hatch", "Represents a Hatch object", "Params", "Geometry")
        {
            m_hidden = false;
        }

        /// <summary>
        /// Blank hatch goo that the base parameter creates when it needs an empty value.
        /// </summary>
        protected override GH_Hatch InstantiateT()
        {
            return new GH_Hatch();
        }

        public override void RemoveEffects()
        {
            base.RemoveEffects();
        }
        /// <summary>
        /// Returns cancel when nothing is picked or when the picked geometry is not a Hatch. In
        /// both cases value is not assigned.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_Hatch value)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Select a Hatch");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Hatch;

            var result = go.Get();
            if (result == Rhino.Input.GetResult.Object)
            {
                var objRef = go.Object(0);
                var geo = objRef.Geometry();
                if (geo is Rhino.Geometry.Hatch hatch)
                {
                    // The goo holds a list of hatches, so the single pick is wrapped in a list
                    // containing one element.
                    value = new GH_Hatch(new List<Rhino.Geometry.Hatch> { hatch });
                    return GH_GetterResult.success;
                }
            }
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Hatch> values)
        {
            // Initialised before any prompting so a cancelled selection still leaves the caller
            // with an empty list, not null.
            values = new List<GH_Hatch>();
            var go = new GetObject();
            go.SetCommandPrompt("Select multiple Hatch objects");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Hatch;
            go.EnablePreSelect(true, true);
            // Minimum of one object and no maximum, since zero as the upper bound means unlimited.
            go.GetMultiple(1, 0);

            if (go.CommandResult() == Rhino.Commands.Result.Success)
            {
                foreach (var objRef in go.Objects())
                {
                    var geo = objRef.Geometry();
                    // Each hatch gets its own goo. Picking three hatches produces three values,
                    // each holding a one-element list.
                    if (geo is Rhino.Geometry.Hatch hatch)
                        values.Add(new GH_Hatch(new List<Rhino.Geometry.Hatch> { hatch }));
                }
                return GH_GetterResult.success;
            }
            return GH_GetterResult.cancel;
        }

        public override Guid ComponentGuid => new Guid("3D4F7A3D-52FB-4B27-B459-91412E430C72");
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override Bitmap Icon
        {
            get
            {
                // A fresh Bitmap is decoded from the embedded resource bytes on every call to this
                // getter.
                using (var mem = new System.IO.MemoryStream(Properties.Resources.w_hatch))
                {
                    return new Bitmap(mem);
                }
            }
        }


        public bool IsPreviewCapable => true;

        public Rhino.Geometry.BoundingBox ClippingBox => this.Preview_ComputeClippingBox();

        public void DrawViewportMeshes(IGH_PreviewArgs args) => this.Preview_DrawMeshes(args);


        public void DrawViewportWires(IGH_PreviewArgs args) => this.Preview_DrawWires(args);


        /// <summary>
        /// Baking is available only when the data tree is not empty.
        /// </summary>
        public bool IsBakeCapable => !m_data.IsEmpty;

        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);

        /// <summary>
        /// Builds a bake utility tied to the owning document, bakes every stored item with the
        /// given attributes, and appends the resulting object ids to obj_ids.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            var bake = new GH_BakeUtility(OnPingDocument());
            bake.BakeObjects(m_data, att, doc);
            obj_ids.AddRange(bake.BakedIds);
        }
    }
}
