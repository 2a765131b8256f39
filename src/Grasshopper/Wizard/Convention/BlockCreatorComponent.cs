/*
 * Builds a Rhino block (instance) definition from a list of geometries and reports it through five
 * outputs: the definition, its name, its Id, a success flag and a message. A definition is added
 * to the active document only while Add to Document is true. With that input false, the component
 * replays the last stored result or, if there is none yet, only checks the inputs. The _last*
 * fields carry the outcome of the latest add attempt, name reuse or exception across solves, and
 * _hasCreatedBlock decides whether that stored outcome is replayed. A name that already exists in
 * the document is reused as it is, not redefined.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace NorriNex
{
    public class BlockCreatorComponent : GH_Component
    {
        // Variables to store last created block info
        private string _lastBlockName = "";
        /// <summary>
        /// Id of the stored definition; Guid.Empty after a failed add or an exception.
        /// </summary>
        private Guid _lastBlockGuid = Guid.Empty;
        /// <summary>
        /// Held so replayed solves can output the definition object itself, not just its name and
        /// Id.
        /// </summary>
        private InstanceDefinition _lastBlockDefinition = null; // Store reference to actual block definition
        private bool _lastSuccess = false;
        private string _lastMessage = "";
        /// <summary>
        /// Set by every path that stores a result, failures and exceptions included, so a stored
        /// error message is replayed just like a stored success.
        /// </summary>
        private bool _hasCreatedBlock = false;

        public BlockCreatorComponent()
            : base("Create Block", "Block",
                "Creates a block definition from input geometries",
                "Wizard", "D | Utils")
        {
        }

        /// <summary>
        /// Geometry is the only input without a default, so it is the one whose absence makes
        /// GetDataList fail in SolveInstance.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometries to include in the block", GH_ParamAccess.list);
            pManager.AddPointParameter("Base Point", "B", "Base point for the block", GH_ParamAccess.item, Point3d.Origin);
            pManager.AddTextParameter("Name", "N", "Name for the block definition", GH_ParamAccess.item, "Block_01");
            pManager.AddTextParameter("Description", "D", "Description for the block definition", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Add to Document", "A", "Add the block definition to the Rhino document", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Output indexes are 0 definition, 1 name, 2 Id, 3 success, 4 message; every exit path in
        /// SolveInstance sets all five so no output is left stale.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Block Definition", "BD", "The created block definition", GH_ParamAccess.item);
            pManager.AddTextParameter("Block Name", "BN", "Name of the created block", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Guid(), "Block GUID", "BG", "GUID of the created block definition", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Success", "S", "True if block was created successfully", GH_ParamAccess.item);
            pManager.AddTextParameter("Message", "M", "Status message", GH_ParamAccess.item);
        }

        /// <summary>
        /// Checks run in a fixed order, with an early return at each: missing geometry, replay when
        /// not adding, empty or all-null geometry, missing document, existing name, then the actual
        /// add.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input variables
            List<GeometryBase> geometries = new List<GeometryBase>();
            Point3d basePoint = Point3d.Origin;
            string blockName = "Block_01";
            string description = "";
            bool addToDocument = false;

            // Fetch input data
            if (!DA.GetDataList(0, geometries))
            {
                // If no input geometry, return previous block if available
                if (_hasCreatedBlock)
                {
                    // Replaying the stored result keeps downstream outputs on the last block even
                    // after the geometry input is disconnected.
                    DA.SetData(1, _lastBlockName);
                    DA.SetData(2, _lastBlockGuid);
                    DA.SetData(0, _lastBlockDefinition);
                    DA.SetData(3, _lastSuccess);
                    DA.SetData(4, _lastMessage);
                }
                else
                {
                    DA.SetData(1, "");
                    DA.SetData(2, Guid.Empty);
                    DA.SetData(0, null);
                    DA.SetData(3, false);
                    DA.SetData(4, "No geometry provided");
                }
                return;
            }

            // A failed GetData leaves the default assigned above in place.
            DA.GetData(1, ref basePoint);
            DA.GetData(2, ref blockName);
            DA.GetData(3, ref description);
            DA.GetData(4, ref addToDocument);

            // If not adding to document, just return the last created block
            if (!addToDocument && _hasCreatedBlock)
            {
                // With the toggle off and a stored result, the new inputs are not checked: after
                // adding "Door", switching Add to Document off keeps outputting "Door" and its Id
                // even if Name has since changed.
                DA.SetData(1, _lastBlockName);
                DA.SetData(2, _lastBlockGuid);
                DA.SetData(0, _lastBlockDefinition);
                DA.SetData(3, _lastSuccess);
                DA.SetData(4, _lastMessage);
                return;
            }

            // Validate inputs (only if we need to create a new block)
            if (geometries == null || geometries.Count == 0)
            {
                DA.SetData(1, "");
                DA.SetData(2, Guid.Empty);
                DA.SetData(0, null);
                DA.SetData(3, false);
                DA.SetData(4, "No valid geometry provided");
                return;
            }

            // Ensure block name is valid
            blockName = blockName.Trim();
            // A blank or whitespace-only name, such as "  ", trims to empty and falls back to
            // Block_01.
            if (string.IsNullOrEmpty(blockName))
            {
                blockName = "Block_01";
            }

            // Validate geometries - filter out any null entries
            List<GeometryBase> validGeometries = geometries.Where(g => g != null).ToList();

            // Null entries are dropped first; a list holding only nulls ends here with a failure
            // message and nothing stored.
            if (validGeometries.Count == 0)
            {
                DA.SetData(1, "");
                DA.SetData(2, Guid.Empty);
                DA.SetData(0, null);
                DA.SetData(3, false);
                DA.SetData(4, "No valid geometry after filtering nulls");
                return;
            }

            // Create the block definition
            try
            {
                bool success = false;
                string message = "";
                string actualBlockName = blockName; // Track actual name used
                Guid blockGuid = Guid.Empty; // Use Guid instead of ID

                if (addToDocument)
                {
                    // Add to Rhino document
                    RhinoDoc doc = RhinoDoc.ActiveDoc;
                    // Without an active document the failure is reported but the stored fields are
                    // left untouched.
                    if (doc == null)
                    {
                        DA.SetData(1, actualBlockName);
                        DA.SetData(2, Guid.Empty);
                        DA.SetData(0, null);
                        DA.SetData(3, false);
                        DA.SetData(4, "No active Rhino document");
                        return;
                    }

                    // Check if block already exists
                    var existingBlock = doc.InstanceDefinitions.Find(blockName);
                    // Find looks the name up in the document's definition table. A match counts as
                    // success without comparing geometry, base point or description, so a second
                    // solve with the toggle still on reuses the block made by the first instead of
                    // adding another.
                    if (existingBlock != null)
                    {
                        // Use existing block
                        _lastBlockName = existingBlock.Name;
                        _lastBlockGuid = existingBlock.Id;
                        _lastBlockDefinition = existingBlock;
                        _lastSuccess = true;
                        _lastMessage = $"Block '{existingBlock.Name}' already exists - using existing block";
                        _hasCreatedBlock = true;

                        DA.SetData(1, _lastBlockName);
                        DA.SetData(2, _lastBlockGuid);
                        DA.SetData(0, _lastBlockDefinition);
                        DA.SetData(3, _lastSuccess);
                        DA.SetData(4, _lastMessage);
                        return;
                    }

                    actualBlockName = blockName;

                    // Create default object attributes for each geometry
                    List<ObjectAttributes> objectAttributes = validGeometries.Select(g => new ObjectAttributes()).ToList();

                    // Add returns the new definition's table index, or a negative value when Rhino
                    // does not create it; each geometry gets a default ObjectAttributes at the
                    // same position.
                    int blockIndex = doc.InstanceDefinitions.Add(
                        actualBlockName,
                        description,
                        basePoint,
                        validGeometries,
                        objectAttributes
                    );

                    if (blockIndex >= 0)
                    {
                        // The returned index is used to fetch the definition so its Id can be
                        // output and stored.
                        var blockDef = doc.InstanceDefinitions[blockIndex];
                        success = true;
                        message = $"Block '{actualBlockName}' created successfully in document with {validGeometries.Count} objects";
                        blockGuid = blockDef.Id; // Get the GUID

                        // Store for persistence - ONLY updates when creating new blocks
                        _lastBlockName = actualBlockName;
                        _lastBlockGuid = blockGuid;
                        _lastBlockDefinition = blockDef;
                        _lastSuccess = success;
                        _lastMessage = message;
                        _hasCreatedBlock = true;

                        // Return the new block to the current canvas
                        DA.SetData(1, actualBlockName);
                        DA.SetData(2, blockGuid);
                        DA.SetData(0, blockDef);
                        DA.SetData(3, success);
                        DA.SetData(4, message);

                        // Refresh the view to show the new block
                        doc.Views.Redraw();
                    }
                    else
                    {
                        // A failed add is stored as well, so later solves with the toggle off keep
                        // reporting this failure.
                        success = false;
                        message = $"Failed to create block '{actualBlockName}' in document";

                        _lastBlockName = actualBlockName;
                        _lastBlockGuid = Guid.Empty;
                        _lastBlockDefinition = null;
                        _lastSuccess = success;
                        _lastMessage = message;
                        _hasCreatedBlock = true;

                        DA.SetData(1, actualBlockName);
                        DA.SetData(2, Guid.Empty);
                        DA.SetData(0, null);
                        DA.SetData(3, success);
                        DA.SetData(4, message);
                    }
                }
                else
                {
                    // Just validate
                    success = true;
                    // This branch runs only while no result is stored, because the toggle-off case
                    // with a stored result returned earlier; nothing is stored, so the next solve
                    // checks the inputs again.
                    message = $"Block '{blockName}' validated with {validGeometries.Count} objects (not added to document)";
                    
                    DA.SetData(1, blockName);
                    DA.SetData(2, Guid.Empty);
                    DA.SetData(0, null);
                    DA.SetData(3, success);
                    DA.SetData(4, message);
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes the stored message, so it persists across later
                // replaying solves.
                _lastBlockName = blockName;
                _lastBlockGuid = Guid.Empty;
                _lastBlockDefinition = null;
                _lastSuccess = false;
                _lastMessage = $"Error creating block: {ex.Message}";
                _hasCreatedBlock = true;

                DA.SetData(1, blockName);
                DA.SetData(2, Guid.Empty);
                DA.SetData(0, null);
                DA.SetData(3, false);
                DA.SetData(4, _lastMessage);
            }
        }

        /// <summary>
        /// Grasshopper identifies this component in saved files by this value, so it has to stay
        /// the same.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1864791A-89BE-4810-A069-6A3F7E3B2C69"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon => NorriNex.Properties.Resources.block;
    }
}
