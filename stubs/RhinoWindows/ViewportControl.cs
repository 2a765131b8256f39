// Stand-in for RhinoWindows' viewport control (Rhino's window toolkit, a CAD host): a WinForms control that holds a
// Rhino viewport; the stand-in's renderer draws nothing into it.
using System.Windows.Forms;
using Rhino.Display;

namespace RhinoWindows.Forms.Controls
{
    public class ViewportControl : Control
    {
        public RhinoViewport Viewport { get; } = new RhinoViewport("Perspective");
    }
}
