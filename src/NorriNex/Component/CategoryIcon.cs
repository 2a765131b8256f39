/*
 * Registers the Wizard category's ribbon icon and its one-letter symbol before components load,
 * and then lets loading continue.
 */
using Grasshopper;
using Grasshopper.Kernel;

namespace NorriNex
{
    public class CategoryIcon : GH_AssemblyPriority
    {       
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.ComponentServer.AddCategoryIcon("Wizard", Properties.Resources.wiz);
            Instances.ComponentServer.AddCategorySymbolName("Wizard", 'W');
            return GH_LoadingInstruction.Proceed;
        }
    }
}
