// Stand-in for Grasshopper's editor window.
using System.Windows.Forms;

namespace Grasshopper.GUI
{
    public class GH_DocumentEditor : Form { }
}
