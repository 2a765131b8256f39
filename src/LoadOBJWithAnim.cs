/*
 * Builds an animated mesh for Grasshopper by pairing an OBJ mesh with a .anim file of per-frame
 * vertex positions stored next to it. SolveInstance checks the path, derives the .anim path from
 * it, reads every frame through the gzip-compressed binary reader and falls back to frame 0 for an
 * out-of-range index. Only when Load is true does it parse the OBJ, copy it and overwrite its
 * vertex positions with the chosen frame. Frame points are matched to mesh vertices by index, so
 * the OBJ vertex order must match the order the frame data was written in. Every loader reports
 * errors as runtime warnings and returns whatever it had gathered instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Globalization;

namespace NorriNex
{
    public class LoadOBJWithAnim : GH_Component
    {
        /// <summary>
        /// Registers the component under the "Wizard" tab in the "B | Extra" panel.
        /// </summary>
        public LoadOBJWithAnim()
          : base("LoadOBJWithAnim", "LoadAnim",
              "Loads OBJ and ANIM files for animation playback",
              "Wizard", "B | Extra")
        {
        }

        /// <summary>
        /// All three inputs are marked optional, but SolveInstance returns early when one yields no
        /// data, so an unset path or frame leaves the output empty.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("OBJ Path", "", "Load obj file", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Frame", "", "Frame index (0 for base mesh)", GH_ParamAccess.item);
            // Load defaults to false, so no mesh is produced until it is switched on.
            pManager.AddBooleanParameter("Load", "", "Enable or disable loading the mesh", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // A single item, left empty whenever loading is off or any check fails.
            pManager.AddMeshParameter("Animated Mesh", "A", "Animated mesh for the specified frame", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare variables for the input parameters
            string objPath = string.Empty;
            // Frame has no default value, so if it is unconnected GetData fails and the solve
            // stops before this value is used.
            int frameIndex = 0;
            bool loadMesh = false;

            // Get the input values from Grasshopper
            if (!DA.GetData(0, ref objPath)) return;
            if (!DA.GetData(1, ref frameIndex)) return;
            if (!DA.GetData(2, ref loadMesh)) return;

            if (!DA.GetData(0, ref objPath)) return;
            if (!DA.GetData(1, ref frameIndex)) return;

            // Validate the OBJ file path
            if (Path.GetExtension(objPath).ToLower() != ".obj")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The input file must have the .obj extension.");
                return;
            }

            // Derive the ANIM file path
            string directory = Path.GetDirectoryName(objPath);
            string fileName = Path.GetFileNameWithoutExtension(objPath);
            // The .anim file must share the OBJ's folder and base name, for example
            // models/walk.obj pairs with models/walk.anim.
            string animPath = Path.Combine(directory, fileName + ".anim");

            if (!File.Exists(animPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"ANIM file not found: {animPath}");
                return;
            }

            // Load animation frames
            var animFrames = LoadAnimBinaryCompressed(animPath);
            // The animation is read and decoded on every solve, even with Load off. The loader
            // returns an empty list rather than null on error, and a failure partway through keeps
            // the frames already completed, so Count can be above zero but below the declared
            // total.
            if (animFrames == null || animFrames.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to parse ANIM file.");
                return;
            }

            // Validate frame index
            if (frameIndex < 0 || frameIndex >= animFrames.Count)
            {
                // For example, frame 12 with 10 stored frames (indices 0 to 9) falls back to index
                // 0, the first stored frame, instead of failing.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Frame index out of range. Using frame 0.");
                frameIndex = 0;
            }


            // The OBJ is parsed only on this branch, so while loading is off only the .anim is
            // read.
            if(loadMesh)
            {
                // Load OBJ mesh
                var baseMesh = LoadObjMesh(objPath);
                if (baseMesh == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to load OBJ file.");
                    return;
                }


                // Update mesh vertices with animation frame
                var animatedMesh = UpdateMeshVertices(baseMesh, animFrames[frameIndex]);
                // Normals are rebuilt because moving vertices leaves the base pose's normals in
                // place, and UnifyNormals then gives neighbouring faces a consistent orientation.
                // The null-conditional calls are needed because UpdateMeshVertices returns null
                // when the frame has more points than the mesh has vertices.
                animatedMesh?.RebuildNormals();
                animatedMesh?.UnifyNormals();
                if (animatedMesh == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to update mesh vertices.");
                    return;
                }

                // Set the output
                DA.SetData(0, animatedMesh);
            }
            
        }

        /// <summary>
        /// Parses a plain-text animation: header lines "frames: N" and "vertices_per_frame: M" in
        /// any order, then blocks that start with a line beginning "frame " followed by "v x y z"
        /// lines. Validation errors are thrown and caught below, so the caller gets a warning plus
        /// whatever frames were collected.
        /// </summary>
        private List<List<Point3d>> LoadAnim(string path)
        {
            var animationData = new List<List<Point3d>>();

            try
            {
                using (var reader = new StreamReader(path))
                {
                    string line;
                    int totalFrames = 0;
                    int verticesPerFrame = 0;

                    // Parse header manually since we're not using XML
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("frames:"))
                        {
                            // Substring(7) skips the seven characters of "frames:"; the 19 below
                            // skips "vertices_per_frame:".
                            totalFrames = int.Parse(line.Substring(7).Trim());
                        }
                        else if (line.StartsWith("vertices_per_frame:"))
                        {
                            verticesPerFrame = int.Parse(line.Substring(19).Trim());
                        }
                        else if (line.StartsWith("frame "))
                        {
                            // The loop exits with line still holding the first frame marker, so
                            // the second loop starts on it rather than reading past it.
                            break; // Start of frame data
                        }
                    }

                    // Both header values are required; a file with no header lines leaves them at
                    // 0 and fails here.
                    if (totalFrames <= 0 || verticesPerFrame <= 0)
                        throw new FormatException("Invalid .anim file header.");

                    // Parse frame data
                    List<Point3d> currentFrame = new List<Point3d>();
                    while (line != null)
                    {
                        // Each marker closes the frame before it. A frame with no vertex lines is
                        // never stored, so it shows up later as a frame-count mismatch.
                        if (line.StartsWith("frame "))
                        {
                            // Save the previous frame data
                            if (currentFrame.Count > 0)
                            {
                                animationData.Add(currentFrame);
                                currentFrame = new List<Point3d>();
                            }
                        }
                        else if (line.StartsWith("v "))
                        {
                            // Parse vertex data
                            string[] values = line.Substring(2).Split(' ');
                            // The split keeps empty entries, so the values must be separated by
                            // single spaces; "v 1  2 3" gives four parts and throws.
                            if (values.Length != 3)
                                throw new FormatException("Invalid vertex format in .anim file.");

                            // InvariantCulture makes '.' the decimal separator whatever the system
                            // locale is.
                            double x = double.Parse(values[0], CultureInfo.InvariantCulture);
                            double y = double.Parse(values[1], CultureInfo.InvariantCulture);
                            double z = double.Parse(values[2], CultureInfo.InvariantCulture);

                            currentFrame.Add(new Point3d(x, y, z));
                        }

                        line = reader.ReadLine();
                    }

                    // Add the last frame
                    if (currentFrame.Count > 0)
                        animationData.Add(currentFrame);

                    // Validate data
                    if (animationData.Count != totalFrames)
                        throw new FormatException("Mismatch between declared and actual frame count.");

                    // Every frame must have exactly the declared vertex count, which keeps
                    // index-based matching against the mesh consistent.
                    foreach (var frame in animationData)
                    {
                        if (frame.Count != verticesPerFrame)
                            throw new FormatException("Mismatch in vertex count per frame.");
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error parsing ANIM file: " + ex.Message);
            }

            return animationData;
        }

        /// <summary>
        /// Reads an uncompressed binary animation. The layout is four little-endian int32 values
        /// (format identifier, version, frame count, vertices per frame) followed by three float32
        /// values per vertex. For example, 2 frames of 100 vertices take 16 + 2 × 100 × 12 = 2416
        /// bytes. A file that ends early throws and is caught, and only fully read frames are kept.
        /// </summary>
        private List<List<Point3d>> LoadAnimBinary(string path)
        {
            var animationData = new List<List<Point3d>>();

            try
            {
                using (var reader = new BinaryReader(File.Open(path, FileMode.Open)))
                {
                    // Check file format identifier
                    int formatId = reader.ReadInt32();
                    if (formatId != 0x414E494D) // "ANIM"
                    {
                        throw new FormatException("Invalid animation file format.");
                    }

                    // Only version 1 is accepted; any other value is reported through the catch
                    // below.
                    int version = reader.ReadInt32();
                    if (version != 1)
                    {
                        throw new FormatException($"Unsupported animation file version: {version}");
                    }

                    int totalFrames = reader.ReadInt32();
                    int verticesPerFrame = reader.ReadInt32();

                    // Read frames
                    for (int i = 0; i < totalFrames; i++)
                    {
                        var currentFrame = new List<Point3d>();

                        // Read vertices for this frame
                        for (int v = 0; v < verticesPerFrame; v++)
                        {
                            // Coordinates are stored as float32 and widened to double in Point3d,
                            // so they carry single precision only.
                            float x = reader.ReadSingle();
                            float y = reader.ReadSingle();
                            float z = reader.ReadSingle();

                            currentFrame.Add(new Point3d(x, y, z));
                        }

                        animationData.Add(currentFrame);
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error parsing binary ANIM file: " + ex.Message);
            }

            return animationData;
        }

        /// <summary>
        /// Uses the same layout as LoadAnimBinary, but the whole stream is gzip-compressed; this is
        /// the reader SolveInstance uses. The nested using blocks dispose the reader, the
        /// decompression stream and the file stream in reverse order.
        /// </summary>
        private List<List<Point3d>> LoadAnimBinaryCompressed(string path)
        {
            var animationData = new List<List<Point3d>>();

            try
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                using (BinaryReader reader = new BinaryReader(gzipStream))
                {
                    // Check file format identifier
                    int formatId = reader.ReadInt32();
                    // The identifier is checked after decompression, so a file that is not gzip
                    // data fails inside the decompressor and lands in the catch instead.
                    if (formatId != 0x414E494D) // "ANIM"
                    {
                        throw new FormatException("Invalid compressed animation file format.");
                    }

                    int version = reader.ReadInt32();
                    if (version != 1)
                    {
                        throw new FormatException($"Unsupported compressed animation file version: {version}");
                    }

                    int totalFrames = reader.ReadInt32();
                    int verticesPerFrame = reader.ReadInt32();

                    // Read frames
                    for (int i = 0; i < totalFrames; i++)
                    {
                        var currentFrame = new List<Point3d>();

                        // Read vertices for this frame
                        for (int v = 0; v < verticesPerFrame; v++)
                        {
                            float x = reader.ReadSingle();
                            float y = reader.ReadSingle();
                            float z = reader.ReadSingle();

                            currentFrame.Add(new Point3d(x, y, z));
                        }

                        // A frame is added only after all its vertices are read, so a truncated
                        // stream never leaves a partial frame in the result.
                        animationData.Add(currentFrame);
                    }
                }
            }
            catch (Exception ex)
            {
                // Returns the frames gathered before the error; the caller decides whether that
                // count is usable.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Error parsing compressed binary ANIM file: " + ex.Message);
            }

            return animationData;
        }

        /// <summary>
        /// Copies the base mesh so the caller's mesh is left unchanged, then moves vertices by
        /// index. A frame with fewer points is allowed: with 120 mesh vertices and 100 points,
        /// vertices 0 to 99 move and 100 to 119 keep their base positions. More points than
        /// vertices returns null after a warning.
        /// </summary>
        private Mesh UpdateMeshVertices(Mesh baseMesh, List<Point3d> newVertices)
        {
            if (baseMesh.Vertices.Count < newVertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "New vertices exceed base mesh vertex count.");
                return null;
            }

            // Clone the base mesh
            Mesh updatedMesh = baseMesh.DuplicateMesh();

            // Update vertices
            for (int i = 0; i < Math.Min(baseMesh.Vertices.Count, newVertices.Count); i++)
            {
                // Points are written by position only; faces, which refer to vertices by index,
                // carry the new shape without changes.
                updatedMesh.Vertices.SetVertex(i, newVertices[i]);
            }

            return updatedMesh;
        }

        /// <summary>
        /// Reads only "v " and "f " lines and ignores texture, normal and other records. Vertices
        /// and faces are collected first and added to the mesh only after the whole file has been
        /// read, so a parse error reports a warning and returns an empty mesh.
        /// </summary>
        private Mesh LoadObjMesh(string filePath)
        {
            Mesh mesh = new Mesh();
            List<Point3d> vertices = new List<Point3d>();
            List<int[]> faces = new List<int[]>();

            try
            {
                // Read the OBJ file
                using (var reader = new StreamReader(filePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Blank lines are skipped so that StartsWith checks only see content.
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        // Parse vertices
                        if (line.StartsWith("v "))
                        {
                            // RemoveEmptyEntries accepts repeated spaces here, unlike the text
                            // .anim reader.
                            string[] parts = line.Substring(2).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            // Vertex lines with a fourth component are skipped, which shifts the
                            // index of every later vertex.
                            if (parts.Length == 3)
                            {
                                double x = double.Parse(parts[0], CultureInfo.InvariantCulture);
                                double y = double.Parse(parts[1], CultureInfo.InvariantCulture);
                                double z = double.Parse(parts[2], CultureInfo.InvariantCulture);
                                vertices.Add(new Point3d(x, y, z));
                            }
                        }
                        // Parse faces
                        else if (line.StartsWith("f "))
                        {
                            string[] parts = line.Substring(2).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            int[] faceIndices = new int[parts.Length];
                            for (int i = 0; i < parts.Length; i++)
                            {
                                // Only the position index before the first '/' is used, so "f
                                // 1/1/1 2/2/2 3/3/3" gives the 0-based corners 0, 1, 2.
                                faceIndices[i] = int.Parse(parts[i].Split('/')[0]) - 1; // OBJ indices are 1-based
                            }
                            faces.Add(faceIndices);
                        }
                    }

                    // Add vertices to the mesh
                    foreach (var vertex in vertices)
                    {
                        mesh.Vertices.Add(vertex);
                    }

                    // Add faces to the mesh
                    foreach (var face in faces)
                    {
                        // Faces with more than four corners are dropped without a warning.
                        if (face.Length == 3) // Triangle
                        {
                            mesh.Faces.AddFace(face[0], face[1], face[2]);
                        }
                        else if (face.Length == 4) // Quad
                        {
                            mesh.Faces.AddFace(face[0], face[1], face[2], face[3]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error loading OBJ file: " + ex.Message);
            }

            return mesh;
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this GUID to identify the component in saved definitions, so
            // changing it breaks existing files that use it.
            get { return new Guid("F3742585-664F-4530-8834-78ECE4E3C284"); }
        }

        /// <summary>
        /// Hidden exposure keeps the component off the ribbon panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The bitmap is decoded from the w_count resource bytes each time the icon is
                // requested.
                using (var ms = new System.IO.MemoryStream(Properties.Resources.w_count))
                {
                    return new System.Drawing.Bitmap(ms);
                }
            }
        }
    }
}
