/*
 * Holds the node-and-face model that form-finding works on and builds it from input geometry.
 * Initialize covers the boundary points, anchors and high points with a bounding-box grid of
 * triangles. It turns the grid's vertices into Nodes, fixing those near an anchor or high point in
 * plan, and its faces into Faces, then links nodes that share a face edge. A node is identified by
 * its position in Nodes, which face indices and ConnectedNodes rely on. CreateRhinoMesh turns the
 * current state back into a Rhino mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NorriNex
{
    /// <summary>
    /// 表示張力膜結構中的一個節點
    /// </summary>
    public class Node
    {
        public Point3d Position { get; set; }
        public Vector3d Force { get; set; }
        public Vector3d Velocity { get; set; }
        public bool IsFixed { get; set; }
        public double Mass { get; set; }
        public int Index { get; set; }

        // 鄰接節點索引列表
        public List<int> ConnectedNodes { get; set; }

        /// <summary>
        /// New nodes start free and at rest, with zero force and unit mass; the structure fills
        /// ConnectedNodes later.
        /// </summary>
        public Node(Point3d position, int index)
        {
            Position = position;
            Index = index;
            Force = Vector3d.Zero;
            Velocity = Vector3d.Zero;
            IsFixed = false;
            Mass = 1.0;
            ConnectedNodes = new List<int>();
        }
    }

    /// <summary>
    /// 表示張力膜結構中的一個元素/面
    /// </summary>
    public class Face
    {
        // 組成此面的節點索引
        public List<int> NodeIndices { get; set; }

        // 法線向量
        public Vector3d Normal { get; set; }

        // 面積
        public double Area { get; set; }

        // 面的索引
        public int Index { get; set; }

        /// <summary>
        /// The indices are copied, so later changes to the caller's list do not affect the face.
        /// </summary>
        public Face(List<int> nodeIndices, int index)
        {
            NodeIndices = new List<int>(nodeIndices);
            Index = index;
        }

        /// <summary>
        /// 基於節點位置計算面的幾何屬性
        /// </summary>
        public void CalculateProperties(List<Node> nodes)
        {
            // With fewer than three indices, Normal and Area keep their previous values.
            if (NodeIndices.Count < 3) return;

            Point3d p1 = nodes[NodeIndices[0]].Position;
            Point3d p2 = nodes[NodeIndices[1]].Position;
            Point3d p3 = nodes[NodeIndices[2]].Position;

            // 計算法線
            Vector3d v1 = p2 - p1;
            Vector3d v2 = p3 - p1;

            // Only the first three nodes are used, so for a quad Area is that of triangle 0-1-2.
            // Example: nodes at (0,0,0), (2,0,0) and (0,2,0) give a cross product of length 4, so
            // Area is 2 and the unit normal is +Z.
            Normal = Vector3d.CrossProduct(v1, v2);
            Area = Normal.Length * 0.5;

            // A degenerate face leaves Normal as the zero vector instead of unitizing it.
            if (Normal.Length > 0)
            {
                Vector3d unitNormal = Normal;
                unitNormal.Unitize();
                Normal = unitNormal;
            }
        }
    }

    /// <summary>
    /// 表示張力膜結構的數據結構
    /// </summary>
    public class MembraneStructure
    {
        // 節點列表
        public List<Node> Nodes { get; set; }

        // 面列表
        public List<Face> Faces { get; set; }

        // 預應力值
        public double Prestress { get; set; }

        public MembraneStructure()
        {
            Nodes = new List<Node>();
            Faces = new List<Face>();
        }

        /// <summary>
        /// 從輸入幾何體初始化膜結構
        /// </summary>
        public void Initialize(List<Curve> boundaries, List<Point3d> anchors, List<Point3d> highPoints, double prestress)
        {
            // The three steps must run in this order: nodes and faces come from the mesh, and
            // connectivity is read from the faces.
            Prestress = prestress;

            // 創建初始網格
            Mesh initialMesh = CreateInitialMesh(boundaries, anchors, highPoints);

            // 將網格元素轉換為膜結構數據
            ConvertFromRhinoMesh(initialMesh, anchors, highPoints);

            // 建立節點連接關係
            BuildConnectivity();
        }

        /// <summary>
        /// 創建膜結構的初始網格
        /// </summary>
        private Mesh CreateInitialMesh(List<Curve> boundaries, List<Point3d> anchors, List<Point3d> highPoints)
        {
            // 創建網格
            Mesh mesh = new Mesh();

            // 提取邊界點
            List<Point3d> boundaryPoints = new List<Point3d>();
            // Each boundary is sampled at ten equal-length divisions, leaving out its ends. These
            // points, together with the anchors and high points, only set the extent of the grid,
            // not its shape.
            foreach (var boundary in boundaries)
            {
                // 沿著曲線均分取點
                double[] t = boundary.DivideByCount(10, false);
                foreach (var param in t)
                {
                    boundaryPoints.Add(boundary.PointAt(param));
                }
            }

            // 添加錨點
            foreach (var anchor in anchors)
            {
                bool exists = false;
                foreach (var p in boundaryPoints)
                {
                    // An anchor within 0.1 of a point already gathered, including an earlier
                    // anchor, is not added again.
                    if (anchor.DistanceTo(p) < 0.1)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists) boundaryPoints.Add(anchor);
            }

            // 添加高點
            foreach (var high in highPoints)
            {
                // High points are added without the duplicate check.
                boundaryPoints.Add(high);
            }

            // 使用簡單網格劃分方法
            mesh = CreateGridMesh(boundaryPoints, 5, 5);

            return mesh;
        }

        /// <summary>
        /// 創建簡單的網格以開始膜結構分析
        /// </summary>
        private Mesh CreateGridMesh(List<Point3d> boundaryPoints, int uCount, int vCount)
        {
            // Builds a (uCount+1) by (vCount+1) grid of vertices over the XY extent of the
            // bounding box at its mid-height, then splits each cell into two triangles; with 5 by
            // 5 that is 36 vertices and 50 faces. Fewer than three points give an empty mesh and
            // therefore a structure with no nodes.
            Mesh resultMesh = new Mesh();

            // 如果邊界點太少，無法生成有效網格
            if (boundaryPoints.Count < 3)
                return resultMesh;

            // 獲取邊界框
            BoundingBox bbox = new BoundingBox(boundaryPoints);

            // 生成網格頂點
            for (int u = 0; u <= uCount; u++)
            {
                for (int v = 0; v <= vCount; v++)
                {
                    // 線性插值計算網格點坐標
                    double uRatio = (double)u / uCount;
                    double vRatio = (double)v / vCount;

                    // 簡單的線性插值
                    Point3d gridPoint = new Point3d(
                        bbox.Min.X + uRatio * (bbox.Max.X - bbox.Min.X),
                        bbox.Min.Y + vRatio * (bbox.Max.Y - bbox.Min.Y),
                        bbox.Min.Z + 0.5 * (bbox.Max.Z - bbox.Min.Z) // 初始Z居中
                    );

                    // 添加頂點
                    resultMesh.Vertices.Add(gridPoint);
                }
            }

            // 生成面
            for (int u = 0; u < uCount; u++)
            {
                for (int v = 0; v < vCount; v++)
                {
                    // 索引計算
                    int i0 = u * (vCount + 1) + v;
                    // Vertices are stored with v varying fastest, so vertex (u, v) has index
                    // u*(vCount+1)+v; for u=1 and v=2 with vCount 5 that is 8. The corners run
                    // counterclockwise i0, i1, i2, i3, and both triangles share the i0-i2
                    // diagonal.
                    int i1 = (u + 1) * (vCount + 1) + v;
                    int i2 = (u + 1) * (vCount + 1) + (v + 1);
                    int i3 = u * (vCount + 1) + (v + 1);

                    // 添加三角形面
                    resultMesh.Faces.AddFace(i0, i1, i2);
                    resultMesh.Faces.AddFace(i0, i2, i3);
                }
            }

            // 計算法線
            resultMesh.Normals.ComputeNormals();

            return resultMesh;
        }

        /// <summary>
        /// 從Rhino網格轉換為膜結構數據
        /// </summary>
        private void ConvertFromRhinoMesh(Mesh rhinoMesh, List<Point3d> anchors, List<Point3d> highPoints)
        {
            // 清空現有數據
            Nodes.Clear();
            // Each node's index equals its vertex index, so the mesh face indices carry over
            // unchanged.
            Faces.Clear();

            // 轉換頂點
            for (int i = 0; i < rhinoMesh.Vertices.Count; i++)
            {
                Point3d pos = rhinoMesh.Vertices[i];
                Node node = new Node(pos, i);

                // 檢查是否是錨點或高點（固定點）
                foreach (var anchor in anchors)
                {
                    // The test ignores height, because the anchor is lifted to the node's Z; a
                    // plan distance under 1.0 counts, and the node is then moved to the anchor's
                    // full position. Several grid nodes can snap to the same anchor when the grid
                    // spacing is below 1.0.
                    if (node.Position.DistanceTo(new Point3d(anchor.X, anchor.Y, node.Position.Z)) < 1.0)
                    {
                        node.IsFixed = true;
                        node.Position = anchor; // 使用精確位置
                        break;
                    }
                }

                foreach (var high in highPoints)
                {
                    // This check runs after the anchor check, on the possibly moved position, so a
                    // node that is also within 1.0 of a high point ends at the high point.
                    if (node.Position.DistanceTo(new Point3d(high.X, high.Y, node.Position.Z)) < 1.0)
                    {
                        node.IsFixed = true;
                        node.Position = high; // 使用精確位置
                        break;
                    }
                }

                Nodes.Add(node);
            }

            // 轉換面
            for (int i = 0; i < rhinoMesh.Faces.Count; i++)
            {
                MeshFace meshFace = rhinoMesh.Faces[i];
                List<int> indices = new List<int>();

                // 提取節點索引
                indices.Add(meshFace.A);
                indices.Add(meshFace.B);
                indices.Add(meshFace.C);

                // 四邊形面需要添加第四個索引
                if (meshFace.IsQuad)
                {
                    // The grid from CreateGridMesh has only triangles, but a quad face keeps its
                    // fourth index here.
                    indices.Add(meshFace.D);
                }

                // 創建面
                Face face = new Face(indices, i);
                // Nodes already holds every vertex at this point, so the face can read its
                // positions.
                face.CalculateProperties(Nodes);

                Faces.Add(face);
            }
        }

        /// <summary>
        /// 建立節點間的連通關係
        /// </summary>
        private void BuildConnectivity()
        {
            // 清除現有連接關係
            foreach (var node in Nodes)
            {
                // Clearing first means repeated calls give the same lists.
                node.ConnectedNodes.Clear();
            }

            // 基於面的拓撲關係建立連接
            foreach (var face in Faces)
            {
                // 遍歷面的每一條邊
                for (int i = 0; i < face.NodeIndices.Count; i++)
                {
                    int idx1 = face.NodeIndices[i];
                    // Edges are taken cyclically, so the last index pairs with the first. The
                    // Contains checks store each edge once in each direction, even when two faces
                    // share it. In the triangle grid an interior node ends up with six neighbours.
                    int idx2 = face.NodeIndices[(i + 1) % face.NodeIndices.Count];

                    // 確保不添加重複連接並且是雙向連接
                    if (!Nodes[idx1].ConnectedNodes.Contains(idx2))
                        Nodes[idx1].ConnectedNodes.Add(idx2);

                    if (!Nodes[idx2].ConnectedNodes.Contains(idx1))
                        Nodes[idx2].ConnectedNodes.Add(idx1);
                }
            }
        }

        /// <summary>
        /// 將膜結構轉換為Rhino網格用於可視化
        /// </summary>
        public Mesh CreateRhinoMesh()
        {
            // Vertices are added in node order so the face indices stay valid. Faces with other
            // than three or four indices are left out, and normals are recomputed from the current
            // positions.
            Mesh mesh = new Mesh();

            // 添加所有頂點
            foreach (var node in Nodes)
            {
                mesh.Vertices.Add(node.Position);
            }

            // 添加所有面
            foreach (var face in Faces)
            {
                if (face.NodeIndices.Count == 3)
                {
                    // 三角形
                    mesh.Faces.AddFace(
                        face.NodeIndices[0],
                        face.NodeIndices[1],
                        face.NodeIndices[2]);
                }
                else if (face.NodeIndices.Count == 4)
                {
                    // 四邊形
                    mesh.Faces.AddFace(
                        face.NodeIndices[0],
                        face.NodeIndices[1],
                        face.NodeIndices[2],
                        face.NodeIndices[3]);
                }
            }

            // 計算法線
            mesh.Normals.ComputeNormals();

            return mesh;
        }
    }
}
