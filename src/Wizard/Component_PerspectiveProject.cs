using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Linq;

namespace NorriNex
{
    public partial class Component_PerspectiveProject : GH_Component
    {
        /// <summary>
        /// Keyed by the item's index in the input list, so an entry only matches an item while the
        /// list order is the one it was built from. An index whose cache came back null has no key
        /// at all.
        /// </summary>
        private Dictionary<int, MeshCache> _meshCaches;
        /// <summary>
        /// Copy of the input list taken at the last rebuild; NeedToRebuildCache compares it item by
        /// item with the current list.
        /// </summary>
        private List<IGH_Goo> _lastGeometryList;
        private Point3d _lastViewPoint = Point3d.Unset;
        private Plane _lastProjectionPlane = Plane.Unset;
        public Component_PerspectiveProject()
            : base("Perspective Project", "PerspProject",
                  "Project geometry onto a plane using perspective projection from a viewpoint.",
                  "Wizard", "D | Utils")
        {
            _meshCaches = new Dictionary<int, MeshCache>();
        }

        public override Guid ComponentGuid => new Guid("5AADF4EF-3BA0-462E-A721-1252CE84DACB");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.Resources.perspshadow;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to project (Brep, SubD, or Mesh)", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "P", "Projection plane", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddPointParameter("ViewPoint", "V", "Point from which to view the geometry", GH_ParamAccess.item,
                new Point3d(0, 0, 10));
            pManager.AddNumberParameter("ClipDistance", "CD", "Maximum projection distance (optional)", GH_ParamAccess.item, 1000.0);
            pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Projected geometry (meshes, curves, or points)", GH_ParamAccess.list);
        }

        /// <summary>
        /// Inputs 0 to 2 must be present and valid, or the solve ends with no output. The clip
        /// distance keeps 1000 if no value arrives.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geometryList = new List<IGH_Goo>();
            if (!DA.GetDataList(0, geometryList) || geometryList.Count == 0) return;
            
            var projectionPlane = Plane.Unset;
            if (!DA.GetData(1, ref projectionPlane) || !projectionPlane.IsValid) return;
            
            var viewPoint = Point3d.Unset;
            if (!DA.GetData(2, ref viewPoint) || !viewPoint.IsValid) return;
            
            double clipDistance = 1000;
            DA.GetData(3, ref clipDistance);
            
            // From a viewpoint lying in the plane, every ray either runs parallel to the plane or
            // lies in it, so no central projection exists.
            if (Math.Abs(projectionPlane.DistanceTo(viewPoint)) < RhinoMath.ZeroTolerance)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "ViewPoint cannot be on the projection plane");
                return;
            }
            
            var geometryBbox = GetGeometryBoundingBox(geometryList);
            
            // This is only a remark; the solve continues with the same inputs.
            bool isTooClose = IsProblematicViewpointPosition(viewPoint, projectionPlane, geometryBbox);
            if (isTooClose)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, 
                    "ViewPoint position may cause projection issues. Consider moving it further from the projection plane.");
            }

            // The rebuild decision looks only at the geometry list. A new viewpoint or plane
            // reuses the cached vertices, since they are reprojected on every solve anyway.
            bool needsRebuild = NeedToRebuildCache(geometryList, viewPoint, projectionPlane);
            if (needsRebuild)
            {
                RebuildMeshCaches(geometryList);
                _lastGeometryList = new List<IGH_Goo>(geometryList);
            }
            
            _lastViewPoint = viewPoint;
            _lastProjectionPlane = projectionPlane;

            var projectedMeshes = new List<Mesh>();
            var projectedCurves = new List<Curve>();
            var projectedPoints = new List<Point3d>();
            
            for (int i = 0; i < geometryList.Count; i++)
            {
                var geoGoo = geometryList[i];
                
                // An index without a cache entry falls through to the point and curve path. Goo
                // that is neither a point nor a curve there yields nothing.
                if (_meshCaches != null && _meshCaches.ContainsKey(i))
                {
                    var cache = _meshCaches[i];
                    var projectedMesh = CreateProjectedMeshFromCache(cache, projectionPlane, viewPoint, clipDistance);
                    if (projectedMesh != null && projectedMesh.Vertices.Count > 0)
                        projectedMeshes.Add(projectedMesh);
                }
                else
                {
                    var geometry = geoGoo as IGH_GeometricGoo;
                    if (geometry != null)
                    {
                        var projected = ProjectSimpleGeometry(geometry, projectionPlane, viewPoint, clipDistance);
                        
                        if (projected is GH_Curve ghCurve)
                        {
                            projectedCurves.Add(ghCurve.Value);
                        }
                        else if (projected is GH_Point ghPoint)
                        {
                            projectedPoints.Add(ghPoint.Value);
                        }
                    }
                }
            }

            var outputGeometry = new List<IGH_GeometricGoo>();
            
            if (projectedMeshes.Count > 0)
            {
                var combinedMesh = new Mesh();
                foreach (var mesh in projectedMeshes)
                {
                    combinedMesh.Append(mesh);
                }
                
                if (combinedMesh.Vertices.Count > 0)
                {
                    // Align snaps vertices lying within 0.001 of each other, so touching pieces
                    // from separate items share vertices. Weld with an angle of pi then merges
                    // edges at any crease angle before GetOutlines runs.
                    combinedMesh.Vertices.Align(0.001);
                    combinedMesh.Weld(Math.PI);
                    combinedMesh.Normals.ComputeNormals();
                    combinedMesh.Compact();
                                   
                    // The projected mesh faces are not output themselves; only their outlines on
                    // the projection plane become curves.
                    var outlines = combinedMesh.GetOutlines(projectionPlane);
                    var curves = new List<Curve>();
                    foreach (var outline in outlines)
                    {
                        var nurbsCurve = outline.ToNurbsCurve();
                        if (nurbsCurve != null)
                            curves.Add(nurbsCurve);
                        outputGeometry.Add(new GH_Curve(nurbsCurve));
                    }
                }
            }
            
            foreach (var curve in projectedCurves)
            {
                outputGeometry.Add(new GH_Curve(curve));
            }
            
            foreach (var point in projectedPoints)
            {
                outputGeometry.Add(new GH_Point(point));
            }
            
            // When nothing projects, the output is left unset rather than given an empty list.
            if(outputGeometry.Count>0)
            {
                DA.SetDataList(0, outputGeometry);
            }
        }
        
        /// <summary>
        /// Goo that is not geometric is skipped. A list with no geometric item returns
        /// BoundingBox.Empty.
        /// </summary>
        private BoundingBox GetGeometryBoundingBox(List<IGH_Goo> geometryList)
        {
            var overallBbox = BoundingBox.Empty;
            
            foreach (var geoGoo in geometryList)
            {
                var geometry = geoGoo as IGH_GeometricGoo;
                if (geometry != null)
                {
                    var geoBbox = geometry.Boundingbox;
                    overallBbox.Union(geoBbox);
                }
            }
            
            return overallBbox;
        }
        /// <summary>
        /// Heuristic that flags a viewpoint lying close to the plane relative to the geometry's
        /// size. Height and footprint come from world Z and X/Y, whatever the plane's orientation.
        /// Example: a box 20 wide and 4 tall with the viewpoint 1.5 from the plane gives 1.5 &lt; 2
        /// (20 × 0.1), so it returns true.
        /// </summary>
        private bool IsProblematicViewpointPosition(Point3d viewPoint, Plane projectionPlane, BoundingBox geometryBbox)
        {
            double planeDistance = Math.Abs(projectionPlane.DistanceTo(viewPoint));
            
            double geometryHeight = geometryBbox.Max.Z - geometryBbox.Min.Z;
            double maxGeometrySize = Math.Max(geometryBbox.Max.X - geometryBbox.Min.X, 
                                              geometryBbox.Max.Y - geometryBbox.Min.Y);

            return planeDistance < maxGeometrySize * 0.1 || planeDistance < geometryHeight * 0.5;
        }

        /// <summary>
        /// Returns true on the first run, after RemovedFromDocument nulls the saved list, on a
        /// count change, or when any index holds a different goo.
        /// </summary>
        private bool NeedToRebuildCache(List<IGH_Goo> geometryList, Point3d viewPoint, Plane projectionPlane)
        {
            if (_meshCaches == null)
            {
                _meshCaches = new Dictionary<int, MeshCache>();
                return true;
            }

            if (_lastGeometryList == null) return true;
            
            if (_lastGeometryList.Count != geometryList.Count)
                return true;
                
            for (int i = 0; i < geometryList.Count; i++)
            {
                if (!GeometryEquals(_lastGeometryList[i], geometryList[i]))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// The == on two IGH_Goo values compares references, because operators are not resolved
        /// through interfaces. A fresh goo wrapping identical geometry therefore counts as changed.
        /// </summary>
        private bool GeometryEquals(IGH_Goo geo1, IGH_Goo geo2)
        {
            if (geo1.GetType() != geo2.GetType()) return false;
            
            return geo1 == geo2;
        }

        /// <summary>
        /// Clears every old entry before refilling, so stale indices from a longer previous list
        /// cannot survive. An entry is stored only when CreateMeshCache returns non-null.
        /// </summary>
        private void RebuildMeshCaches(List<IGH_Goo> geometryList)
        {
            if (_meshCaches == null)
                _meshCaches = new Dictionary<int, MeshCache>();
            else
                _meshCaches.Clear();

            for (int i = 0; i < geometryList.Count; i++)
            {
                var geoGoo = geometryList[i];
                var geometry = geoGoo as IGH_GeometricGoo;
                
                if (geometry != null)
                {
                    var cache = CreateMeshCache(geometry);
                    if (cache != null)
                    {
                        _meshCaches[i] = cache;
                    }
                }
            }
        }

        /// <summary>
        /// Each parallel iteration writes only its own slot of the two arrays, so no locking is
        /// needed. Surviving vertices are then packed in order, and vertexMapping records old index
        /// to new index. Example: with vertex 1 invalid out of 0 to 3, the mapping is 0→0, 2→1,
        /// 3→2, and any face using vertex 1 is dropped.
        /// </summary>
        private Mesh CreateProjectedMeshFromCache(MeshCache cache, Plane plane, Point3d viewPoint, double clipDistance)
        {
            var projectedVertices = new Point3d[cache.OriginalVertices.Count];
            var validVertices = new bool[cache.OriginalVertices.Count];

            System.Threading.Tasks.Parallel.For(0, cache.OriginalVertices.Count, i =>
            {
                var originalVertex = cache.OriginalVertices[i];
                var projectedVertex = PerspectiveProjectPointSafe(originalVertex, plane, viewPoint, clipDistance);
                projectedVertices[i] = projectedVertex.Item1;
                validVertices[i] = projectedVertex.Item2;
            });

            var projectedMesh = new Mesh();
            
            var vertexMapping = new Dictionary<int, int>();
            int validVertexCount = 0;
            
            for (int i = 0; i < projectedVertices.Length; i++)
            {
                if (validVertices[i])
                {
                    projectedMesh.Vertices.Add(projectedVertices[i]);
                    vertexMapping[i] = validVertexCount;
                    validVertexCount++;
                }
            }

            foreach (var originalFace in cache.Faces)
            {
                int[] newIndices = new int[4];
                newIndices[0] = (originalFace.A < validVertices.Length && validVertices[originalFace.A] && 
                                vertexMapping.TryGetValue(originalFace.A, out int newA)) ? newA : -1;
                newIndices[1] = (originalFace.B < validVertices.Length && validVertices[originalFace.B] && 
                                vertexMapping.TryGetValue(originalFace.B, out int newB)) ? newB : -1;
                newIndices[2] = (originalFace.C < validVertices.Length && validVertices[originalFace.C] && 
                                vertexMapping.TryGetValue(originalFace.C, out int newC)) ? newC : -1;
                newIndices[3] = (originalFace.IsQuad && originalFace.D < validVertices.Length && validVertices[originalFace.D] && 
                                vertexMapping.TryGetValue(originalFace.D, out int newD)) ? newD : -1;

                // A face that loses any corner is dropped whole. A quad missing its fourth corner
                // is dropped too, not turned into a triangle.
                if (newIndices[0] >= 0 && newIndices[1] >= 0 && newIndices[2] >= 0)
                {
                    if (originalFace.IsQuad && newIndices[3] >= 0)
                    {
                        projectedMesh.Faces.AddFace(newIndices[0], newIndices[1], newIndices[2], newIndices[3]);
                    }
                    else if (!originalFace.IsQuad)
                    {
                        projectedMesh.Faces.AddFace(newIndices[0], newIndices[1], newIndices[2]);
                    }
                }
            }

            // Returns null when no vertex survived; SolveInstance checks for that before using the
            // result.
            return projectedMesh.Vertices.Count > 0 ? FixMesh(projectedMesh) : null;
        }

        /// <summary>
        /// Intersects the line from viewPoint (parameter 0) through point (parameter 1) with the
        /// plane. The result is valid only if the hit lies in front of the viewpoint and within
        /// clipDistance of it. Every failure returns the point's closest plane point flagged false,
        /// and callers discard it. Example: viewpoint (0,0,10), point (1,0,5), plane WorldXY gives
        /// t = 2, hit (2,0,0), distance ≈ 10.2, so it is valid.
        /// </summary>
        private (Point3d, bool) PerspectiveProjectPointSafe(Point3d point, Plane plane, Point3d viewPoint, double clipDistance)
        {
            if (viewPoint.DistanceTo(point) < RhinoMath.ZeroTolerance)
            {
                return (plane.ClosestPoint(point), false);
            }

            var rayDirection = point - viewPoint;
            // The ray vector is not normalised, so this parallel test uses an absolute threshold
            // that scales with the point's distance.
            var dotProduct = Math.Abs(Vector3d.Multiply(rayDirection, plane.Normal));
            
            if (dotProduct < RhinoMath.ZeroTolerance)
            {
                return (plane.ClosestPoint(point), false);
            }

            var ray = new Line(viewPoint, point);
            double t;
            
            if (Rhino.Geometry.Intersect.Intersection.LinePlane(ray, plane, out t))
            {
                var intersection = ray.PointAt(t);
                double distance = viewPoint.DistanceTo(intersection);
                
                if (distance > clipDistance)
                {
                    return (plane.ClosestPoint(point), false);
                }
                
                // A negative t means the plane lies behind the viewpoint as seen along the ray.
                if (t < 0.0)
                {
                    return (plane.ClosestPoint(point), false);
                }
                
                return (intersection, true);
            }
            
            return (plane.ClosestPoint(point), false);
        }

        /// <summary>
        /// Uses a fixed clip distance of 1000 and drops the validity flag, so failed projections
        /// come back as closest plane points.
        /// </summary>
        private Point3d PerspectiveProjectPoint(Point3d point, Plane plane, Point3d viewPoint)
        {
            return PerspectiveProjectPointSafe(point, plane, viewPoint, 1000).Item1;
        }

        /// <summary>
        /// Only GH_Point and GH_Curve are handled; any other goo returns null. A curve is sampled
        /// at 100 divisions including its ends, and only validly projected samples are kept. A
        /// cubic curve is interpolated through them, which bridges any gaps where samples were
        /// discarded. At least two samples must survive.
        /// </summary>
        private IGH_GeometricGoo ProjectSimpleGeometry(IGH_GeometricGoo geometry, Plane plane, Point3d viewPoint, double clipDistance)
        {
            if (geometry is GH_Point ghPoint)
            {
                var point = ghPoint.Value;
                var result = PerspectiveProjectPointSafe(point, plane, viewPoint, clipDistance);
                if (result.Item2) 
                    return new GH_Point(result.Item1);
            }
            else if (geometry is GH_Curve ghCurve)
            {
                var curve = ghCurve.Value;
                var divisions = curve.DivideByCount(100, true);
                var projectedPoints = new List<Point3d>();
                foreach (var t in divisions)
                {
                    var point = curve.PointAt(t);
                    var result = PerspectiveProjectPointSafe(point, plane, viewPoint, clipDistance);
                    if (result.Item2)
                        projectedPoints.Add(result.Item1);
                }
                
                if (projectedPoints.Count > 1)
                {
                    var nurbsCurve = Curve.CreateInterpolatedCurve(projectedPoints, 3);
                    if(nurbsCurve != null)
                        return new GH_Curve(nurbsCurve);
                }
            }
            return null;
        }
        /// <summary>
        /// Removes faces whose normal points against the stored plane normal. Indices are removed
        /// from highest to lowest so earlier removals do not shift later targets. Example: removing
        /// 2 then 5 in ascending order would actually delete the face that started at 6.
        /// </summary>
        private Mesh FixMesh(Mesh mesh)
        {
            mesh.FaceNormals.ComputeFaceNormals();

            var facesToRemove = new List<int>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                if (new Vector3d(mesh.FaceNormals[i]) * _lastProjectionPlane.Normal < 0)
                {
                    facesToRemove.Add(i);
                }
            }

            facesToRemove.Sort((a, b) => b.CompareTo(a));
            
            foreach (int faceIndex in facesToRemove)
            {
                mesh.Faces.RemoveAt(faceIndex);
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }
        
        /// <summary>
        /// Releases the cached data when the component leaves the document. Exceptions are
        /// swallowed so the base call still runs.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            try
            {
                _meshCaches?.Clear();
                _lastGeometryList?.Clear();
                _lastGeometryList = null;
            }
            catch { }
            
            base.RemovedFromDocument(document);
        }
        
        /// <summary>
        /// Holds the vertices and faces that projection reads. Only OriginalVertices and Faces are
        /// read in this class.
        /// </summary>
        private class MeshCache
        {
            public List<Point3d> OriginalVertices { get; set; } = new List<Point3d>();
            public List<MeshFace> Faces { get; set; } = new List<MeshFace>();
            public List<bool> ValidVertices { get; set; } = new List<bool>();
            public Guid GeometryId { get; set; }
            public DateTime LastModified { get; set; }
        }
    }
}
