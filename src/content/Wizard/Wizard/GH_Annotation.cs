/*
 * Wraps a Rhino AnnotationBase as Grasshopper geometry goo so it can be passed between components,
 * previewed and baked. The parameterless constructor stores a new TextEntity, so a goo made that
 * way is never empty; the other constructor stores whatever annotation it is given.
 * DuplicateGeometry and Transform both work on a Duplicate of the stored annotation and return a
 * new wrapper. Bounding boxes fall back to BoundingBox.Empty when nothing is stored.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace NorriNex
{
    public class GH_Annotation : GH_GeometricGoo<AnnotationBase>, IGH_BakeAwareData
    {
        public GH_Annotation()
            : this(new TextEntity()) // Default to TextEntity
        { }

        /// <summary>
        /// Stores the given reference without copying it; a null argument leaves the goo invalid,
        /// since IsValid and IsGeometryLoaded both test for null.
        /// </summary>
        public GH_Annotation(AnnotationBase annotation)
        {
            this.m_value = annotation;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_Annotation((AnnotationBase)this.m_value.Duplicate());
        }

        public override bool IsValid
        {
            get { return this.m_value != null; }
        }

        public override string ToString()
        {
            return "GH_Annotation: " + (this.m_value != null ? "Annotation" : "null");
        }

        public override BoundingBox Boundingbox
        {
            get { return this.m_value?.GetBoundingBox(true) ?? BoundingBox.Empty; }
        }

        public override IGH_GeometricGoo Transform(Transform transform)
        {
            if (this.m_value == null) return null;
            // Transforming a duplicate leaves the stored annotation unchanged, so anything else
            // holding this goo sees no change.
            var duplicate = (AnnotationBase)this.m_value.Duplicate();
            duplicate.Transform(transform);
            return new GH_Annotation(duplicate);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph morph)
        {
            throw new NotSupportedException("Morph operation is not supported for Annotations.");
        }

        public override object ScriptVariable()
        {
            return this.m_value;
        }

        public override string TypeName { get { return "Annotation"; } }
        public override string TypeDescription { get { return "Represents an Annotation geometry type"; } }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return this.m_value?.GetBoundingBox(xform) ?? BoundingBox.Empty;
        }

        public BoundingBox ClippingBox
        {
            get { return Boundingbox; }
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // The stored value is cast to TextEntity and drawn as text in black.
            args.Pipeline.DrawText(this.m_value as TextEntity, Color.Black);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }

        public bool BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out System.Guid obj_guid)
        {
            // The attributes are duplicated so the caller's ObjectAttributes instance is not
            // shared with the baked object, and a null att gets default attributes; Guid.Empty as
            // the result marks a failed add.
            obj_guid = doc.Objects.Add(this.m_value, att?.Duplicate() ?? new Rhino.DocObjects.ObjectAttributes());
            return obj_guid != System.Guid.Empty;
        }

        public override bool IsReferencedGeometry
        {
            get { return false; }
        }

        public override bool IsGeometryLoaded
        {
            get { return this.m_value != null; }
        }
    }
}
