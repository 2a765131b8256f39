// Stand-in for Grasshopper's canvas interactions: the freehand sketch that draws a markup with the mouse.
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace Grasshopper.GUI.Canvas.Interaction
{
    public interface IGH_MouseInteraction
    {
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    /// <summary>Dragging draws a stroke; releasing adds it to the canvas document as a markup and ends the interaction.</summary>
    public class GH_SketchInteraction : IGH_MouseInteraction
    {
        private readonly GH_Canvas _canvas;
        private Polyline _stroke;

        public GH_SketchInteraction(GH_Canvas canvas) { _canvas = canvas; }

        private static Point3d At(GH_CanvasMouseEvent e) => new Point3d(e.CanvasLocation.X, e.CanvasLocation.Y, 0);

        public GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left) _stroke = new Polyline { At(e) };
            return GH_ObjectResponse.Capture;
        }

        public GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_stroke != null && e.Button == MouseButtons.Left) _stroke.Add(At(e));
            return GH_ObjectResponse.Handled;
        }

        public GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_stroke != null)
            {
                _stroke.Add(At(e));
                var markup = new GH_Markup();
                markup.Marks.Add(_stroke);
                _canvas.Document?.AddObject(markup, false);
                _stroke = null;
            }
            _canvas.ActiveInteraction = null;
            return GH_ObjectResponse.Release;
        }
    }
}
