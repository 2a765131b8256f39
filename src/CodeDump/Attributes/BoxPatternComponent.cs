/*
 * Edits a block definition in the active Rhino document, looked up by name, and replaces its
 * geometry, its description or both, but only on a solve where Modify is true. Each modify run
 * that finds the block stores the block and the outcome in instance fields. Solves with Modify
 * false leave the document alone and send those stored values to the outputs again. Geometry is
 * replaced first, and if that fails the run ends before the description is tried. Output indices
 * are 0 definition, 1 name, 2 GUID, 3 success and 4 message.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorriNex
{
    // ───────────────────────────────────────────────────────────────────────
    //  BLOCK MODIFIER COMPONENT  (Modify existing block)
    // ───────────────────────────────────────────────────────────────────────
    public class BlockModifierComponent : GH_Component
    {
        /// <summary>
        /// These fields hold the results of the last modify run and are sent out again when Modify
        /// is false. The three block fields change only after a block is found. A not-found run or
        /// an exception therefore leaves the earlier block's name, GUID and definition next to the
        /// new failure message.
        /// </summary>
        private string _lastBlockName = "";
        private Guid _lastBlockGuid = Guid.Empty;
        private Rhino.DocObjects.InstanceDefinition _lastBlockDefinition = null;
        private bool _lastSuccess = false;
        private string _lastMessage = "";
        /// <summary>
        /// This flag is set once a run passes the Modify check, before the name and inputs are
        /// checked. Later runs with Modify false then send out the fields even if that run stopped
        /// early, while the fields still hold their defaults or older values.
        /// </summary>
        private bool _hasModifiedBlock = false;

        public BlockModifierComponent()
            : base("Edit Block", "EditBlock", "Edit an existing block definition.", "Wizard", "D | Utils") { }

        public override Guid ComponentGuid => new Guid("2642C7D1-DF4F-4687-B7ED-D01905E17E16");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the block definition to modify", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "G", "New geometries for the block. (Optional)", GH_ParamAccess.list);
            pManager.AddTextParameter("Description", "D", "New description for the block. (Optional)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Modify", "M", "Set to true to trigger the modification", GH_ParamAccess.item, false);

            // Mark optional inputs
            pManager[1].Optional = true;
            // Name and Modify stay required, and Modify defaults to false, so by default nothing
            // is written to the document.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Block Definition", "BD", "The modified block definition", GH_ParamAccess.item);
            pManager.AddTextParameter("Block Name", "BN", "Name of the modified block", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Guid(), "Block GUID", "BG", "GUID of the modified block definition", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Success", "S", "True if the block was modified successfully", GH_ParamAccess.item);
            pManager.AddTextParameter("Message", "M", "Status message", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string blockName = "";
            List<GeometryBase> newGeometries = new List<GeometryBase>();
            string newDescription = null;
            bool modify = false;

            // A missing name ends the solve with no outputs. The optional reads below ignore their
            // return values, so an unconnected input leaves the list empty or the description
            // null.
            if (!DA.GetData(0, ref blockName)) return;
            DA.GetDataList(1, newGeometries); // Optional input (might be empty)
            DA.GetData(2, ref newDescription); // Optional input (might be null)
            if (!DA.GetData(3, ref modify)) return;

            // Modify false is the idle state. The last results are sent again with a suffix on the
            // message, or a prompt is shown if no modify run has happened yet.
            if (!modify)
            {
                if (_hasModifiedBlock)
                {
                    DA.SetData(1, _lastBlockName);
                    DA.SetData(2, _lastBlockGuid);
                    DA.SetData(0, _lastBlockDefinition);
                    DA.SetData(3, _lastSuccess);
                    DA.SetData(4, _lastMessage + " (Cached output)");
                }
                else
                {
                    DA.SetData(4, "Set 'Modify' to true to execute.");
                }
                return;
            }

            _hasModifiedBlock = true;

            // Validate name
            if (string.IsNullOrWhiteSpace(blockName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Block name is required.");
                return;
            }

            // At least one of Geometry or Description must be provided
            bool hasGeometry = newGeometries != null && newGeometries.Any(g => g != null);
            // Any non-null string counts as a description, including an empty one. An empty string
            // is sent as the new description whenever it differs from the current one.
            bool hasDescription = newDescription != null;

            if (!hasGeometry && !hasDescription)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide new Geometry and/or a new Description to modify.");
                return;
            }

            var doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document found.");
                return;
            }

            try
            {
                var instanceDefTable = doc.InstanceDefinitions;
                // Lookup is by name. A null result is reported only through outputs 3 and 4, with
                // no runtime message on the component.
                var block = instanceDefTable.Find(blockName);

                if (block == null)
                {
                    _lastSuccess = false;
                    _lastMessage = $"Block '{blockName}' not found in the document.";
                    DA.SetData(3, _lastSuccess);
                    DA.SetData(4, _lastMessage);
                    return;
                }

                _lastBlockName = block.Name;
                _lastBlockGuid = block.Id;
                _lastBlockDefinition = block;

                bool geomModified = false;
                bool descModified = false;
                System.Text.StringBuilder messages = new System.Text.StringBuilder();

                // Modify Geometry if provided
                if (hasGeometry)
                {
                    var validGeoms = newGeometries.Where(g => g != null).ToList();
                    // One default ObjectAttributes is made per geometry, with null entries already
                    // dropped, so the two lists given to ModifyGeometry have equal counts.
                    var attributes = validGeoms.Select(g => new ObjectAttributes()).ToList();

                    // If the geometry change fails, the run returns here and the description is
                    // never attempted, even when one was given.
                    if (instanceDefTable.ModifyGeometry(block.Index, validGeoms, attributes))
                    {
                        geomModified = true;
                        messages.AppendLine("Geometry updated successfully.");
                    }
                    else
                    {
                        _lastSuccess = false;
                        _lastMessage = $"Failed to modify the geometry of block '{blockName}'.";
                        DA.SetData(3, _lastSuccess);
                        DA.SetData(4, _lastMessage);
                        return;
                    }
                }

                // Modify Description if provided
                if (hasDescription && block.Description != newDescription)
                {
                    if (instanceDefTable.Modify(block.Index, block.Name, newDescription, true))
                    {
                        descModified = true;
                        messages.AppendLine("Description updated successfully.");
                    }
                    else
                    {
                        messages.AppendLine("Failed to update description.");
                    }
                }

                // Success is true when at least one part changed. If the geometry was replaced but
                // the description failed, Success is still true and the message carries both
                // lines.
                _lastSuccess = geomModified || descModified;
                _lastMessage = messages.Length > 0 ? messages.ToString().Trim() : "No changes were made.";

                DA.SetData(1, _lastBlockName);
                DA.SetData(2, _lastBlockGuid);
                DA.SetData(0, _lastBlockDefinition);
                DA.SetData(3, _lastSuccess);
                DA.SetData(4, _lastMessage);

                if (_lastSuccess)
                {
                    // The viewports are redrawn only when something changed.
                    doc.Views.Redraw();
                }
            }
            catch (Exception ex)
            {
                _lastSuccess = false;
                _lastMessage = $"An error occurred: {ex.Message}";
                _hasModifiedBlock = true;
                DA.SetData(3, _lastSuccess);
                DA.SetData(4, _lastMessage);
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.editblock;
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
