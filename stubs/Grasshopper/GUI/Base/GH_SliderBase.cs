// Stand-in for Grasshopper's slider core: a decimal value kept within its range, rounded to its accuracy.
using System;
using System.Drawing;

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer, Even, Odd }

    public enum GH_SliderGripDisplay { Shape, Numeric, ShapeAndText }

    public class GH_SliderBase
    {
        private decimal _value;

        public RectangleF Bounds { get; set; }
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = 1m;
        public int DecimalPlaces { get; set; } = 3;
        public GH_SliderAccuracy Type { get; set; } = GH_SliderAccuracy.Float;
        public GH_SliderGripDisplay GripDisplay { get; set; } = GH_SliderGripDisplay.Shape;

        public decimal Value
        {
            get => _value;
            set
            {
                var v = Math.Max(Math.Min(value, Math.Max(Minimum, Maximum)), Math.Min(Minimum, Maximum));
                switch (Type)
                {
                    case GH_SliderAccuracy.Integer: v = Math.Round(v); break;
                    case GH_SliderAccuracy.Even: v = 2 * Math.Round(v / 2); break;
                    case GH_SliderAccuracy.Odd: v = 2 * Math.Round((v - 1) / 2) + 1; break;
                    default: v = Math.Round(v, DecimalPlaces); break;
                }
                _value = v;
            }
        }
    }
}
