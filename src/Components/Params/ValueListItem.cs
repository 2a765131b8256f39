/*
 * A plain settings holder with a default range of 0 to 1, two decimal places, a duration of 2 and
 * no start offset.
 */
namespace NorriNex
{
    public class ValueListItem
    {
   

            public double MinValue { get; set; } = 0.0;
            public double MaxValue { get; set; } = 1.0;
            public double DecimalPlaces { get; set; } = 2.0;
            public double Duration { get; set; } = 2.0;
            public double StartOffset { get; set; } = 0.0;
           
    }

}
