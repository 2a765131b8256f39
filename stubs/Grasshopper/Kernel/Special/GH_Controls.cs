// Stand-in for Grasshopper's built-in control objects: number slider, boolean toggle, button and colour swatch.
using System;
using System.Drawing;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
    public class GH_NumberSlider : GH_Param<GH_Number>
    {
        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item) { NickName = ""; }

        public override Guid ComponentGuid => new Guid("57da07bd-ecab-415d-9d86-af36d7073abc");
        public GH_SliderBase Slider { get; } = new GH_SliderBase();
        public decimal CurrentValue => Slider.Value;

        public bool SetSliderValue(decimal value)
        {
            var old = Slider.Value;
            Slider.Value = value;
            if (old == Slider.Value) return false;
            ExpireSolution(false);
            return true;
        }

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Number((double)Slider.Value), new Data.GH_Path(0));
    }

    public class GH_BooleanToggle : GH_Param<GH_Boolean>
    {
        public GH_BooleanToggle() : base("Boolean Toggle", "Toggle", "Boolean (true/false) toggle", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("2e78987b-9dfb-42a2-8b76-3923ac8bd91a");
        public bool Value { get; set; }

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Boolean(Value), new Data.GH_Path(0));
    }

    public class GH_ButtonObject : GH_Param<GH_Boolean>
    {
        public GH_ButtonObject() : base("Button", "Button", "Button object with two values", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("a8b97322-2d53-47cd-905e-b932c3ccd74e");
        public bool ButtonDown { get; set; }

        /// <summary>
        /// This stub always sends the ButtonDown flag as a single boolean. Grasshopper's button can
        /// be set to send other values for its up and down states.
        /// </summary>
        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Boolean(ButtonDown), new Data.GH_Path(0));
    }

    public class GH_ColourSwatch : GH_Param<GH_Colour>
    {
        public GH_ColourSwatch() : base("Colour Swatch", "Swatch", "Colour (palette) swatch", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("9c53bac0-ba66-40bd-8154-ce9829b9db1a");
        public Color SwatchColour { get; set; } = Color.Black;

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Colour(SwatchColour), new Data.GH_Path(0));
    }
}
