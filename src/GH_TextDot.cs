/*
 * Wraps a Rhino TextDot as Grasshopper geometric goo so dots can flow through definitions, be
 * transformed, be previewed as viewport dots, and be baked into a document. Every geometric
 * operation works on a duplicate, so the wrapped dot is never changed in place. A null wrapped
 * value is treated as invalid: it gets an empty bounding box and is not drawn.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace NorriNex
{
    public class GH_TextDot : GH_GeometricGoo<TextDot>, IGH_BakeAwareData
    {
        /// <summary>
        /// The default value is a dot labelled "Text" at the world origin. The parameter uses it as
        /// its blank instance.
        /// </summary>
        public GH_TextDot()
            : this(new TextDot("Text", Point3d.Origin)) { }

        public GH_TextDot(TextDot textDot)
        {
            this.m_value = textDot;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_TextDot((TextDot)m_value.Duplicate());
        }

        public override bool IsValid => m_value != null;

        public override string ToString() => $"GH_TextDot: {(m_value != null ? m_value.Text : "null")}";

        /// <summary>
        /// Uses the accurate bounding box of the dot and falls back to an empty box when there is
        /// no value.
        /// </summary>
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;

        /// <summary>
        /// A null value yields null. Otherwise a copy is transformed, so the source goo keeps its
        /// original position.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform transform)
        {
            if (m_value == null) return null;

            var duplicatedTextDot = (TextDot)m_value.Duplicate();
            duplicatedTextDot.Transform(transform); // Use the Transform method from the TextDot class

            return new GH_TextDot(duplicatedTextDot);
        }

        /// <summary>
        /// Space morphs cannot be applied to dots, so this always throws.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph morph)
        {
            throw new NotSupportedException("Morph operation is not supported for TextDots.");
        }

        /// <summary>
        /// Scripts receive the raw TextDot, not this wrapper.
        /// </summary>
        public override object ScriptVariable() => m_value;


        public override string TypeName => "TextDot";
        public override string TypeDescription => "Represents a TextDot geometry type";

        public override BoundingBox GetBoundingBox(Transform xform) =>
            m_value?.GetBoundingBox(xform) ?? BoundingBox.Empty;

        public BoundingBox ClippingBox => Boundingbox;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (m_value == null) return;
            // A dot preview is just its label drawn at its anchor point, so nothing depends on the
            // preview arguments beyond the display pipeline.
            args.Pipeline.DrawDot(m_value.Point, m_value.Text);
        }

        /// <summary>
        /// Dots have no surface to shade, so the mesh pass draws nothing.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // Passes a copy of the supplied attributes, or default attributes when none are given.
            // Success is judged only by whether the document returned a non-empty id.
            obj_guid = doc.Objects.AddTextDot(m_value, att?.Duplicate() ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }

        /// <summary>
        /// This goo is never linked to an object in the Rhino document.
        /// </summary>
        public override bool IsReferencedGeometry => false;
        public override bool IsGeometryLoaded => m_value != null;
    }
}
