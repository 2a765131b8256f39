/*
 * Copies block definitions from a 3dm file into the active Rhino document when the Load input is
 * true, then relinks blocks whose file-side user dictionary holds a path. SolveInstance checks the
 * inputs, stores the path and replace flag in fields, sets the busy flag and schedules
 * ExecuteLoadOperation to run outside the current solution. That method adds or modifies
 * definitions, saves the results through UpdateLastResults and expires the solution. The next
 * SolveInstance pass then takes the else branch and publishes the saved results through
 * SetOutputs. Because the busy flag clears only when Load turns false or no document exists,
 * holding Load at true loads once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;

namespace NorriNex
{
    public class LoadBlocksComponent : GH_Component
    {
        /// <summary>
        /// Set when a load is scheduled; while it stays true, a true Load input only republishes
        /// the stored results instead of loading again.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Input snapshots for the scheduled callback, which has no IGH_DataAccess to read inputs
        /// from.
        /// </summary>
        private string _filePathToLoad;
        private bool _replaceExistingBlocks;

        // Store results for consistent outputs
        private bool lastSuccess = false;
        private string lastMessage = "Ready to load";
        private int lastLoadedCount = 0;
        private List<string> lastStaticBlocks = new List<string>();
        private List<string> lastLinkedBlocks = new List<string>();
        /// <summary>
        /// False until the first load finishes, so the default "Ready to load" outputs are shown
        /// instead of stored results.
        /// </summary>
        private bool hasExecuted = false;
        /// <summary>
        /// Joined problem text, raised again as a warning each time SetOutputs publishes results.
        /// </summary>
        private string lastError = null;

        public LoadBlocksComponent()
          : base(
              "Load Blocks",
              "LoadBlocks",
              "Load block definitions from a 3dm file into the current document",
              "Wizard",
              "D | Utils")
        {
            _isBusy = false;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_FilePath(), "File Path", "Path", "Full path to the 3dm file containing blocks", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Load", "Load", "Set to true to execute the load operation", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Replace Existing", "Replace", "Replace existing blocks with same name", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "OK", "True if the load operation was successful", GH_ParamAccess.item);
            pManager.AddTextParameter("Message", "Msg", "Status message", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Loaded Count", "Count", "Total number of blocks loaded", GH_ParamAccess.item);
            pManager.AddTextParameter("Static Blocks", "Static", "Names of blocks loaded as static/embedded blocks", GH_ParamAccess.list);
            pManager.AddTextParameter("Linked Blocks", "Linked", "Names of blocks loaded as linked blocks", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = "";
            bool loadTrigger = false;
            bool replaceExisting = true;

            // A missing path or Load value ends the pass without setting any outputs.
            if (!DA.GetData(0, ref filePath)) return;
            if (!DA.GetData(1, ref loadTrigger)) return;
            // Optional input: without data the local default of true is kept.
            DA.GetData(2, ref replaceExisting);

            // Loading starts only on a true trigger while idle; outputs are not set on this pass
            // and are filled by the pass after the load expires the solution.
            if (loadTrigger && !_isBusy)
            {
                if (!System.IO.File.Exists(filePath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File does not exist");
                    return;
                }

                _isBusy = true;
                _filePathToLoad = filePath;
                _replaceExistingBlocks = replaceExisting;

                // The callback runs after the current solution ends, so the document is changed
                // outside the running solve.
                OnPingDocument().ScheduleSolution(5, doc =>
                {
                    ExecuteLoadOperation();
                });
            }
            else
            {
                // Turning Load off re-arms the component, so a false-then-true toggle starts a new
                // load.
                if (!loadTrigger)
                {
                    _isBusy = false;
                }

                // Show last results or default message
                if (!hasExecuted)
                {
                    DA.SetData(0, false);
                    DA.SetData(1, "Ready to load - set Load to true");
                    DA.SetData(2, 0);
                    DA.SetDataList(3, new List<string>());
                    DA.SetDataList(4, new List<string>());
                }
                else
                {
                    // Always output the last known state
                    SetOutputs(DA);
                }
            }
        }

        /// <summary>
        /// Runs from the scheduled callback and always ends by expiring the solution; the finally
        /// block stores results even after an early return or exception.
        /// </summary>
        private void ExecuteLoadOperation()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document found.");
                _isBusy = false;
                ExpireSolution(true);
                return;
            }

            List<string> staticBlocks = new List<string>();
            List<string> linkedBlocks = new List<string>();
            List<string> problems = new List<string>();
            bool failed = false;

            try
            {
                // Read returns null when the file cannot be parsed; the return below still runs
                // the finally block.
                using (File3dm file3dm = File3dm.Read(_filePathToLoad))
                {
                    if (file3dm == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to read 3dm file.");
                        problems.Add("Failed to read 3dm file.");
                        failed = true;
                        return;
                    }

                    // Name matching is case-insensitive, so "Door" in the file matches "DOOR" in
                    // the document.
                    HashSet<string> existingBlockNames = new HashSet<string>(doc.InstanceDefinitions.Select(def => def.Name), StringComparer.OrdinalIgnoreCase);
                    // Used by the linking pass to reach each file definition's user dictionary;
                    // two file names that differ only by case make ToDictionary throw, which the
                    // catch turns into a failed load.
                    Dictionary<string, InstanceDefinitionGeometry> fileInstanceDefs = file3dm.AllInstanceDefinitions.ToDictionary(def => def.Name, def => def, StringComparer.OrdinalIgnoreCase);
                    List<string> blocksToLink = new List<string>();

                    foreach (var instanceDef in file3dm.AllInstanceDefinitions)
                    {
                        string blockName = instanceDef.Name;
                        InstanceDefinition existingDef = null;

                        if (existingBlockNames.Contains(blockName))
                        {
                            if (!_replaceExistingBlocks)
                            {
                                continue; // Skip replacing, move to the next block
                            }
                            // Replace the existing definition in place so that its placed instances stay
                            existingDef = doc.InstanceDefinitions.Find(blockName);
                        }

                        var objIds = instanceDef.GetObjectIds();
                        // Objects missing from the file table or without geometry are dropped, and
                        // duplicates keep the file's geometry separate from the document's.
                        var geometryObjects = objIds.Select(id => file3dm.Objects.FindId(id)?.Geometry?.Duplicate())
                                                    .Where(g => g != null)
                                                    .ToList();

                        // Definitions with no usable geometry are skipped silently: not counted
                        // and not reported as problems.
                        if (!geometryObjects.Any()) continue;

                        // New names are added at the origin, and Add returns -1 on failure;
                        // existing names need both ModifyGeometry and Modify to succeed,
                        // short-circuiting in that order, and keep their original index.
                        int newIndex = existingDef == null ? doc.InstanceDefinitions.Add(blockName, instanceDef.Description, Point3d.Origin, geometryObjects)
                            : doc.InstanceDefinitions.ModifyGeometry(existingDef.Index, geometryObjects) && doc.InstanceDefinitions.Modify(existingDef.Index, blockName, instanceDef.Description, true) ? existingDef.Index : -1;

                        if (newIndex >= 0)
                        {
                            staticBlocks.Add(blockName);
                            // Only the key's presence is checked here; the path value and whether
                            // the file exists are checked in the linking pass.
                            if (instanceDef.UserDictionary.ContainsKey("Wizard_LinkedPath"))
                            {
                                blocksToLink.Add(blockName);
                            }
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Failed to load '{blockName}'.");
                            problems.Add($"Failed to load '{blockName}'.");
                        }
                    }

                    // Linking runs as a second pass, after every definition from the file exists
                    // in the document.
                    foreach (string blockName in blocksToLink)
                    {
                        InstanceDefinition instanceDef = doc.InstanceDefinitions.Find(blockName);
                        // The name came from the same file, so the lookup finds it unless an
                        // earlier case-insensitive clash stopped the method.
                        InstanceDefinitionGeometry fileInstanceDef = fileInstanceDefs[blockName];

                        if (instanceDef == null)
                        {
                            continue;
                        }

                        bool isLinked = fileInstanceDef.UserDictionary.TryGetString("Wizard_LinkedPath", out string linkedPath);
                        if (isLinked && !string.IsNullOrEmpty(linkedPath) && System.IO.File.Exists(linkedPath))
                        {
                            FileReference archiveReference = FileReference.CreateFromFullPath(linkedPath);
                            // A missing key leaves updateTypeInt at 0, and that value is cast to
                            // the update type.
                            fileInstanceDef.UserDictionary.TryGetInteger("Wizard_UpdateType", out int updateTypeInt);
                            var updateType = (InstanceDefinitionUpdateType)updateTypeInt;

                            bool success = doc.InstanceDefinitions.ModifySourceArchive(instanceDef.Index, archiveReference, updateType, true);
                            if (success)
                            {
                                // A linked block moves from the static list to the linked list, so
                                // the loaded total is unchanged.
                                staticBlocks.Remove(blockName);
                                linkedBlocks.Add(blockName);
                            }
                            else
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Failed to link '{blockName}'. It remains a static block.");
                                problems.Add($"Failed to link '{blockName}'. It remains a static block.");
                            }
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Source for '{blockName}' not found. It remains a static block.");
                            problems.Add($"Source for '{blockName}' not found. It remains a static block.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "An error occurred: " + ex.Message);
                problems.Add("An error occurred: " + ex.Message);
                failed = true;
            }
            finally
            {
                // Example: four definitions added and one of them relinked gives "Loaded 4 blocks
                // (3 static, 1 linked)."
                int loadedCount = staticBlocks.Count + linkedBlocks.Count;
                string message = $"Loaded {loadedCount} blocks ({staticBlocks.Count} static, {linkedBlocks.Count} linked).";
                if (problems.Count > 0) message += " " + string.Join(" ", problems);

                // Success requires at least one loaded block and no failure; warnings about single
                // blocks do not clear it.
                UpdateLastResults(loadedCount > 0 && !failed, message, loadedCount, staticBlocks, linkedBlocks);
                lastError = problems.Count > 0 ? string.Join(" ", problems) : null;

                if (loadedCount > 0)
                {
                    doc.Views.Redraw();
                }
                // Expiring runs SolveInstance again; with Load still true and the busy flag set,
                // that pass publishes the stored results.
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Copies the lists so later changes to the caller's lists cannot alter the published
        /// outputs.
        /// </summary>
        private void UpdateLastResults(bool success, string message, int count, List<string> staticB, List<string> linkedB)
        {
            lastSuccess = success;
            lastMessage = message;
            lastLoadedCount = count;
            lastStaticBlocks = new List<string>(staticB);
            lastLinkedBlocks = new List<string>(linkedB);
            hasExecuted = true;
        }

        /// <summary>
        /// Publishes the state saved by the last load, raising its problem text again as a warning.
        /// </summary>
        private void SetOutputs(IGH_DataAccess DA)
        {
            if (lastError != null) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, lastError);
            DA.SetData(0, lastSuccess);
            DA.SetData(1, lastMessage);
            DA.SetData(2, lastLoadedCount);
            DA.SetDataList(3, lastStaticBlocks);
            DA.SetDataList(4, lastLinkedBlocks);
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies this component by this fixed value in saved definitions, so
            // changing it stops existing files from resolving the component.
            get { return new Guid("ABFDB2F3-CE9E-4C92-818A-FA6D7AC371D0"); }
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.loadblock;
    }
}
