/*
 * Wraps a Rhino PointCloud as Grasshopper goo so it can pass between components, show in viewports
 * and be baked into a Rhino document. The cloud is held in m_value. Duplicate and Transform work
 * on copies, while the constructor and CastFrom store the instance they are given. Preview draws
 * the points as wires only, and baking adds the cloud using a copy of the given attributes.
 */
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Gumball;
using Rhino;
using System;

namespace NorriNex
{
    public class GH_PointCloud : GH_GeometricGoo<PointCloud>, IGH_BakeAwareData, IGH_PreviewData
    {
        /// <summary>
        /// Wraps a new empty cloud, which IsValid then reports as invalid because it has zero
        /// points.
        /// </summary>
        public GH_PointCloud()
            : this(new PointCloud())
        {
        }

        public GH_PointCloud(PointCloud pointCloud)
        {
            this.m_value = pointCloud;
        }

        #region IGH_GeometricGoo Members
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_PointCloud((PointCloud)this.m_value.Duplicate());
        }

        public override IGH_Goo Duplicate()
        {
            return DuplicateGeometry();
        }

        public override bool IsValid
        {
            // A cloud with zero points is still loaded according to IsGeometryLoaded, but it is
            // not valid.
            get { return this.m_value != null && this.m_value.Count > 0; }
        }

        public override string ToString()
        {
            return "GH_PointCloud: " + (this.m_value != null ? this.m_value.Count.ToString() + " points" : "null");
        }
        #endregion

        #region IGH_PreviewData Members
        public override BoundingBox Boundingbox
        {
            get { return this.m_value?.GetBoundingBox(true) ?? BoundingBox.Empty; }
        }

        public override IGH_GeometricGoo Transform(Transform transform)
        {
            // Returns null rather than an empty wrapper when nothing is held.
            if (this.m_value == null) return null;

            // The transform is applied to a duplicate, so the wrapped cloud stays unchanged.
            PointCloud duplicatePointCloud = (PointCloud)this.m_value.Duplicate();
            duplicatePointCloud.Transform(transform);
            return new GH_PointCloud(duplicatePointCloud);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph morph)
        {
            // Always throws, so any caller that morphs goo must handle NotSupportedException.
            throw new NotSupportedException("Morph operation is not supported for PointClouds.");
        }

        public override object ScriptVariable()
        {
            return this.m_value;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Wraps the given instance without copying it, and throws InvalidCastException for every
        /// other geometry type.
        /// </summary>
        public static GH_PointCloud FromGeometryBase(GeometryBase geometry)
        {
            if (geometry is PointCloud pointCloud)
                return new GH_PointCloud(pointCloud);

            throw new InvalidCastException("The provided geometry is not a PointCloud.");
        }
        #endregion

        #region Abstract Methods
        public override string TypeName
        {
            get { return "PointCloud"; }
        }

        public override string TypeDescription
        {
            get { return "Represents a PointCloud geometry type"; }
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return this.m_value?.GetBoundingBox(xform) ?? BoundingBox.Empty;
        }

        public BoundingBox ClippingBox
        {
            get { return this.Boundingbox; }
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (this.m_value == null) return;

            // Points are always drawn at a fixed size of 3.
            int pointSize = 3;
            args.Pipeline.DrawPointCloud(this.m_value, pointSize);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // PointClouds don't have meshes to draw, but the method must be implemented
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;
            if (this.m_value == null) return false;

            // Baking uses a duplicate of the caller's attributes, and a null argument falls back
            // to default attributes.
            ObjectAttributes atts = att?.Duplicate() ?? new ObjectAttributes();
            obj_guid = doc.Objects.AddPointCloud(this.m_value, atts);

            // Success is judged only by whether the document returned a non-empty id.
            return obj_guid != Guid.Empty;
        }

        public override bool IsReferencedGeometry
        {
            get { return false; }
        }

        public override bool IsGeometryLoaded
        {
            get { return this.m_value != null; }
        }

        public override bool CastFrom(object source)
        {
            // Only a PointCloud is accepted, and on any other source m_value keeps its previous
            // value.
            if (source is PointCloud pointCloud)
            {
                this.m_value = pointCloud;
                return true;
            }
            return false;
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            // Succeeds when Q is PointCloud or a type it can be assigned to, such as GeometryBase
            // or object, and hands out the wrapped instance itself.
            if (typeof(Q).IsAssignableFrom(typeof(PointCloud)) && this.m_value != null)
            {
                target = (Q)(object)this.m_value;
                return true;
            }
            return false;
        }
        #endregion
    }
}
