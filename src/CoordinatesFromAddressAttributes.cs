/*
 * Component attributes that turn a double-click on the owning component into a call to its
 * ShowMapWindow, but only when that owner is an AddressFromCoordinatesAdvanced.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace NorriNex
{
    public class CoordinatesFromAddressAttributes : GH_ComponentAttributes
    {
        public CoordinatesFromAddressAttributes(Grasshopper.Kernel.IGH_Component component) : base(component)
        {
        }
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var comp = Owner as AddressFromCoordinatesAdvanced;
            if (comp != null)
            {
                comp.ShowMapWindow();
                return GH_ObjectResponse.Handled;
            }
            // Any other owner gets Ignore, which leaves the double-click to Grasshopper's default
            // handling.
            return GH_ObjectResponse.Ignore;
        }
    }
}
