// Stand-in for RhinoCommon's display pipeline (Rhino's renderer): it accepts every draw call and draws nothing.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        /// <summary>
        /// The Viewport here is a new fixed viewport named Perspective, whereas in RhinoCommon it
        /// is the viewport the pipeline is drawing.
        /// </summary>
        public RhinoViewport Viewport { get; } = new RhinoViewport("Perspective");
        /// <summary>
        /// This is fixed at true here, while RhinoCommon reports whether the pipeline can actually
        /// draw shaded geometry.
        /// </summary>
        public bool SupportsShading => true;
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawCircle(Circle circle, Color color, int thickness) { }
        public void DrawLine(Line line, Color color) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawPoint(Point3d point, Color color) { }
        public void DrawPoint(Point3d point, PointStyle style, Color strokeColor, Color fillColor, float radius, float strokeWidth, float secondarySize, float rotationRadians, bool diameterIsInPixels, bool autoScaleForDpi) { }
        public void DrawSprite(DisplayBitmap bitmap, Point3d worldLocation, float size, bool sizeInWorld) { }
        public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) { }
        public void DrawAnnotation(AnnotationBase annotation, Color color) { }
        public void AddClippingPlane(Point3d point, Vector3d normal) { }
        public void DrawText(TextEntity text, Color color) { }
        public void DrawDot(Point3d worldPosition, string text) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshFalseColors(Mesh mesh) { }
        public void DrawPointCloud(PointCloud cloud, float size) { }
        public void DrawPointCloud(PointCloud cloud, float size, Color color) { }
    }

    public enum PointStyle { Simple, ControlPoint, ActivePoint, X, Circle, Square, Triangle }

    /// <summary>A bitmap handed to the display; it keeps the image and its size.</summary>
    public class DisplayBitmap
    {
        public DisplayBitmap(Bitmap bitmap) { Bitmap = bitmap; Size = bitmap.Size; }
        public Bitmap Bitmap { get; }
        public Size Size { get; }
    }

    public class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
        public DisplayMaterial(Rhino.DocObjects.Material material) { Diffuse = material.DiffuseColor; Material = material; }
        public Rhino.DocObjects.Material Material { get; }

        public DisplayMaterial(Color diffuse, Color specular, Color ambient, Color emission, double shine, double transparency)
        {
            Diffuse = diffuse;
            Specular = specular;
            Ambient = ambient;
            Emission = emission;
            Shine = shine;
            Transparency = transparency;
        }

        public Color Diffuse { get; set; } = Color.White;
        public Color Specular { get; set; } = Color.White;
        public Color Ambient { get; set; } = Color.Black;
        public Color Emission { get; set; } = Color.Black;
        public double Shine { get; set; }
        public double Transparency { get; set; }
    }
}
