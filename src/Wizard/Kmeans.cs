/*
 * Grasshopper component that groups input points into clusters with the Accord library and outputs
 * one tree branch per cluster. Three public flags pick the algorithm. The context menu sets them
 * through the Order handlers, which also update the component message and trigger a recompute.
 * SolveInstance reads and checks the inputs, then hands the points to the matching Way method.
 * Each Way method turns the points into XYZ rows, learns clusters, labels every point and builds
 * the tree. Write saves the flags with the document and Read restores them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper;
using Accord.MachineLearning;
using Accord.Statistics.Distributions.DensityKernels;


namespace NorriNex
{
    public class ClusterPointsComponent : GH_Component
    {
        /// <summary>
        /// Algorithm selection flags: each Order handler sets its own flag true and the other two
        /// false, and SolveInstance checks K-means first, then Mean Shift.
        /// </summary>
        public bool kmeansEnabled = true;
        public bool miniEnabled = false;
        public bool shiftEnabled = false;

        public ClusterPointsComponent()
          : base("Cluster Points", "ClustPts",
              "Cluster spatial points using K-means algorithm",
              "Wizard", "A | Legacy")
        {
            Message = "K-means";
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // Each item is shown checked when its flag is set, so the menu mirrors the current
            // mode.
            Menu_AppendItem(menu, "K-means", KmeansOrder, true, kmeansEnabled);
            Menu_AppendItem(menu, "Mean Shift", ShiftKmeansOrder, true, shiftEnabled);
        }

        public void KmeansOrder(object sender, EventArgs e)
        {
            kmeansEnabled = true;
            miniEnabled = false;
            shiftEnabled = false;
            Message = "K-means";
            // ExpireSolution(true) re-runs SolveInstance so the output reflects the newly chosen
            // algorithm straight away.
            ExpireSolution(true);
        }
        public void MiniKmeansOrder(object sender, EventArgs e)
        {
            miniEnabled = true;
            kmeansEnabled = false;
            shiftEnabled = false;
            ExpireSolution(true);
        }
        public void ShiftKmeansOrder(object sender, EventArgs e)
        {
            shiftEnabled = true;
            kmeansEnabled = false;
            miniEnabled = false;
            Message = "Mean Shift";
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "", "Spatial points to cluster", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Number", "", "Number of clusters to create", GH_ParamAccess.item, 3);
            // Number is read only in K-means mode and Bandwidth only in Mean Shift mode; each
            // keeps its default value when left unconnected.
            pManager.AddNumberParameter("Bandwidth", "", "The bandwidth (also known as radius) to consider around samples, used only with Mean Shift", GH_ParamAccess.item, 2);


            pManager[0].Optional = true;
            pManager[2].MutableNickName = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "", "Clusters of points", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> points = new List<Point3d>();
            int numberOfClusters = 3;
            double bandwidth = 2;

            if (!DA.GetDataList(0, points)) return;
            if (!DA.GetData(1, ref numberOfClusters)) return;
            if (!DA.GetData(2, ref bandwidth)) return;
            // Asking for more clusters than there are points ends the solve with no output, in
            // either mode; for example, 5 clusters from 3 points yields nothing.
            if (numberOfClusters > points.Count) return;
            // A zero bandwidth is replaced by 1 before Mean Shift uses it, while negative values
            // pass through unchanged.
            if (bandwidth == 0) bandwidth = 1;

            DataTree<Point3d> clusteredPoints = new DataTree<Point3d>();

            // If neither the K-means flag nor the Mean Shift flag is set, the output stays an
            // empty tree.
            if (kmeansEnabled)
            {
                clusteredPoints = KmeansWay(points, numberOfClusters);
            }
            else if (shiftEnabled)
            {
                clusteredPoints = MeanShiftWay(points, bandwidth);
            }

            DA.SetDataTree(0, clusteredPoints);
        }

        private DataTree<Point3d> KmeansWay(List<Point3d> points, int numberOfClusters)
        {
            double[][] data = new double[points.Count][];
            for (int i = 0; i < points.Count; i++)
            {
                data[i] = new double[] { points[i].X, points[i].Y, points[i].Z };
            }

            // Zero or negative cluster counts, which pass the check in SolveInstance, are raised
            // to a single cluster here.
            if (numberOfClusters < 1)
                numberOfClusters = 1;

            KMeans kmeans = new KMeans(numberOfClusters);

            KMeansClusterCollection clusters = kmeans.Learn(data);

            // Decide returns one cluster index per row, in the same order as the input points, so
            // labels[i] belongs to points[i].
            int[] labels = clusters.Decide(data);

            DataTree<Point3d> clusteredPoints = new DataTree<Point3d>();

            for (int i = 0; i < labels.Length; i++)
            {
                // Labels become branch paths, so labels {0,1,0} put points 0 and 2 in branch {0}
                // and point 1 in branch {1}.
                clusteredPoints.Add(points[i], new GH_Path(labels[i]));
            }

            return clusteredPoints;
        }

        private DataTree<Point3d> MiniKmeansWay(List<Point3d> points, int numberOfClusters, int batchSize)
        {
            double[][] data = new double[points.Count][];
            for (int i = 0; i < points.Count; i++)
            {
                data[i] = new double[] { points[i].X, points[i].Y, points[i].Z };
            }

            if (numberOfClusters < 1)
                numberOfClusters = 1;

            MiniBatchKMeans kmeans = new MiniBatchKMeans(numberOfClusters, batchSize);

            KMeansClusterCollection clusters = kmeans.Learn(data);

            int[] labels = clusters.Decide(data);

            DataTree<Point3d> clusteredPoints = new DataTree<Point3d>();

            for (int i = 0; i < labels.Length; i++)
            {
                clusteredPoints.Add(points[i], new GH_Path(labels[i]));
            }

            return clusteredPoints;


        }

        private DataTree<Point3d> MeanShiftWay(List<Point3d> points, double bandwidth)
        {
            double[][] data = new double[points.Count][];
            for (int i = 0; i < points.Count; i++)
            {
                data[i] = new double[] { points[i].X, points[i].Y, points[i].Z };
            }

            // With a uniform kernel every sample inside the bandwidth radius counts equally, and
            // the number of clusters comes from the data rather than from the Number input.
            MeanShift meanShift = new MeanShift()
            {
                Kernel = new UniformKernel(),
                Bandwidth = bandwidth
            };

            MeanShiftClusterCollection clusters = meanShift.Learn(data);

            int[] labels = clusters.Decide(data);

            DataTree<Point3d> clusteredPoints = new DataTree<Point3d>();

            for (int i = 0; i < labels.Length; i++)
            {
                clusteredPoints.Add(points[i], new GH_Path(labels[i]));
            }

            return clusteredPoints;
        }

        protected override Bitmap Icon => Properties.Resources.cluster;
        public override GH_Exposure Exposure => GH_Exposure.septenary;
        /// <summary>
        /// This GUID identifies the component in saved documents, so it must stay the same for
        /// those documents to load it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C5046CDC-E071-4AF3-8A54-1EFCDE774814");

        public override void CreateAttributes()
        {
            m_attributes = new AttributesCustomGorComp(this);
        }

        /// <summary>
        /// Missing keys leave the current flag values in place, so a file without these keys opens
        /// in the default K-means mode.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("KmeansAlgorithm")) kmeansEnabled = reader.GetBoolean("KmeansAlgorithm");
            if (reader.ItemExists("MiniAlgorithm")) miniEnabled = reader.GetBoolean("MiniAlgorithm");
            if (reader.ItemExists("ShiftAlgorithm")) shiftEnabled = reader.GetBoolean("ShiftAlgorithm");

            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These key names must match the ones Read looks for, or the chosen algorithm is lost
            // on reload.
            writer.SetBoolean("KmeansAlgorithm", kmeansEnabled);
            writer.SetBoolean("MiniAlgorithm", miniEnabled);
            writer.SetBoolean("ShiftAlgorithm", shiftEnabled);

            return base.Write(writer);
        }
    }
}
