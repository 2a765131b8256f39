/*
 * Lists every block definition in the active Rhino document and details one of them chosen by
 * index. The details are its name, Id, description, update type, the geometry of its objects and a
 * 200 by 200 shaded preview bitmap. The Index input is wrapped by the number of definitions, and
 * the Display input picks the preview projection from viewProjections. The full definition and
 * name lists are output before the selected index is checked, so they still appear when the
 * selection fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;

namespace NorriNex
{
    public class BlockInfoComponent : GH_Component
    {
        /// <summary>
        /// Order must match the named values added to the Display input (0 Perspective, 1 Top, 2
        /// Front, 3 Right), because Display indexes this list directly.
        /// </summary>
        List<DefinedViewportProjection> viewProjections = new List<DefinedViewportProjection>
        {
            DefinedViewportProjection.Perspective,
            DefinedViewportProjection.Top,
            DefinedViewportProjection.Front,
            DefinedViewportProjection.Right
        };

        public BlockInfoComponent()
          : base("Block Info", "BlockInfo",
              "Lists all block definitions in the document and provides details for a selected block.",
              "Wizard", "D | Utils")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Index", "I", "Index of the block definition to inspect", GH_ParamAccess.item, 0);
            // Display is an integer whose named values turn it into a dropdown of the four
            // projections below.
            pManager.AddIntegerParameter("Display", "D", "Index of the block definition to inspect", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Refresh", "R", "Set to true to refresh the list of blocks", GH_ParamAccess.item, false);
            // Make Display an enumerated dropdown of view projections
            var displayParam = pManager[1] as Param_Integer;
            if (displayParam != null)
            {
                displayParam.AddNamedValue("Perspective", 0);
                displayParam.AddNamedValue("Top", 1);
                displayParam.AddNamedValue("Front", 2);
                displayParam.AddNamedValue("Right", 3);
             }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Definitions", "D", "List of all block definitions in the document", GH_ParamAccess.list);
            pManager.AddTextParameter("Names", "N", "List of all block definition names", GH_ParamAccess.list);
            pManager.AddTextParameter("Selected Name", "SN", "Name of the selected block definition", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Guid(), "Selected GUID", "SG", "GUID of the selected block definition", GH_ParamAccess.item);
            pManager.AddTextParameter("Selected Description", "SDesc", "Description of the selected block definition", GH_ParamAccess.item);
            pManager.AddTextParameter("Update Type", "UT", "Block update type", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Selected Geometries", "SGs", "Geometry of the selected block definition", GH_ParamAccess.list);
            pManager.AddGenericParameter("Selected Preview", "SP", "Bitmap preview of the selected block definition", GH_ParamAccess.item);
        }

        /// <summary>
        /// Reads the inputs, collects the document's definitions, outputs the full lists, then
        /// fills the selected block's outputs 2 to 7.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int index = 0;
            int viewindex = 0;
            bool refresh = false;
            DA.GetData(0, ref index);
            DA.GetData(1, ref viewindex);
            DA.GetData(2, ref refresh);
          

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // Without a document nothing is output and the component shows an error.
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No active Rhino document found.");
                return;
            }

            var blockDefs = doc.InstanceDefinitions.GetList(true).ToList(); // true = ignore deleted
            // With no definitions the component stops before the modulo below, which would
            // otherwise divide by zero.
            if (blockDefs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No block definitions found in the document.");
                return;
            }

            // Wrap the index to make it cyclic
            index = index % blockDefs.Count;

            // Names follow the same order as the definitions, so an index means the same block in
            // both outputs.
            var blockNames = blockDefs.Select(def => def.Name).ToList();

            // Output the full list of definitions and names
            DA.SetDataList(0, blockDefs);     // List<InstanceDefinition>
            DA.SetDataList(1, blockNames);    // List<string>

            // Validate selected index
            if (index < 0 || index >= blockDefs.Count)
            {
                // C# % keeps the sign of the dividend: with 3 definitions an Index of 5 wraps to
                // 2, but -1 stays -1, so only negative indexes reach this error.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Index out of range. Must be between 0 and {blockDefs.Count - 1}.");
                return;
            }

            var selectedBlock = blockDefs[index];
            if (selectedBlock == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The selected block definition is null.");
                return;
            }

            // Extract selected block details
            string selectedName = selectedBlock.Name;
            Guid selectedGuid = selectedBlock.Id; // Use Id instead of GUID
            string selectedDescription = selectedBlock.Description;
            string updateType = selectedBlock.UpdateType.ToString();
            // GetObjects returns the objects that make up the definition.
            RhinoObject[] rhinoObjects = selectedBlock.GetObjects();
            // Each object's Geometry is collected in the same order. The next line indexes
            // viewProjections with Display directly, so unlike Index it has to be 0 to 3 already.
            List<GeometryBase> geometry = rhinoObjects.Select(obj => obj.Geometry).ToList();
            //Default view preset

            DefinedViewportProjection chosenView= viewProjections[viewindex];
            //Create Bitmap
            System.Drawing.Bitmap bitmap = selectedBlock.CreatePreviewBitmap(chosenView, DisplayMode.Shaded, new System.Drawing.Size(200, 200));
            // Output all block properties
            DA.SetData(2, selectedName);
            DA.SetData(3, selectedGuid);
            DA.SetData(4, selectedDescription);
            DA.SetData(5, updateType);
            DA.SetDataList(6, geometry);
            // The preview is passed as a plain System.Drawing.Bitmap through the generic output.
            DA.SetData(7, bitmap);
            

        }
        /// <summary>
        /// Grasshopper identifies this component in saved files by this value, so it has to stay
        /// the same.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DC703996-DB21-4A06-B3E8-BD17B2220C48"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon => NorriNex.Properties.Resources.unblock;
    }
}
