using System;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace NorriNex
{
    public partial class Component_PerspectiveProject
    {
        /// <summary>The geometry's mesh form (meshes as they are, Breps and boxes meshed); null for points and curves,
        /// which are projected directly.</summary>
        private MeshCache CreateMeshCache(IGH_GeometricGoo geometry)
        {
            if (geometry is GH_Point || geometry is GH_Curve) return null;
            if (!geometry.CastTo(out Mesh mesh) || mesh == null || mesh.Vertices.Count == 0) return null;

            var cache = new MeshCache
            {
                GeometryId = geometry.ReferenceID,
                LastModified = DateTime.Now
            };
            foreach (var vertex in mesh.Vertices)
            {
                cache.OriginalVertices.Add(vertex);
                cache.ValidVertices.Add(true);
            }
            cache.Faces.AddRange(mesh.Faces);
            return cache;
        }
    }
}
