// Stand-in for Grasshopper's slider core: a decimal value kept within its range, rounded to its accuracy.
using System;
using System.Drawing;

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer, Even, Odd }

    public enum GH_SliderGripDisplay { Shape, Numeric, ShapeAndText }

    public class GH_SliderEventArgs : EventArgs
    {
        public GH_SliderEventArgs(decimal value) { Value = value; }

        public decimal Value { get; }
    }

    public class GH_SliderBase
    {
        private decimal _value;

        public delegate void ValueChangedEventHandler(object sender, GH_SliderEventArgs e);

        /// <summary>Raised when the value changes.</summary>
        public event ValueChangedEventHandler ValueChanged;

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
                if (_value == v) return;
                _value = v;
                ValueChanged?.Invoke(this, new GH_SliderEventArgs(v));
            }
        }
    }
}
