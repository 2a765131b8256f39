// Stand-in for Accord.NET's Accord.Statistics (not served here): the density kernels that mean-shift weighs samples with.
namespace Accord.Statistics.Distributions.DensityKernels
{
    public interface IRadiallySymmetricKernel
    {
        /// <summary>The kernel's profile at a squared, bandwidth-scaled distance.</summary>
        double Function(double x);
    }

    /// <summary>Every sample within the bandwidth weighs the same.</summary>
    public class UniformKernel : IRadiallySymmetricKernel
    {
        public double Function(double x) => x <= 1 ? 1 : 0;
    }
}
