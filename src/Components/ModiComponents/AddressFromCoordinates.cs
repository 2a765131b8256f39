/*
 * Makes a double-click on a Grasshopper component open the map window, but only when the owning
 * component is an AddressFromCoordinatesAdvanced.
 */
using System.Net.Http;
using Grasshopper.Kernel;

namespace NorriNex
{
    /// <summary>
    /// Custom component attributes to handle double-click events on the component
    /// </summary>
    public class AddressFromCoordinatesAttributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        public AddressFromCoordinatesAttributes(IGH_Component component) : base(component) { }

        public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDoubleClick(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            // The pattern match both checks the owner's type and gives access to its map window.
            if (this.Owner is AddressFromCoordinatesAdvanced component)
            {
                component.ShowMapWindow();
                // Returning Handled marks the double-click as consumed by this component.
                return Grasshopper.GUI.Canvas.GH_ObjectResponse.Handled;
            }
            // Any other owner type leaves the double-click unhandled here.
            return Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore;
        }
    }
}
