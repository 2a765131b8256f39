/*
 * Writes a list of meshes, one per animation frame, to a folder as a text OBJ holding the first
 * frame's vertices and faces, plus a gzip-compressed binary file holding every frame's vertex
 * positions. SolveInstance checks the four inputs, then triangulates and welds a copy of each
 * mesh. It confirms every copy has the first one's vertex count, and only when Export is true
 * calls ExportOBJ and then ExportAnimBinaryCompressed. Both writers walk the vertices in the same
 * index order, so frame positions line up with the OBJ vertices by index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class ExportOBJWithAnim : GH_Component
    {
        public ExportOBJWithAnim()
            : base("ExportOBJWithAnim", "ExportAnim", "Exports a base OBJ file and an accompanying ANIM file for animation frames", "Wizard", "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "", "List of meshes for each frame (sorted by frame number)", GH_ParamAccess.list);
            pManager.AddTextParameter("Folder Path", "", "Folder path where the files will be saved", GH_ParamAccess.item);
            pManager.AddTextParameter("Filename", "", "Base filename without extension", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "", "Enable export if true", GH_ParamAccess.item);
            // All inputs are optional, so a missing one reaches SolveInstance and gets the
            // specific error messages below.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "S", "Export status", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Mesh> meshes = new List<Mesh>();
            string folderPath = string.Empty;
            string filename = string.Empty;
            bool exportEnabled = false;

            // Retrieve inputs
            if (!DA.GetDataList(0, meshes) || meshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No meshes provided.");
                return;
            }
            if (!DA.GetData(1, ref folderPath) || string.IsNullOrWhiteSpace(folderPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid folder path.");
                return;
            }
            if (!DA.GetData(2, ref filename) || string.IsNullOrWhiteSpace(filename))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid filename.");
                return;
            }
            // A missing Export value stops here, but Export set to false passes and later yields
            // the "Export skipped." status.
            if (!DA.GetData(3, ref exportEnabled))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Export option not specified.");
                return;
            }
            if (!Directory.Exists(folderPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The specified folder path does not exist.");
                return;
            }

            for (int i = 0; i < meshes.Count; i++)
            {
                // Each mesh is replaced by a copy before it is changed. Triangulating and welding
                // here means the vertex-count check, the OBJ and the ANIM frames all describe the
                // same processed meshes.
                meshes[i] = meshes[i].DuplicateMesh();
                meshes[i].Faces.ConvertQuadsToTriangles();
                // Welds with an angle tolerance of pi radians, the widest possible, so faces
                // meeting along an edge share vertices there instead of keeping separate ones.
                meshes[i].Weld(Math.PI);
            }

            // Ensure all meshes have the same vertex count (assuming consistent topology).
            int vertexCount = meshes[0].Vertices.Count;
            for (int i = 0; i < meshes.Count; i++)
            {
                // Only counts are compared, not connectivity or vertex order. A frame with as many
                // vertices as frame 0 but in a different order still passes.
                if (meshes[i].Vertices.Count != vertexCount)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Mesh at frame {i} has inconsistent vertex count.");
                    return;
                }
            }

            // Build file paths
            string objFilePath = Path.Combine(folderPath, filename + ".obj");
            string animFilePath = Path.Combine(folderPath, filename + ".anim");

            // Export if enabled
            if (exportEnabled)
            {
                // Both files are written only after every check has passed.
                try
                {
                    // Export base frame as OBJ (using first mesh as base)
                    ExportOBJ(objFilePath, meshes[0]);
                    // Export animation frames as ANIM
                    ExportAnimBinaryCompressed(animFilePath, meshes);
                    DA.SetData(0, "Exported OBJ to " + objFilePath + " and ANIM to " + animFilePath);
                }
                catch (Exception ex)
                {
                    // If the ANIM write fails after the OBJ was written, the OBJ stays on disk,
                    // and Status gets no value on this path.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Export failed: " + ex.Message);
                }
            }
            else
            {
                DA.SetData(0, "Export skipped.");
            }
        }

        /// <summary>
        /// The OBJ holds only "v" and "f" lines, with no normals or texture coordinates, written
        /// from the first frame.
        /// </summary>
        private void ExportOBJ(string filePath, Mesh baseMesh)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // Write vertices
                for (int i = 0; i < baseMesh.Vertices.Count; i++)
                {
                    Point3f v = baseMesh.Vertices[i];
                    // InvariantCulture keeps the decimal separator a period whatever the machine's
                    // locale, which OBJ readers expect.
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", v.X, v.Y, v.Z));
                }
                // Write faces
                foreach (MeshFace face in baseMesh.Faces)
                {
                    // One is added to each index because OBJ vertex indices start at 1 while
                    // Rhino's start at 0.
                    if (face.IsQuad)
                        writer.WriteLine($"f {face.A + 1} {face.B + 1} {face.C + 1} {face.D + 1}");
                    else
                        writer.WriteLine($"f {face.A + 1} {face.B + 1} {face.C + 1}");
                }
            }
        }

        /// <summary>
        /// The stream is a gzip-wrapped sequence of little-endian 32-bit values: four header ints,
        /// then per frame, per vertex, the X, Y and Z floats.
        /// </summary>
        private void ExportAnimBinaryCompressed(string filePath, List<Mesh> meshes)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(fs, System.IO.Compression.CompressionLevel.Optimal))
            using (BinaryWriter writer = new BinaryWriter(gzip))
            {
                int frameCount = meshes.Count;
                // All frames use frame 0's count; SolveInstance has already rejected any list
                // where the counts differ.
                int vertexCount = meshes[0].Vertices.Count;
                // Write header: magic number, version, frame count, vertex count
                writer.Write(0x414E494D); // "ANIM"
                writer.Write(1);         // version 1
                // For 10 frames of 500 vertices the uncompressed size is 16 header bytes plus 10 ×
                // 500 × 12 = 60,000 bytes.
                writer.Write(frameCount);
                writer.Write(vertexCount);

                // Write vertex data for each frame
                for (int frame = 0; frame < frameCount; frame++)
                {
                    Mesh mesh = meshes[frame];
                    for (int i = 0; i < vertexCount; i++)
                    {
                        Point3f v = mesh.Vertices[i];
                        writer.Write((float)v.X);
                        writer.Write((float)v.Y);
                        writer.Write((float)v.Z);
                    }
                }
            }
        }

        public override Guid ComponentGuid =>new Guid("795136FB-2529-4266-89D9-CF47AD05B96F");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon
        {
            get
            {
                using (var ms = new System.IO.MemoryStream(Properties.Resources.w_count))
                {
                    return new Bitmap(ms);
                }
            }
        }

    }
}
