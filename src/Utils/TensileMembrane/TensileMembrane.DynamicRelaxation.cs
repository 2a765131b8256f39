/*
 * Runs a damped time-stepping loop that moves the free nodes of a MembraneStructure until their
 * largest step in one pass falls below Tolerance. Each pass rebuilds node forces from neighbour
 * pulls and a constant downward load, then advances velocities and positions, then refreshes face
 * normals and areas from the new positions. Fixed nodes never move. StressResults only starts
 * three empty lists, which other code fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace NorriNex
{
    /// <summary>
    /// 實現動態鬆弛法求解張力膜平衡
    /// </summary>
    public class DynamicRelaxation
    {
        // 阻尼系數
        public double Damping { get; set; }

        // 收斂容差
        public double Tolerance { get; set; }

        // 是否已收斂
        public bool HasConverged { get; private set; }

        // 構造函數
        public DynamicRelaxation(double damping = 0.8, double tolerance = 0.001)
        {
            Damping = damping;
            Tolerance = tolerance;
            HasConverged = false;
        }

        /// <summary>
        /// 執行動態鬆弛計算直到達到平衡
        /// </summary>
        public void FindEquilibrium(MembraneStructure membrane, int maxIterations)
        {
            // Reset on every call, so the flag reflects only this run; with maxIterations of zero
            // or less the loop never runs and the flag stays false.
            HasConverged = false;

            // 時間步長
            double timeStep = 0.005;

            // 迭代計算
            for (int iter = 0; iter < maxIterations; iter++)
            {
                // 計算每個節點的力
                CalculateForces(membrane);

                // 更新位置
                double maxDisplacement = 0;

                foreach (var node in membrane.Nodes)
                {
                    // Velocity is scaled by Damping and then gains acceleration times 0.005, so
                    // with Damping 0.8 an unforced node loses a fifth of its speed each pass.
                    // Example: a force of 5 on mass 1 from rest gives velocity 0.025 and a step of
                    // 0.000125.
                    if (!node.IsFixed)
                    {
                        // 計算加速度 (F = ma, 所以 a = F/m)
                        Vector3d acceleration = node.Force / node.Mass;

                        // 更新速度
                        node.Velocity = node.Velocity * Damping + acceleration * timeStep;

                        // 計算位移
                        Vector3d displacement = node.Velocity * timeStep;

                        // 更新位置
                        node.Position += displacement;

                        // 記錄最大位移以檢查收斂性
                        maxDisplacement = Math.Max(maxDisplacement, displacement.Length);
                    }
                }

                // 重新計算面的幾何屬性
                foreach (var face in membrane.Faces)
                {
                    // Faces read node positions by index, so this runs after every move in the
                    // pass and keeps Normal and Area in step with the geometry.
                    face.CalculateProperties(membrane.Nodes);
                }

                // 檢查是否已收斂
                if (maxDisplacement < Tolerance)
                {
                    // A pass that moves nothing, such as when every node is fixed, gives 0 here
                    // and ends the loop on the first pass.
                    HasConverged = true;
                    break;
                }
            }
        }

        /// <summary>
        /// 計算膜結構當前狀態下的內部應力並得到每個節點所受的力
        /// </summary>
        private void CalculateForces(MembraneStructure membrane)
        {
            // 初始化所有節點的力為零
            foreach (var node in membrane.Nodes)
            {
                // Forces are cleared first because the loops below only add to them; fixed nodes
                // keep zero force.
                node.Force = Vector3d.Zero;
            }

            // 計算彈簧力（呈現預張力效應）
            foreach (var node in membrane.Nodes)
            {
                if (!node.IsFixed)
                {
                    foreach (int connectedIndex in node.ConnectedNodes)
                    {
                        Node connectedNode = membrane.Nodes[connectedIndex];

                        // 計算到連接節點的向量
                        Vector3d direction = connectedNode.Position - node.Position;
                        double distance = direction.Length;

                        // Neighbours closer than 0.001 add nothing, which avoids dividing by a
                        // near-zero length.
                        if (distance > 0.001) // 避免除以零
                        {
                            // The ideal length is 0.95 of the current one, so each neighbour pulls
                            // with distance*0.05*Prestress*50, which is 2.5*Prestress*distance
                            // along the edge; a neighbour 2 away with Prestress 1 pulls with
                            // magnitude 5. Only the current node receives this term, but links are
                            // two-way, so a free partner gets its own pull.
                            direction /= distance; // 單位化

                            // 理想長度略小於當前長度（產生負熱膨脹效果）
                            double idealLength = distance * 0.95;

                            // 根據預應力計算力
                            Vector3d springForce = direction * (distance - idealLength) * membrane.Prestress * 50;

                            // 應用力到當前節點
                            node.Force += springForce;
                        }
                    }
                }
            }

            // 添加簡化的重力效果
            foreach (var node in membrane.Nodes)
            {
                // A fixed load of 0.1 in negative Z on each free node, whatever its Mass.
                if (!node.IsFixed)
                {
                    // 簡化重力 - 僅考慮Z方向
                    node.Force += new Vector3d(0, 0, -0.1);
                }
            }
        }
    }

    /// <summary>
    /// 膜結構應力分析結果
    /// </summary>
    public class StressResults
    {
        // 每個面的應力值
        public List<double> FaceStresses { get; set; }

        // 第一主應力
        public List<double> PrincipalStress1 { get; set; }

        // 第二主應力
        public List<double> PrincipalStress2 { get; set; }

        public StressResults()
        {
            FaceStresses = new List<double>();
            PrincipalStress1 = new List<double>();
            PrincipalStress2 = new List<double>();
        }
    }
}
