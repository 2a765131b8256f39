using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace NorriNex
{
    /// <summary>
    /// This component takes a set of meshes and subdivides them.
    /// </summary>
    public class Component_FastSimpleSubdivide : GH_Component
    {
        /// <summary>
        /// Cache of the last run. The source list keeps the input mesh references, not copies, so
        /// it is only used for comparison.
        /// </summary>
        private List<Mesh> _lastSourceMeshes;
        private int _lastLevels;
        private List<Mesh> _cachedResultMeshes;
        private List<Mesh> _cachedTriangulatedMeshes;
        /// <summary>
        /// Initializes a new instance of the Component_FastSimpleSubdivide class.
        /// </summary>
        public Component_FastSimpleSubdivide()
          : base("Fast Subdivide", "FastSubd",
              "A fast, cached mesh subdivider that refines faces without smoothing or altering the shape.",
              "Wizard", "D | Utils")
        {
            _lastSourceMeshes = null;
            _cachedResultMeshes = null;
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("8CC9782B-55B7-4934-9980-8423B786F134"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        /// <summary>
        /// The Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.subd;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        /// <param name="pManager">The input parameter manager.</param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "The source meshes to subdivide.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Levels", "L", "The number of subdivision iterations to perform.", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        /// <param name="pManager">The output parameter manager.</param>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Subdivided Meshes", "M", "The resulting high-resolution meshes.", GH_ParamAccess.list);
            pManager.AddMeshParameter("Triangulated Meshes", "T", "Triangulated resulting meshes.", GH_ParamAccess.list);
            // The triangulated output is hidden from the viewport preview by default. Only the
            // quad result is drawn.
            pManager.HideParameter(1);
        }

        /// <summary>
        /// Returns true when anything differs from the cached run. Meshes are compared pairwise
        /// with != in list order, so a reordered list counts as a change.
        /// </summary>
        private bool InputsHaveChanged(List<Mesh> meshes, int levels)
        {
            // First run, or nothing cached yet.
            if (_lastSourceMeshes == null || _cachedResultMeshes == null) return true;
            if (_lastSourceMeshes.Count != meshes.Count) return true;
            if (_lastLevels != levels) return true;
            for (int i = 0; i < meshes.Count; i++)
            {
                if (_lastSourceMeshes[i] != meshes[i]) return true;
            }
            return false;
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DataAccess object to get input data and set output data.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. Get all inputs as a list first.
            var sourceMeshes = new List<Mesh>();
            if (!DA.GetDataList(0, sourceMeshes)) return; // Exit if no meshes are provided.

            int levels = 1;
            DA.GetData(1, ref levels);
            // Negative levels act as zero. The loop below then runs no times and the output is a
            // plain copy of each mesh.
            if (levels < 0) levels = 0;

            // 2. Check if the inputs are identical to the last run.
            if (!InputsHaveChanged(sourceMeshes, levels))
            {
                // 3a. If inputs haven't changed, just output the cached results instantly.
                DA.SetDataList(0, _cachedResultMeshes);
                if (_cachedTriangulatedMeshes != null) DA.SetDataList(1, _cachedTriangulatedMeshes);
            }
            else
            {
                // 3b. If inputs have changed, perform the subdivision.
                var newCachedMeshes = new List<Mesh>();
                var newCachedTriangulatedMeshes = new List<Mesh>();

                // Process each mesh in the list.
                foreach (var mesh in sourceMeshes)
                {
                    // Skipped meshes leave no entry in either output, so output indices can drift
                    // from input indices.
                    if (mesh == null || !mesh.IsValid) continue; // Skip invalid or null meshes.

                    // Duplicated so that with zero levels the output is a copy rather than the
                    // input object itself.
                    var currentMesh = mesh.DuplicateMesh();
                    // Face count grows with each level: a quad becomes 4 quads and a triangle
                    // becomes 3. For example, 100 quads at 3 levels give 6400 faces.
                    for (int i = 0; i < levels; i++)
                    {
                        currentMesh = SubdivideSimple(currentMesh);
                    }

                    newCachedMeshes.Add(currentMesh);

                    // Built from a copy so that converting quads to triangles leaves the quad
                    // result untouched.
                    var triMesh = new Mesh();
                    triMesh = currentMesh.DuplicateMesh();
                    triMesh.Faces.ConvertQuadsToTriangles();

                    newCachedTriangulatedMeshes.Add(triMesh);
                }

                // 4. Store the new results and inputs in the cache.
                _lastSourceMeshes = new List<Mesh>(sourceMeshes);
                _lastLevels = levels;
                _cachedResultMeshes = newCachedMeshes;
                _cachedTriangulatedMeshes = newCachedTriangulatedMeshes;

                // Set the output after the calculations are complete.
                DA.SetDataList(0, newCachedMeshes);
                DA.SetDataList(1, newCachedTriangulatedMeshes);
            }
        }

        /// <summary>
        /// Splits every face into quads around its centre. The only new points are edge midpoints
        /// and face centres, with no smoothing, so the geometry is refined without changing its
        /// shape.
        /// </summary>
        private Mesh SubdivideSimple(Mesh sourceMesh)
        {
            var resultMesh = new Mesh();

            // Use a dictionary to cache midpoints for subdividing edges
            var edgeMidpoints = new Dictionary<EdgePair, int>();

            int originalVertexCount = sourceMesh.Vertices.Count;
            int originalFaceCount = sourceMesh.Faces.Count;

            // Pre-allocate vertex capacity. New vertices = original vertices + 1 center point per face + 1 midpoint per edge.
            // This is an estimate; exact edge count is harder, but this is a reasonable starting point.
            resultMesh.Vertices.Capacity = originalVertexCount + originalFaceCount * 3;
            // Must come before any new point is added. The original vertices then keep indices
            // 0..n-1, so faceVertices can be used directly in AddFace.
            resultMesh.Vertices.AddVertices(sourceMesh.Vertices);

            // Pre-allocate face capacity. Each original face becomes N new quads.
            resultMesh.Faces.Capacity = originalFaceCount * 4;

            // Reused for every face. A triangle uses only slots 0-2, and the loops never read past
            // vertexCount.
            int[] faceVertices = new int[4];
            int[] edgeMidpointIndices = new int[4];

            for (int i = 0; i < originalFaceCount; i++)
            {
                MeshFace originalFace = sourceMesh.Faces[i];

                int vertexCount;
                if (originalFace.IsQuad)
                {
                    faceVertices[0] = originalFace.A;
                    faceVertices[1] = originalFace.B;
                    faceVertices[2] = originalFace.C;
                    faceVertices[3] = originalFace.D;
                    vertexCount = 4;
                }
                else // It's a triangle
                {
                    faceVertices[0] = originalFace.A;
                    faceVertices[1] = originalFace.B;
                    faceVertices[2] = originalFace.C;
                    vertexCount = 3;
                }

                // 1. Add face center point
                Point3d faceCenter = sourceMesh.Faces.GetFaceCenter(i);
                int centerIndex = resultMesh.Vertices.Add(faceCenter);

                // 2. Get or create edge midpoints
                for (int j = 0; j < vertexCount; j++)
                {
                    int vA = faceVertices[j];
                    // Wraps the last corner back to the first. In a quad, j = 3 gives edge D-A.
                    int vB = faceVertices[(j + 1) % vertexCount];

                    // Always store edges with lower index first to ensure consistent hashing
                    var edge = new EdgePair(vA, vB);

                    int midpointIndex;
                    if (!edgeMidpoints.TryGetValue(edge, out midpointIndex))
                    {
                        Point3d midpoint = (sourceMesh.Vertices.Point3dAt(vA) + sourceMesh.Vertices.Point3dAt(vB)) * 0.5;
                        midpointIndex = resultMesh.Vertices.Add(midpoint);
                        edgeMidpoints[edge] = midpointIndex;
                    }
                    edgeMidpointIndices[j] = midpointIndex;
                }

                // 3. Create the new quad faces
                for (int j = 0; j < vertexCount; j++)
                {
                    int origVertex = faceVertices[j];
                    int thisMidpoint = edgeMidpointIndices[j];
                    // The previous midpoint lies on the edge that ends at this corner. For a quad
                    // at j = 0 it is slot 3, edge D-A. The order corner, next midpoint, centre,
                    // previous midpoint keeps the winding of the original face.
                    int prevMidpoint = edgeMidpointIndices[(j + vertexCount - 1) % vertexCount];

                    // Create a new quad using the original vertex, its two adjacent midpoints, and the face center
                    resultMesh.Faces.AddFace(origVertex, thisMidpoint, centerIndex, prevMidpoint);
                }
            }
            return resultMesh;
        }

        // A helper struct to use as a dictionary key for storing edge midpoints
        private struct EdgePair : IEquatable<EdgePair>
        {
            public readonly int A;
            public readonly int B;

            public EdgePair(int a, int b)
            {
                // Order-independent key: (7, 3) and (3, 7) both store A = 3, B = 7.
                if (a < b) { A = a; B = b; }
                else { A = b; B = a; }
            }
            public bool Equals(EdgePair other) => A == other.A && B == other.B;
            public override bool Equals(object obj) => obj is EdgePair other && Equals(other);
            /// <summary>
            /// Example: (1, 2) hashes to 1 ^ 131072 = 131073. A collision only costs lookup speed,
            /// because Equals decides the match.
            /// </summary>
            public override int GetHashCode() => A.GetHashCode() ^ (B.GetHashCode() << 16);
        }
    }
}
