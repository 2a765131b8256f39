/*
 * Grasshopper parameter for TextDot goo. It lets users pick dots from the Rhino document, previews
 * the stored dots, and bakes them back. Picked geometry is type-checked before it is wrapped in
 * GH_TextDot, and non-dot geometry is dropped. Preview reads the stored data tree through the base
 * preview helpers, and bake reads it through GH_BakeUtility. A private routine also rebuilds the
 * data tree without the entries tied to a given Rhino object id and then triggers a new solution.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace NorriNex
{
    public class GH_TextDotParam : GH_PersistentParam<GH_TextDot>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        /// <summary>
        /// Backing flag for Hidden. The constructor sets it to false.
        /// </summary>
        bool m_hidden;

        public GH_TextDotParam()
          : base("TextDot", "TextDot", "Represents a TextDot object", "Params", "Geometry")
        {
            m_hidden = false;
        }

        protected override GH_TextDot InstantiateT()
        {
            // The blank value is the default dot labelled "Text" at the origin.
            return new GH_TextDot();
        }

        public override void RemoveEffects()
        {
            base.RemoveEffects();
        }
        /// <summary>
        /// Rebuilds the stored tree, keeping every item whose ReferenceID differs from the given
        /// id. The structure is built first and only then swapped in through Clear and
        /// MergeStructure, so m_data is never read while it is being rebuilt.
        /// </summary>
        private void RemoveDeletedObject(Guid rhinoObjectId)
        {
            var newData = new GH_Structure<GH_TextDot>();
            foreach (GH_Path path in m_data.Paths)
            {
                // OfType drops null entries and anything that is not a GH_TextDot, so those
                // disappear from the rebuilt tree as well.
                List<GH_TextDot> list = (from item in m_data.get_Branch(path).OfType<GH_TextDot>()
                                         where item.ReferenceID != rhinoObjectId
                                         select item).ToList();
                // Branches left empty after filtering are not recreated. A path whose only dot
                // matched the id vanishes from the tree entirely.
                if (list.Any())
                {
                    newData.AppendRange(list, path);
                }
            }
            m_data.Clear();
            m_data.MergeStructure(newData);
            // Expiring with recompute makes downstream components see the reduced data right away.
            ExpireSolution(recompute: true);
        }

        public bool Hidden
        {
            get => m_hidden;
            set
            {
                m_hidden = value;
            }
        }

        /// <summary>
        /// Returns cancel when the user aborts or the picked geometry is not a TextDot, leaving
        /// value unassigned.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_TextDot value)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Select a TextDot");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.TextDot;

            var result = go.Get();
            if (result == Rhino.Input.GetResult.Object)
            {
                var objRef = go.Object(0);
                var geo = objRef.Geometry();
                if (geo is Rhino.Geometry.TextDot textDot)
                {
                    value = new GH_TextDot(textDot);
                    return GH_GetterResult.success;
                }
            }
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_TextDot> values)
        {
            // Set up front so cancelling still hands back an empty, non-null list.
            values = new List<GH_TextDot>();
            var go = new GetObject();
            go.SetCommandPrompt("Select multiple TextDot objects");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.TextDot;
            // Preselected dots are accepted, and preselected objects of other types are ignored.
            go.EnablePreSelect(true, true);
            // At least one object is required, and zero as the maximum removes the upper limit.
            go.GetMultiple(1, 0);

            if (go.CommandResult() == Rhino.Commands.Result.Success)
            {
                foreach (var objRef in go.Objects())
                {
                    var geo = objRef.Geometry();
                    // Geometry that is not a dot is skipped without a message, and the getter
                    // still reports success.
                    if (geo is Rhino.Geometry.TextDot textDot)
                        values.Add(new GH_TextDot(textDot));
                }
                return GH_GetterResult.success;
            }
            return GH_GetterResult.cancel;
        }

        public override Guid ComponentGuid => new Guid("1C687F28-5D79-4B7D-B071-3D56F4B4E2F6");
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override Bitmap Icon
        {
            get
            {
                // The icon is decoded from embedded bytes anew on each access.
                using (var mem = new System.IO.MemoryStream(Properties.Resources.w_tdot))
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
        /// Baking is offered only when at least one dot is stored.
        /// </summary>
        public bool IsBakeCapable => !m_data.IsEmpty;
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);
        /// <summary>
        /// Bakes every stored dot through a utility bound to the owning document, then adds the new
        /// object ids to the caller's list.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            var bake = new GH_BakeUtility(OnPingDocument());
            bake.BakeObjects(m_data, att, doc);
            obj_ids.AddRange(bake.BakedIds);
        }
    }
}
