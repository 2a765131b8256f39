// Stand-in for Accord.NET's Accord.MachineLearning (not served here): a small working replacement that clusters for
// real with k-means (k-means++ seeding, Lloyd iterations), mini-batch k-means and mean-shift.
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Statistics.Distributions.DensityKernels;

namespace Accord.MachineLearning
{
    internal static class Vectors
    {
        public static double Distance2(double[] a, double[] b)
        {
            double d = 0;
            for (int i = 0; i < a.Length; i++) d += (a[i] - b[i]) * (a[i] - b[i]);
            return d;
        }

        public static int Nearest(double[][] centroids, double[] x)
        {
            int best = 0;
            for (int c = 1; c < centroids.Length; c++)
                if (Distance2(centroids[c], x) < Distance2(centroids[best], x)) best = c;
            return best;
        }
    }

    public class KMeansClusterCollection
    {
        internal KMeansClusterCollection(double[][] centroids) { Centroids = centroids; }

        public double[][] Centroids { get; }
        public int Count => Centroids.Length;
        public int Decide(double[] x) => Vectors.Nearest(Centroids, x);
        public int[] Decide(double[][] x) => x.Select(Decide).ToArray();
    }

    public class KMeans
    {
        public KMeans(int k) { K = k; }

        public int K { get; }
        public int MaxIterations { get; set; } = 100;
        public double Tolerance { get; set; } = 1e-5;
        protected Random Random { get; } = new Random(0);

        /// <summary>k-means++ seeding: each next centre drawn with probability by squared distance to the nearest one.</summary>
        protected double[][] Seed(double[][] x)
        {
            var centroids = new List<double[]> { (double[])x[Random.Next(x.Length)].Clone() };
            while (centroids.Count < K)
            {
                var d = x.Select(p => centroids.Min(c => Vectors.Distance2(c, p))).ToArray();
                double r = Random.NextDouble() * d.Sum(), run = 0;
                int pick = 0;
                for (; pick < d.Length - 1; pick++) { run += d[pick]; if (run >= r && d[pick] > 0) break; }
                centroids.Add((double[])x[pick].Clone());
            }
            return centroids.ToArray();
        }

        public virtual KMeansClusterCollection Learn(double[][] x)
        {
            var centroids = Seed(x);
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                var labels = x.Select(p => Vectors.Nearest(centroids, p)).ToArray();
                double moved = 0;
                for (int c = 0; c < K; c++)
                {
                    var members = x.Where((p, i) => labels[i] == c).ToList();
                    if (members.Count == 0) continue;
                    var mean = Enumerable.Range(0, x[0].Length).Select(j => members.Average(p => p[j])).ToArray();
                    moved = System.Math.Max(moved, Vectors.Distance2(mean, centroids[c]));
                    centroids[c] = mean;
                }
                if (moved <= Tolerance * Tolerance) break;
            }
            return new KMeansClusterCollection(centroids);
        }
    }

    /// <summary>Mini-batch k-means: centres move toward random batches with per-centre learning rates.</summary>
    public class MiniBatchKMeans : KMeans
    {
        public MiniBatchKMeans(int k, int batchSize) : base(k) { BatchSize = batchSize; }

        public int BatchSize { get; }

        public override KMeansClusterCollection Learn(double[][] x)
        {
            var centroids = Seed(x);
            var counts = new int[K];
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                var batch = Enumerable.Range(0, System.Math.Max(1, System.Math.Min(BatchSize, x.Length))).Select(_ => x[Random.Next(x.Length)]).ToList();
                foreach (var p in batch)
                {
                    int c = Vectors.Nearest(centroids, p);
                    double eta = 1.0 / ++counts[c];
                    for (int j = 0; j < p.Length; j++) centroids[c][j] += eta * (p[j] - centroids[c][j]);
                }
            }
            return new KMeansClusterCollection(centroids);
        }
    }

    public class MeanShiftClusterCollection
    {
        private readonly MeanShift _owner;

        internal MeanShiftClusterCollection(MeanShift owner, double[][] modes) { _owner = owner; Modes = modes; }

        public double[][] Modes { get; }
        public int Count => Modes.Length;
        public int Decide(double[] x) => Vectors.Nearest(Modes, _owner.Shift(x));
        public int[] Decide(double[][] x) => x.Select(Decide).ToArray();
    }

    /// <summary>Mean-shift: every point climbs to the weighted mean of the samples within the bandwidth; modes closer
    /// than the bandwidth are one cluster.</summary>
    public class MeanShift
    {
        private double[][] _data;

        public IRadiallySymmetricKernel Kernel { get; set; } = new UniformKernel();
        public double Bandwidth { get; set; } = 1;
        public int MaxIterations { get; set; } = 100;
        public double Tolerance { get; set; } = 1e-3;

        internal double[] Shift(double[] start)
        {
            var x = (double[])start.Clone();
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                var next = new double[x.Length];
                double weight = 0;
                foreach (var p in _data)
                {
                    double w = Kernel.Function(Vectors.Distance2(p, x) / (Bandwidth * Bandwidth));
                    if (w <= 0) continue;
                    weight += w;
                    for (int j = 0; j < x.Length; j++) next[j] += w * p[j];
                }
                if (weight <= 0) break;
                for (int j = 0; j < x.Length; j++) next[j] /= weight;
                double moved = Vectors.Distance2(next, x);
                x = next;
                if (moved <= Tolerance * Tolerance * Bandwidth * Bandwidth) break;
            }
            return x;
        }

        public MeanShiftClusterCollection Learn(double[][] x)
        {
            _data = x.Select(p => (double[])p.Clone()).ToArray();
            var modes = new List<double[]>();
            foreach (var p in x)
            {
                var mode = Shift(p);
                if (!modes.Any(m => Vectors.Distance2(m, mode) < Bandwidth * Bandwidth)) modes.Add(mode);
            }
            return new MeanShiftClusterCollection(this, modes.ToArray());
        }
    }
}
