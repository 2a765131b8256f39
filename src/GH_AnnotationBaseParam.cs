/*
 * Defines a Grasshopper parameter that stores hatch goo values, lets the user pick hatch objects
 * from the Rhino document, and previews and bakes the data it holds. Picked geometry is checked to
 * be an AnnotationBase before it is wrapped in GH_Annotation, and any other geometry is dropped.
 * Preview and bake both read the parameter's stored data tree: drawing goes through the base
 * parameter's preview helpers, and baking goes through GH_BakeUtility.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Collections.Generic;

namespace NorriNex
{
    public class GH_AnnotationBaseParam : GH_PersistentParam<GH_Annotation>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        /// <summary>
        /// Backing store for Hidden. It defaults to false and changes only through the property
        /// setter.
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
        public GH_AnnotationBaseParam()
          : base("AnnotationBase", "AnnBase", "Represents an AnnotationBase object", "Params", "Geometry")
        {
        }

        /// <summary>
        /// Supplies the blank goo instance the base parameter uses whenever it needs a fresh value
        /// of its type.
        /// </summary>
        protected override GH_Annotation InstantiateT()
        {
            return new GH_Annotation();
        }

        public override void RemoveEffects()
        {
            base.RemoveEffects();
        }
        /// <summary>
        /// Single pick. It returns cancel both when the user aborts the getter and when the picked
        /// object's geometry is not an AnnotationBase, and value is left untouched in either case.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_Annotation value)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Select an AnnotationBase object");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Annotation;

            var result = go.Get();
            if (result == Rhino.Input.GetResult.Object)
            {
                var objRef = go.Object(0);
                var geo = objRef.Geometry();
                if (geo is Rhino.Geometry.AnnotationBase annotationBase)
                {
                    value = new GH_Annotation(annotationBase);
                    return GH_GetterResult.success;
                }
            }
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Annotation> values)
        {
            // Assigned before prompting, so the caller receives an empty, non-null list even if
            // the selection is cancelled.
            values = new List<GH_Annotation>();
            var go = new GetObject();
            go.SetCommandPrompt("Select multiple AnnotationBase objects");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Annotation;
            // Objects selected before the prompt are accepted, and preselected objects that fail
            // the annotation filter are ignored instead of blocking the command.
            go.EnablePreSelect(true, true);
            // Requires at least one object and sets no upper limit, because a maximum of zero
            // means unbounded.
            go.GetMultiple(1, 0);

            if (go.CommandResult() == Rhino.Commands.Result.Success)
            {
                foreach (var objRef in go.Objects())
                {
                    var geo = objRef.Geometry();
                    // Geometry that is not an annotation is skipped silently, so success can still
                    // come back with fewer values than objects picked, even none.
                    if (geo is Rhino.Geometry.AnnotationBase annotationBase)
                        values.Add(new GH_Annotation(annotationBase));
                }
                return GH_GetterResult.success;
            }
            return GH_GetterResult.cancel;
        }

        public override Guid ComponentGuid => new Guid("8F8E6DA1-0F44-4C26-89F9-70F4330DA67A");
        public override GH_Exposure Exposure => GH_Exposure.octonary;
        protected override Bitmap Icon
        {
            get
            {
                // Decodes the embedded image bytes into a new Bitmap each time the icon is
                // requested.
                using (var mem = new System.IO.MemoryStream(Properties.Resources.w_annot))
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
        /// Baking is offered only while the stored data tree holds at least one item.
        /// </summary>
        public bool IsBakeCapable => !m_data.IsEmpty;

        /// <summary>
        /// Forwards null attributes to the full overload.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // The bake utility is bound to the owning Grasshopper document. After it bakes every
            // item in m_data, the ids it collected are appended to the caller's list, not written
            // over it.
            var bake = new GH_BakeUtility(OnPingDocument());
            bake.BakeObjects(m_data, att, doc);
            obj_ids.AddRange(bake.BakedIds);
        }
    }
}
