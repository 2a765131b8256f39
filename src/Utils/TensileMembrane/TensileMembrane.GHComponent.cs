/*
 * Exposes membrane form-finding as a Grasshopper component that keeps one MembraneStructure
 * between solves. The structure is rebuilt only when there is none, when Reset is true, or when
 * the boundaries, anchors, high points or prestress differ from the last build. Otherwise each
 * solve resumes relaxation from the stored node positions and velocities. A new DynamicRelaxation
 * runs on the structure, then a StressAnalyzer, and the mesh, per-node forces, stress lists and a
 * summary line are output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class TensileMembraneComponent : GH_Component
    {
        // 膜结构实例，用于在求解间保持状态
        private MembraneStructure _membrane;
        /// <summary>
        /// Snapshots of the inputs used at the last rebuild, compared by InputsChanged; all four
        /// are assigned together, so if one is null none has been set yet.
        /// </summary>
        private List<Curve> _lastBoundaries;
        private List<Point3d> _lastAnchors;
        private List<Point3d> _lastHighPoints;
        private double _lastPrestress;

        private bool InputsChanged(List<Curve> b, List<Point3d> a, List<Point3d> h, double p)
        {
            // The null test comes first so SequenceEqual never receives a null list, and the count
            // test comes before the indexed comparison so _lastBoundaries[i] stays in range.
            // Points and prestress are compared exactly, so any tiny change triggers a rebuild;
            // Iterations, Damping and Tolerance are not compared and never trigger one.
            return _lastBoundaries == null || p != _lastPrestress
                || !a.SequenceEqual(_lastAnchors) || !h.SequenceEqual(_lastHighPoints)
                || b.Count != _lastBoundaries.Count
                || b.Where((c, i) => !GeometryBase.GeometryEquals(c, _lastBoundaries[i])).Any();
        }

        public TensileMembraneComponent()
          : base("Tensile Membrane", "TensMem",
              "Form-finding and analysis for tensile membrane structures",
              "Wizard", "Utils")
        {
        }

        public override Guid ComponentGuid => new Guid("7F200908-0B41-4D3D-8E67-79650A28CE57");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Boundary curves for the membrane", GH_ParamAccess.list);
            pManager.AddPointParameter("Anchor Points", "A", "Fixed anchor points", GH_ParamAccess.list);
            pManager.AddPointParameter("High Points", "H", "High points (masts, etc.)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Prestress", "P", "Prestress value", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Iterations", "I", "Number of form-finding iterations", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Damping", "D", "Damping factor", GH_ParamAccess.item, 0.8);
            pManager.AddNumberParameter("Tolerance", "T", "Convergence tolerance", GH_ParamAccess.item, 0.001);
            // Reset is read on every solve; only high points, input index 2, are marked optional
            // below.
            pManager.AddBooleanParameter("Reset", "R", "Reset form-finding", GH_ParamAccess.item, false);

            // 使參數可為空
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Resulting membrane mesh", GH_ParamAccess.item);
            pManager.AddVectorParameter("Forces", "F", "Force vectors at each vertex", GH_ParamAccess.list);
            pManager.AddNumberParameter("Stresses", "S", "Stress values at each face", GH_ParamAccess.list);
            pManager.AddNumberParameter("Principal Stress 1", "S1", "Principal stress 1", GH_ParamAccess.list);
            pManager.AddNumberParameter("Principal Stress 2", "S2", "Principal stress 2", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Analysis information", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 輸入變數
            List<Curve> boundaries = new List<Curve>();
            List<Point3d> anchors = new List<Point3d>();
            List<Point3d> highPoints = new List<Point3d>();
            double prestress = 1.0;
            int iterations = 100;
            double damping = 0.8;
            double tolerance = 0.001;
            bool reset = false;

            // 獲取輸入數據
            if (!DA.GetDataList(0, boundaries)) return;
            // Missing boundaries or anchors end the solve with no outputs; the remaining inputs
            // ignore failure and keep the defaults above.
            if (!DA.GetDataList(1, anchors)) return;
            DA.GetDataList(2, highPoints); // 可選參數
            DA.GetData(3, ref prestress);
            DA.GetData(4, ref iterations);
            DA.GetData(5, ref damping);
            DA.GetData(6, ref tolerance);
            DA.GetData(7, ref reset);

            try
            {
                // 如果需要重置或膜結構尚未初始化
                if (_membrane == null || reset || InputsChanged(boundaries, anchors, highPoints, prestress))
                {
                    // A rebuild discards all positions and velocities; without one, repeated
                    // solves with unchanged inputs keep stepping the same nodes further toward
                    // equilibrium.
                    _membrane = new MembraneStructure();
                    _membrane.Initialize(boundaries, anchors, highPoints, prestress);
                    _lastBoundaries = boundaries;
                    _lastAnchors = anchors;
                    _lastHighPoints = highPoints;
                    _lastPrestress = prestress;
                }

                // 創建並執行動態鬆弛法求解器
                DynamicRelaxation solver = new DynamicRelaxation(damping, tolerance);
                // Damping and tolerance come from the current inputs each time, because the solver
                // is created anew on every solve.
                solver.FindEquilibrium(_membrane, iterations);

                // 計算應力
                StressAnalyzer stressAnalyzer = new StressAnalyzer();
                StressResults stressResults = stressAnalyzer.AnalyzeMembrane(_membrane);

                // 創建輸出網格
                Mesh resultMesh = _membrane.CreateRhinoMesh();

                // 格式化輸出
                List<Vector3d> forces = _membrane.Nodes.Select(n => n.Force).ToList();
                List<double> faceStresses = stressResults.FaceStresses;
                List<double> principalStress1 = stressResults.PrincipalStress1;
                // In the summary line the maximum stress falls back to 0 when the face stress list
                // is empty, since Max on an empty list would throw.
                List<double> principalStress2 = stressResults.PrincipalStress2;

                // 添加結果信息
                string info = $"Nodes: {_membrane.Nodes.Count}, " +
                              $"Faces: {_membrane.Faces.Count}, " +
                              $"Max Stress: {(faceStresses.Count > 0 ? faceStresses.Max() : 0):F3}, " +
                              $"Converged: {solver.HasConverged}";

                // 輸出結果
                DA.SetData(0, resultMesh);
                // Each force is the one computed at the start of the last pass, before that pass
                // moved the nodes; fixed nodes report zero.
                DA.SetDataList(1, forces);
                DA.SetDataList(2, faceStresses);
                DA.SetDataList(3, principalStress1);
                DA.SetDataList(4, principalStress2);
                DA.SetData(5, info);
            }
            catch (Exception ex)
            {
                // Any exception, including one from building the mesh, is shown as an error
                // message and leaves every output unset for this solve.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }
    }
}
