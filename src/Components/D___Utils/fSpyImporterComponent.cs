/*
 * Reads a camera calibration from either a plain JSON file or a binary project file, then applies
 * that camera to a Rhino viewport. The binary file has a header holding a marker, a version and
 * the byte lengths of a JSON segment and an image segment. SolveInstance does all the work in one
 * pass. It gathers the inputs, parses the JSON into camera values and turns the 4x4 row matrix
 * into a Rhino Transform and a camera plane. It then writes any embedded image to the temp folder
 * and drives the named viewport, or the active one if that name is not found. Nothing happens
 * until Run is true and the path points to an existing file, and any exception becomes a single
 * warning with no outputs set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorriNex
{
    public class fSpyImporterComponent : GH_Component
    {
        public fSpyImporterComponent()
          : base("fSpy Importer", "fSpyImport",
              "Imports an .fspy file using direct JSON parsing like your Python approach.",
              "Wizard", "D | Utils")
        {
        }
        /// <summary>
        /// SolveInstance reads these inputs by their full names, so renaming one here means
        /// renaming the matching GetData call too.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Path has no default, so an unset path makes SolveInstance return before doing
            // anything.
            pManager.AddTextParameter("fSpy File Path", "Path", "File path for the .fspy project file.", GH_ParamAccess.item);
            pManager.AddTextParameter("View Name", "View", "Name of the Rhino viewport to control.", GH_ParamAccess.item, "Perspective");
            pManager.AddBooleanParameter("Set Background", "BG", "Set the background image in viewport.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Set CPlane", "CPlane", "Set construction plane to fSpy ground.", GH_ParamAccess.item, true);
            // A value above zero is used as it is; zero or a negative value makes SolveInstance
            // derive the lens from the horizontal FOV.
            pManager.AddNumberParameter("Lens Length", "Lens", "Camera lens length in mm (if 0, calculate from fSpy FOV).", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Show Image", "Img", "Show image.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Show Camera", "Cam", "Show camera icon in viewport.", GH_ParamAccess.item, true);
            // Defaults to false, so the component parses nothing and changes no viewport until it
            // is switched on.
            pManager.AddBooleanParameter("Run", "Run", "Execute the import.", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// SolveInstance sets these outputs by name, so each name here must match its SetData
        /// string exactly.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Camera Plane", "CamPlane", "Camera plane (location and orientation).", GH_ParamAccess.item);
            pManager.AddNumberParameter("Lens Length", "Lens", "Camera lens length in mm.", GH_ParamAccess.item);
            pManager.AddNumberParameter("FOV Horizontal", "HFOV", "Horizontal FOV in radians.", GH_ParamAccess.item);
            pManager.AddNumberParameter("FOV Vertical", "VFOV", "Vertical FOV in radians.", GH_ParamAccess.item);
            pManager.AddPointParameter("Principal Point", "PP", "Principal point coordinates.", GH_ParamAccess.item);
            // Empty when the source is a .json file or the project has no image segment.
            pManager.AddTextParameter("Image Path", "ImgPath", "Temporary image file path.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Ground Plane", "Ground", "Ground construction plane.", GH_ParamAccess.item);
            // Carries the Rhino Transform built from the JSON rows, not a plane.
            pManager.AddGenericParameter("Camera Transform", "CamXForm", "Camera transform matrix.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Vanishing Points", "VP", "Vanishing points from fSpy.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Relative Focal Length", "RelFL", "Relative focal length from fSpy.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string fspyPath = string.Empty;
            string viewName = string.Empty;
            bool setBackground = true;
            bool setCPlane = true;
            double lensLength = 0.0;
            bool showImage = true;
            bool showCamera = true;
            bool run = false;

            // Only the first five inputs and Run stop the solve when missing; Show Image and Show
            // Camera keep their default of true if their GetData fails.
            if (!DA.GetData("fSpy File Path", ref fspyPath)) return;
            if (!DA.GetData("View Name", ref viewName)) return;
            if (!DA.GetData("Set Background", ref setBackground)) return;
            if (!DA.GetData("Set CPlane", ref setCPlane)) return;
            if (!DA.GetData("Lens Length", ref lensLength)) return;
            DA.GetData("Show Image", ref showImage);
            DA.GetData("Show Camera", ref showCamera);
            if (!DA.GetData("Run", ref run)) return;

            // A missing or nonexistent path ends the solve silently, with no warning and no
            // outputs.
            if (!run || string.IsNullOrEmpty(fspyPath) || !File.Exists(fspyPath))
                return;

            try
            {
                // Parse fSpy file directly
                JObject fspyData;
                // Stays null for .json input, so no temp image is written and no wallpaper is set
                // in that case.
                byte[] imageData = null;

                // Check if it's a JSON file (for testing) or binary fSpy file
                if (Path.GetExtension(fspyPath).ToLower() == ".json")
                {
                    // Direct JSON file for testing
                    string jsonText = File.ReadAllText(fspyPath);
                    fspyData = JObject.Parse(jsonText);
                }
                else
                {
                    // Binary fSpy file
                    using (var fileStream = new FileStream(fspyPath, FileMode.Open, FileAccess.Read))
                    using (var reader = new BinaryReader(fileStream))
                    {
                        // Check magic number
                        uint magic = reader.ReadUInt32();
                        // A header that fails this check throws, and the catch at the end reports
                        // it as a warning.
                        if (magic != 0x79707366) // 'fspy' in little endian
                        {
                            throw new Exception("Not a valid fSpy project file");
                        }

                        uint version = reader.ReadUInt32();
                        // The header is four 32-bit values, so these reads end exactly at byte 16,
                        // where the JSON segment starts.
                        uint segment1Length = reader.ReadUInt32();
                        uint segment2Length = reader.ReadUInt32();

                        // Skip to JSON data (starts at byte 16)
                        reader.BaseStream.Seek(16, SeekOrigin.Begin);
                        // ReadBytes returns fewer bytes than asked if the file ends early, so a
                        // truncated file surfaces as a JSON parse error rather than an I/O error.
                        byte[] jsonBytes = reader.ReadBytes((int)segment1Length);
                        string jsonText = Encoding.UTF8.GetString(jsonBytes);

                        // Parse JSON
                        fspyData = JObject.Parse(jsonText);

                        // Get image data if available
                        if (segment2Length > 0)
                        {
                            // The image segment follows the JSON directly, so this read relies on
                            // the stream still sitting right after the JSON bytes.
                            imageData = reader.ReadBytes((int)segment2Length);
                        }
                    }
                }

                // Parse camera parameters and vanishing points
                var cameraParams = fspyData["cameraParameters"];
                // This exception and the ones below all land in the catch, and their text becomes
                // the warning.
                if (cameraParams == null)
                {
                    throw new Exception("No camera parameters found in fSpy data");
                }

                // Extract transformation matrix
                var transformRows = cameraParams["cameraTransform"]?["rows"]?.ToObject<double[][]>();
                // The null-conditional chain yields null if either cameraTransform or its rows is
                // absent, and both cases give the same error.
                if (transformRows == null)
                {
                    throw new Exception("No camera transform found in fSpy data");
                }

                // Extract other camera parameters
                int imageWidth = cameraParams["imageWidth"]?.ToObject<int>() ?? 0;
                // Missing values fall back to zero; width and height feed only the final message.
                int imageHeight = cameraParams["imageHeight"]?.ToObject<int>() ?? 0;
                double hFOV = cameraParams["horizontalFieldOfView"]?.ToObject<double>() ?? 0;
                double vFOV = cameraParams["verticalFieldOfView"]?.ToObject<double>() ?? 0;

                // principalPoint is read as an object with x and y, and each defaults to zero when
                // absent.
                var principalPointData = cameraParams["principalPoint"];
                double principalX = principalPointData?["x"]?.ToObject<double>() ?? 0;
                double principalY = principalPointData?["y"]?.ToObject<double>() ?? 0;

                // Passed through to its output unchanged and not used in any calculation.
                double relativeFocalLength = cameraParams["relativeFocalLength"]?.ToObject<double>() ?? 0.0;

                // Extract vanishing points
                var vanishingPointsData = cameraParams["vanishingPoints"] as JArray;


                // Calculate lens length: use fSpy calculation if user input is 0
                double finalLensLength;
                // Example with no override: an hFOV of pi/2 (90°) gives tan(pi/4) = 1, so the lens
                // is 36 / 2 = 18 mm; a 40° FOV gives 36 / (2 × 0.364) ≈ 49.5 mm.
                if (lensLength > 0)
                {
                    // User input overrides calculation
                    finalLensLength = lensLength;
                }
                else
                {
                    // Calculate from fSpy FOV with 36mm film width
                    finalLensLength = 36.0 / (2.0 * Math.Tan(hFOV / 2.0));
                }

                // Convert transformation matrix from rows
                Transform cameraTransform = new Transform();
                // JSON rows map straight onto Rhino's [row, column] indexer, and all 16 cells are
                // overwritten; a matrix smaller than 4x4 throws here and ends in the catch.
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        cameraTransform[i, j] = transformRows[i][j];
                    }
                }
            
                // Apply transform to world origin for camera position
                Plane cameraPlane = Plane.WorldXY;
                // Transforming WorldXY moves its origin to the matrix translation and rotates its
                // axes, giving camera position and orientation in one step.
                cameraPlane.Transform(cameraTransform);

                // Extract location and orientation vectors
                Point3d cameraLocation = cameraPlane.Origin;
                // The target built from this direction sits one model unit ahead of the camera;
                // only its direction matters to the viewport.
                Vector3d cameraZ = -cameraPlane.ZAxis;  // Camera looks down -Z

                // Camera target = camera position + viewing direction
                Point3d cameraTarget = cameraLocation + cameraZ;  

                // The plane's Y axis becomes the viewport's up vector.
                Vector3d cameraY = cameraPlane.YAxis;

                // Convert principal point from fSpy coordinates to Rhino construction plane
                Plane constructionPlane = Plane.WorldXY;
                // The principal point's x and y are used directly as model coordinates, so the
                // ground plane is WorldXY shifted to that spot with unchanged axes.
                constructionPlane.Origin = new Point3d(principalX, principalY, 0);

                // Collect vanishing points
                List<Point3d> vanishingPointsList = new List<Point3d>();
                // The as-cast gives null when vanishingPoints is absent or not an array, leaving
                // the list empty; otherwise each entry becomes a point on z = 0, with a missing x
                // or y taken as zero.
                if (vanishingPointsData != null)
                {
                    foreach (JToken vp in vanishingPointsData)
                    {
                        double vpX = vp["x"]?.ToObject<double>() ?? 0;
                        double vpY = vp["y"]?.ToObject<double>() ?? 0;
                        vanishingPointsList.Add(new Point3d(vpX, vpY, 0));
                        
                    }
                }

                // Save the image temporarily
                string imagePath = "";

                if (imageData != null)
                {
                    string tempDir = Path.GetTempPath();
                    string baseName = Path.GetFileNameWithoutExtension(fspyPath);
                    // The name depends only on the project's base name, so re-running the same
                    // project overwrites the same temp file; the .png extension is used whatever
                    // the image bytes are.
                    imagePath = Path.Combine(tempDir, $"fspy_temp_{baseName}.png");
                    File.WriteAllBytes(imagePath, imageData);
                }

                // Move camera
                RhinoView targetView = RhinoDoc.ActiveDoc?.Views.Find(viewName, false);
                // compareCase false matches the view name regardless of letter case; a null active
                // document also sends control to the fallback branch.
                if (targetView != null)
                {
                    RhinoViewport viewport = targetView.ActiveViewport;
                    // Rhino takes the target first and the camera location second.
                    viewport.SetCameraLocations(cameraTarget, cameraLocation);

                    viewport.CameraUp = cameraY;
                    // A symmetric frustum is requested, and the lens is applied here and then
                    // again through Camera35mmLensLength.
                    viewport.ChangeToPerspectiveProjection(true, finalLensLength);
                    viewport.Camera35mmLensLength = finalLensLength;

                    // Set background image
                    if (setBackground && !string.IsNullOrEmpty(imagePath))
                    {
                        // Not grayscale, and hidden when Show Image is false.
                        viewport.SetWallpaper(imagePath, false, showImage);
                    }

                    // Set construction plane
                    if (setCPlane)
                    {
                        viewport.SetConstructionPlane(constructionPlane);
                    }

                    // Control camera icon visibility
                     var views = RhinoDoc.ActiveDoc?.Views;
                        if (views != null)
                        {
                            if (showCamera)
                            {
                                // Passing a view shows its camera icon, while passing null turns
                                // the icon off.
                                views.EnableCameraIcon(targetView);
                            }
                            else
                            {
                                views.EnableCameraIcon(null);
                            }
                        }

                        // Redraw makes the camera, wallpaper and plane changes show without
                        // waiting for another refresh.
                        targetView.Redraw();
                }
                else
                {
                    // Fallback: use active view
                    RhinoViewport viewport = RhinoDoc.ActiveDoc?.Views.ActiveView?.ActiveViewport;
                    // With no active document or view, all viewport work is skipped, but the
                    // remark below is still added.
                    if (viewport != null)
                    {

                  
                            viewport.SetCameraLocations(cameraTarget, cameraLocation);
                            viewport.CameraUp = cameraY;
                            viewport.ChangeToPerspectiveProjection(true, finalLensLength);
                            viewport.Camera35mmLensLength = finalLensLength;

                        if (setBackground && !string.IsNullOrEmpty(imagePath))
                        {
                            // This overload shows the wallpaper in grayscale and takes no Show
                            // Image flag.
                            viewport.SetWallpaper(imagePath, true);
                        }

                        if (setCPlane)
                        {
                            viewport.SetConstructionPlane(constructionPlane);
                        }

                        // Control camera icon visibility (fallback case)
                        var views = RhinoDoc.ActiveDoc?.Views;
                        if (views != null)
                        {
                            if (showCamera)
                            {
                                views.EnableCameraIcon(RhinoDoc.ActiveDoc.Views.ActiveView);
                            }
                            else
                            {
                                views.EnableCameraIcon(null);
                            }
                        }
                        RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();
                    }

                    // Added whenever the named view is missing, whether or not an active viewport
                    // was found.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"View '{viewName}' not found, used active view instead.");
                }

                // Set outputs
                DA.SetData("Camera Plane", cameraPlane);
                // Outputs are written even when no viewport changed, so downstream components
                // still get the parsed camera.
                DA.SetData("Lens Length", finalLensLength);
                DA.SetData("FOV Horizontal", hFOV);           // Pure fSpy FOV (radians)
                DA.SetData("FOV Vertical", vFOV);             // Pure fSpy FOV (radians)
                DA.SetData("Principal Point", new Point3d(principalX, principalY, 0));
                DA.SetData("Image Path", imagePath);
                DA.SetData("Ground Plane", constructionPlane);
                DA.SetData("Camera Transform", cameraTransform);
                // An empty list when the JSON has no vanishing points.
                DA.SetDataList("Vanishing Points", vanishingPointsList);
                DA.SetData("Relative Focal Length", relativeFocalLength);

                // Success message
                string lensSource = lensLength > 0 ? "user input" : "calculated from FOV";
                // FOV is shown in degrees with one decimal; for example, 1.5708 rad prints as
                // 90.0°.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"fSpy imported: {imageWidth}x{imageHeight}, FOV: {hFOV * 180 / Math.PI:F1}°, Lens: {finalLensLength:F1}mm ({lensSource})");
            }
            catch (Exception ex)
            {
                // A failed import sets no outputs, so the component shows this warning with empty
                // results.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"fSpy import failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Grasshopper uses this Guid to identify the component in saved definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C3E594A8-3363-4AE0-9EB9-50D018D51AE0");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.fspy;
    }
}
