/*
 * Exports every block definition of the active Rhino document into a new 3dm file whose path and
 * export trigger come from the inputs. SolveInstance normalizes the path to a .3dm extension.
 * While Export is true it runs ExecuteSaveOperation on each solution; while Export is false it
 * replays the outcome of the last run. Every exit of the export stores its outcome through
 * UpdateLastResults before setting the outputs, so after the first attempt the cached fields
 * describe the most recent one. Block geometry is copied per definition, and each definition's
 * update type and linked source path are kept in its user dictionary under Wizard_ keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Collections;

namespace NorriNex
{
    public class SaveBlocksComponent : GH_Component
    {
        /// <summary>
        /// Outcome of the most recent export attempt, replayed to the outputs on solutions where
        /// Export is false.
        /// </summary>
        private bool lastSuccess = false;
        private string lastMessage = "Ready to export";
        private int lastBlockCount = 0;
        /// <summary>
        /// Stays false until the first attempt, so the idle message is shown instead of these
        /// default field values.
        /// </summary>
        private bool hasExecuted = false;

        public SaveBlocksComponent()
            : base("Export Blocks", "ExportBlocks",
                "Export all block definitions from the current document to a 3dm file",
                "Wizard", "D | Utils")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_FilePath(), "File Path", "Path", "Full path where to export the 3dm file with blocks", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "Export", "Set to true to execute the export operation", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Overwrite", "Over", "Allow overwriting existing files", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "OK", "True if the export operation was successful", GH_ParamAccess.item);
            pManager.AddTextParameter("Message", "Msg", "Status message", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Block Count", "Count", "Number of blocks exported", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = "";
            bool export = false;
            bool overwrite = true;

            // A missing path or Export value ends the solve with no outputs set; Overwrite keeps
            // its default of true if it cannot be read.
            if (!DA.GetData(0, ref filePath)) return;
            if (!DA.GetData(1, ref export)) return;
            DA.GetData(2, ref overwrite);

            filePath = Ensure3dmExtension(filePath);

            // The trigger is level based: as long as Export stays true, every new solution, for
            // example after a path change, writes the file again.
            if (export)
            {
                ExecuteSaveOperation(DA, filePath, overwrite);
            }
            else
            {
                if (!hasExecuted)
                {
                    DA.SetData(0, false);
                    DA.SetData(1, "Ready to export - set export to true");
                    DA.SetData(2, 0);
                }
                else
                {
                    DA.SetData(0, lastSuccess);
                    DA.SetData(1, lastMessage);
                    DA.SetData(2, lastBlockCount);
                }
            }
        }

        private void ExecuteSaveOperation(IGH_DataAccess DA, string filePath, bool overwrite)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (doc == null)
            {
                UpdateLastResults(false, "No active Rhino document found", 0);
                DA.SetData(0, lastSuccess);
                DA.SetData(1, lastMessage);
                DA.SetData(2, lastBlockCount);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document found.");
                return;
            }

            // The overwrite check runs on the normalized path, so an input of blocks.txt is tested
            // as blocks.3dm.
            if (File.Exists(filePath) && !overwrite)
            {
                UpdateLastResults(false, "File exists and overwrite is disabled", 0);
                DA.SetData(0, lastSuccess);
                DA.SetData(1, lastMessage);
                DA.SetData(2, lastBlockCount);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File exists and overwrite is disabled.");
                return;
            }

            try
            {
                // The in-memory File3dm is disposed when the block ends, including on the early
                // return for an empty block table.
                using (File3dm file = new File3dm())
                {
                    // We must gather instance definitions from the Rhino document
                    List<InstanceDefinition> instanceDefs = doc.InstanceDefinitions.GetList(true).ToList();

                    // An empty block table counts as success with a count of 0, and no file is
                    // written.
                    if (!instanceDefs.Any())
                    {
                        UpdateLastResults(true, "No block definitions found in current document.", 0);
                        DA.SetData(0, lastSuccess);
                        DA.SetData(1, lastMessage);
                        DA.SetData(2, lastBlockCount);
                        return;
                    }

                    foreach (var idef in instanceDefs)
                    {
                        // Only the geometry of each member object is copied, and every definition
                        // is added with the world origin as its base point.
                        var objects = idef.GetObjects().Select(obj => obj.Geometry).ToList();
                        int index = file.AllInstanceDefinitions.Add(
                            idef.Name,
                            idef.Description,
                            Point3d.Origin,
                            objects
                        );

                        // A negative index means the file did not accept the definition; it is
                        // skipped with a warning and the loop goes on with the next one.
                        if (index < 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to write block definition: " + idef.Name);
                            continue;
                        }

                        // The update type is stored as its integer value; only linked or
                        // linked-and-embedded definitions that have a non-empty source path also
                        // get that path stored.
                        file.AllInstanceDefinitions[index].UserDictionary.Set("Wizard_UpdateType", (int)idef.UpdateType);
                        if (idef.UpdateType == InstanceDefinitionUpdateType.LinkedAndEmbedded || idef.UpdateType == InstanceDefinitionUpdateType.Linked)
                        {
                            if (!string.IsNullOrEmpty(idef.SourceArchive))
                            {
                                file.AllInstanceDefinitions[index].UserDictionary.Set("Wizard_LinkedPath", idef.SourceArchive);
                            }
                        }
                    }

                    // The target folder is created when missing; CreateDirectory also creates any
                    // missing parent folders.
                    string folder = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    // The second argument selects the 3dm format version to write; a false return
                    // is reported as failure with a count of 0.
                    bool success = file.Write(filePath, 7);

                    if (success)
                    {
                        UpdateLastResults(true, $"Successfully exported {instanceDefs.Count} block definitions.", instanceDefs.Count);
                    }
                    else
                    {
                        UpdateLastResults(false, "Failed to write 3dm file", 0);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to write 3dm file.");
                    }

                    DA.SetData(0, lastSuccess);
                    DA.SetData(1, lastMessage);
                    DA.SetData(2, lastBlockCount);
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading the document, creating the folder or writing is
                // turned into a failed result carrying its message, and the outputs are still set.
                UpdateLastResults(false, "Error: " + ex.Message, 0);
                DA.SetData(0, lastSuccess);
                DA.SetData(1, lastMessage);
                DA.SetData(2, lastBlockCount);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error saving blocks: " + ex.Message);
            }
        }

        /// <summary>
        /// Only place that changes the cached fields; setting hasExecuted here is what switches the
        /// idle branch of SolveInstance to replaying these values.
        /// </summary>
        private void UpdateLastResults(bool success, string message, int count)
        {
            lastSuccess = success;
            lastMessage = message;
            lastBlockCount = count;
            hasExecuted = true;
        }

        /// <summary>
        /// Forces a .3dm extension and compares it case-insensitively: C:\out\Blocks.3DM is kept,
        /// C:\out\blocks.txt becomes C:\out\blocks.3dm, a bare name such as blocks becomes
        /// blocks.3dm with no folder, and an empty path is returned unchanged.
        /// </summary>
        private string Ensure3dmExtension(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return filePath;

            string extension = Path.GetExtension(filePath).ToLowerInvariant();

            if (string.IsNullOrEmpty(extension) || extension != ".3dm")
            {
                string dir = Path.GetDirectoryName(filePath);
                string filenameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
                if (string.IsNullOrEmpty(dir))
                {
                    return filenameWithoutExt + ".3dm";
                }
                return Path.Combine(dir, filenameWithoutExt + ".3dm");
            }

            return filePath;
        }

        public override Guid ComponentGuid => new Guid("6909B5EE-82C6-4A5E-8F27-CD180D0D468A");

        /// <summary>
        /// Places the component in the third exposure group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.saveblock;
    }
}
