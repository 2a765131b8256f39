/*
 * Grasshopper component that takes one geometry plus an optional translation vector, rotation
 * angle in degrees, rotation axis and scale factor, and outputs a transformed copy. SolveInstance
 * reads the inputs and splits meshes from all other geometry. Meshes are duplicated, triangulated
 * and welded first, then passed to ApplyTransformationsToMesh. Anything else is duplicated and
 * passed to ApplyTransformationsToGeo. Both helpers build the same single matrix: scale about the
 * world origin, then rotation about an axis through the origin, then translation.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms.VisualStyles;

namespace NorriNex
{
    public class GeoTransformComponent : GH_Component
    {
        
        public GeoTransformComponent()
          : base("Geometry Transform", "GeoTran",
              "Applies transformations to a geometry (translation, rotation, scaling)",
              "Wizard", "B | Extra")
        {
        }

        // Register the input parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The parameters have empty nicknames, so the canvas shows no short labels on the
            // input grips.
            pManager.AddGeometryParameter("Geometry", "", "Geometry to transform (mesh, surface, curve, etc.)", GH_ParamAccess.item);
            pManager.AddVectorParameter("Translation", "", "Translation vector", GH_ParamAccess.item);
            pManager.AddNumberParameter("RotationAngle", "", "Rotation angle in degrees", GH_ParamAccess.item);
            pManager.AddVectorParameter("RotationAxis", "", "Rotation axis", GH_ParamAccess.item);
            // The default of 1 makes an unconnected Scale input an identity scale.
            pManager.AddNumberParameter("Scale", "", "Scaling factors (uniform or non-uniform)", GH_ParamAccess.item, 1);

            // All five inputs are optional, but SolveInstance returns with no output when the
            // geometry input is empty.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

        }

        // Register the output parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Transformed Geometry", "G", "Transformed geometry", GH_ParamAccess.item);
        }

        // The main method that computes the transformation
        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            // Initialize input variables
            Rhino.Geometry.GeometryBase geo = null;
            // These defaults give an identity transform when every optional input is left
            // unconnected: zero translation, 0° rotation about world Z and scale 1.
            Rhino.Geometry.Vector3d translation = new Vector3d();
            double rotationAngle = 0.0;
            Rhino.Geometry.Vector3d rotationAxis = new Rhino.Geometry.Vector3d(0, 0, 1); // Default to Z-axis
            double scale = 1;

            // Retrieve input data; optional inputs keep their defaults when not supplied
            if (!DA.GetData(0, ref geo)) return;
            // The return values are ignored, so an unconnected input keeps the default set above.
            DA.GetData(1, ref translation);
            DA.GetData(2, ref rotationAngle);
            DA.GetData(3, ref rotationAxis);
            DA.GetData(4, ref scale);

            // Check if the geometry is valid
            if (geo == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid geometry.");
                return;
            }

            // Mesh is checked first because meshes get extra topology preparation before
            // transforming.
            Mesh m = geo as Mesh;
            if (m != null)
            {
                //---meshes need to be treated a little bit differently to avoid deforming them
                m = m.DuplicateMesh();
                // Splitting quads into triangles makes every face planar.
                m.Faces.ConvertQuadsToTriangles();
                // An angle tolerance of π merges coincident vertices across every edge, since no
                // crease angle exceeds π.
                m.Weld(Math.PI);
                ApplyTransformationsToMesh(ref m, translation, rotationAngle, rotationAxis, scale);
                DA.SetData(0, m);
            }
            else
            {
                // Apply transformations
                geo = geo.Duplicate();
                // geo is the copy made on the line above, so the upstream object is not altered.
                ApplyTransformationsToGeo(ref geo, translation, rotationAngle, rotationAxis, scale);
                // Set the output data
                DA.SetData(0, geo);
            }
        }

        private void ApplyTransformationsToMesh( ref Mesh mesh,  Vector3d translation, double rotationAngle, Vector3d rotationAxis, double scale)
        {
            // Create a transformation matrix
            var translationMatrix = Rhino.Geometry.Transform.Translation(translation);
            // Converts degrees to radians, for example 90 × π / 180 = π/2, and rotates about an
            // axis through the world origin rather than through the geometry.
            var rotationMatrix = Rhino.Geometry.Transform.Rotation(rotationAngle * Math.PI / 180, rotationAxis, Rhino.Geometry.Point3d.Origin);
            var scaleMatrix = Rhino.Geometry.Transform.Scale(Rhino.Geometry.Point3d.Origin, scale);

            // Combine transformations (apply them in order)
            var transformation = translationMatrix * rotationMatrix * scaleMatrix;
            // The right-most matrix acts first, so scaling comes first, then rotation, then
            // translation. For example, the point (1,0,0) with scale 2, a 90° turn about Z and
            // translation (0,0,5) goes to (2,0,0), then (0,2,0), then (0,2,5).
            mesh.Transform(transformation);


        }

        private void ApplyTransformationsToGeo(ref Rhino.Geometry.GeometryBase geo, Rhino.Geometry.Vector3d translation, double rotationAngle, Rhino.Geometry.Vector3d rotationAxis, double scale)
        {
            // Create a transformation matrix
            var translationMatrix = Rhino.Geometry.Transform.Translation(translation);
            // This builds the same radian conversion and origin-centred matrices as the mesh
            // helper, so both branches move geometry identically.
            var rotationMatrix = Rhino.Geometry.Transform.Rotation(rotationAngle * Math.PI / 180, rotationAxis, Rhino.Geometry.Point3d.Origin);
            var scaleMatrix = Rhino.Geometry.Transform.Scale(Rhino.Geometry.Point3d.Origin, scale);

            // Combine transformations (apply them in order)
            var transformation = translationMatrix * rotationMatrix * scaleMatrix;

            // Apply the transformation to the geometry
            geo.Transform(transformation);
        }

        // Component Guid
        public override Guid ComponentGuid => new Guid("0F17EE7B-A14A-476D-9333-410A9E7D27A6");

        /// <summary>
        /// Places the component in the second group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        // Component icon
        protected override Bitmap Icon
        {
            get
            {
                // Each read of Icon decodes a new Bitmap from the embedded resource bytes.
                using (var ms = new MemoryStream(Properties.Resources.wtrans))
                {
                    return new Bitmap(ms);
                }
            }
        }
    }
}
