/*
 * Describes one named numeric range from MinValue to MaxValue with a step count.
 */
namespace NorriNex
{
    public class CombinationGeneratorItem
    {
        public string Name { get; set; } = string.Empty;
        public double MinValue { get; set; } = 0.0;
        public double MaxValue { get; set; } = 1.0;
        public int Steps { get; set; } = 10;
    }
}
