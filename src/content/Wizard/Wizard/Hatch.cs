/*
 * Wraps one Rhino Hatch as Grasshopper geometry goo so it can be previewed, transformed and baked.
 * The constructor takes a list but keeps only its first element, so a null or empty list produces
 * an empty goo, and so does the parameterless constructor. Copying and transforming both build a
 * Duplicate of the hatch and pass it back through that list constructor inside a one-element list.
 * Most members check for a missing hatch and return BoundingBox.Empty, null or a failed bake in
 * that case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;

namespace NorriNex
{
    public class GH_Hatch : GH_GeometricGoo<Hatch>, IGH_BakeAwareData
    {
        public GH_Hatch()
            : this(null)
        { }

        public GH_Hatch(List<Hatch> hatches)
        {
            // Example: a list of three hatches stores hatches[0] and ignores the other two, while
            // null or Count 0 leaves m_value null.
            if (hatches == null || hatches.Count == 0)
                this.m_value = null;
            else
                this.m_value = hatches[0]; // Assuming one hatch per Goo
        }

        // Implement abstract methods
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // When m_value is null, the ?. operator yields null, so the list holds one null entry;
            // the constructor stores that null, and the copy is also empty.
            return new GH_Hatch(new List<Hatch> { (Hatch)this.m_value?.Duplicate() });
        }

        public override bool IsValid
        {
            get { return this.m_value != null; }
        }

        public override string ToString()
        {
            return "GH_Hatch: " + (this.m_value != null ? "Hatch" : "null");
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                return this.m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
            }
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            args.Pipeline.DrawHatch(this.m_value, Color.Black, Color.Black);
        }

        public override IGH_GeometricGoo Transform(Transform transform)
        {
            if (this.m_value == null)
                return null; // Return null if no geometry

            // The hatch is duplicated before transforming so the stored hatch stays unchanged and
            // the result is a separate goo.
            Hatch transformedHatch = (Hatch)this.m_value.Duplicate();
            transformedHatch.Transform(transform);
            return new GH_Hatch(new List<Hatch> { transformedHatch });
        }

        public override IGH_GeometricGoo Morph(SpaceMorph morph)
        {
            throw new NotSupportedException("Morph operation is not supported for Hatches.");
        }

        public override object ScriptVariable()
        {
            return this.m_value;
        }

        public override string TypeName
        {
            get { return "Hatch"; }
        }

        public override string TypeDescription
        {
            get { return "Represents a Hatch geometry type"; }
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return this.m_value?.GetBoundingBox(xform) ?? BoundingBox.Empty;
        }

        // Implement IGH_BakeAwareData
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // obj_guid is an out parameter, so it must be assigned before the early return;
            // Guid.Empty tells the caller nothing was baked.
            obj_guid = Guid.Empty;
            if (this.m_value == null) return false;
            // AddHatch gets its own copy of the attributes, or default attributes when att is
            // null; a Guid.Empty result means the hatch was not added.
            obj_guid = doc.Objects.AddHatch(this.m_value, att?.Duplicate() ?? new ObjectAttributes());
            return obj_guid != Guid.Empty;
        }

        // Additional IGH_GeometricGoo properties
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
