/*
 * Custom canvas attributes for the address-from-coordinates component. A double-click on it opens
 * the component's map window. If the owner is some other kind of component, the click falls
 * through to the default handling.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorriNex;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace NorriNex
{
    public class AddressFromCoordinatesAdvancedAttributes : GH_ComponentAttributes
    {
        public AddressFromCoordinatesAdvancedAttributes(IGH_Component component) : base(component) { }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var comp = this.Owner as AddressFromCoordinatesAdvanced;
            if (comp != null)
            {
                comp.ShowMapWindow();
                return GH_ObjectResponse.Handled;
            }
            // Ignore lets Grasshopper process the double-click normally when the owner is not the
            // expected component.
            return GH_ObjectResponse.Ignore;
        }
    }
}
