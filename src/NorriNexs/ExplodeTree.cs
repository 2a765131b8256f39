using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using NorriNex.Properties;

namespace NorriNex
{
    /// <summary>
    /// Splits a list into single-item outputs, either all items in order or only those named by the
    /// Indices input. SolveInstance reads the input's raw data to reject trees, then sets
    /// requiredOutputCount. When the output count differs, it schedules CallBack, which resizes the
    /// outputs and, if anything changed, schedules another solution a few milliseconds later. Each
    /// existing output then receives one item, and an index that is out of range falls back to the
    /// item at the output's own position.
    /// </summary>
    public class ExplodeList : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// The output count wanted by the last solve; CallBack adds or removes outputs until the
        /// count equals it.
        /// </summary>
        private int requiredOutputCount = 0;

        public ExplodeList()
          : base("Explode List", "ExplodeList",
              "Extract all the items from a list",
              "Wizard", "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("List", "List", "List to explode", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indices", "Indices", "List of indices", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
           
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;
      
        protected override Bitmap Icon
        {
            get
            {
                using (var ms = new System.IO.MemoryStream(Properties.Resources.liste))
                {
                    return new Bitmap(ms);
                }
            }
        }

        public override Guid ComponentGuid => new Guid("{A2460847-3C1A-41DB-A50E-CE3F7C8FA934}");

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.DisableGapLogic();
            var doc = Instances.ActiveCanvas.Document;

            // first convert to flatted shape List
            var itemList = new List<IGH_Goo>();
            var indices = new List<int>();
            var inputParam = Params.Input[0];
            if (inputParam == null) return;
            // The input's volatile data is inspected directly, so a tree can be detected before
            // anything is read through DA.
            if (inputParam.VolatileData is GH_Structure<IGH_Goo> dataTree)
            {
                // More than one path means a tree. The outputs are scheduled to shrink to zero,
                // and no items are emitted.
                if (dataTree.PathCount > 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input is a tree. Please choose a list.");
                    requiredOutputCount = 0;
                    doc.ScheduleSolution(0, CallBack);
                    return;
                }

                // A single-path structure is flattened into a plain list in stored order.
                itemList = dataTree.FlattenData().ToList();
            }
            else
            {
                DA.GetDataList(0, itemList);
            }

            // An empty list schedules removal of all outputs instead of leaving stale ones behind.
            if (itemList.Count == 0)
            {
                requiredOutputCount = 0;
                doc.ScheduleSolution(0, CallBack);
                return;
            }

            // Indices is optional; if it is missing, the list stays empty and every item gets its
            // own output.
            DA.GetDataList(1, indices);

            // determine output count - if indices are provided, use them; otherwise, use all items
            requiredOutputCount = indices.Count > 0
                ? Math.Min(indices.Count, itemList.Count)  // Can't extract more items than exist
                : itemList.Count;

            // check if we need to update output parameters
            if (Params.Output.Count != requiredOutputCount)
            {
                // schedule component configuration to adjust outputs
                doc.ScheduleSolution(0, CallBack);
            }

            // set outputs for each requested item
            for (int i = 0; i < requiredOutputCount; i++)
            {
                // only proceed if this output exists
                if (i >= Params.Output.Count) continue;

                // determine which index to use
                int sourceIndex = (indices.Count > i) ? indices[i] : i;

                // validate the index range
                if (sourceIndex >= 0 && sourceIndex < itemList.Count)
                {
                    // The nickname shows the source index, so output 0 fed by index 4 reads "Item
                    // 4".
                    Params.Output[i].NickName = $"Item {sourceIndex}";
                    DA.SetData(i, itemList[sourceIndex]);
                }
                else
                {
                    // out of range index
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Index {sourceIndex} is out of range. Using default index {i}.");

                    // The fallback index is always valid, because i is below requiredOutputCount,
                    // which never exceeds the item count. For example, with 5 items and indices
                    // [4, 7], output 1 falls back to item 1.
                    Params.Output[i].NickName = $"Item {i}";
                    DA.SetData(i, itemList[i]);
                }
            }
        }

        /// <summary>
        /// Resizes the outputs to requiredOutputCount, appending or removing from the end. It
        /// re-solves only if the count actually changed, so a matching count ends the cycle.
        /// </summary>
        public void CallBack(GH_Document gH_Document)
        {
            // Set when any output is added or removed, so unchanged layouts trigger no new
            // solution.
            bool changed = false;

            while (Params.Output.Count < requiredOutputCount)
            {
                Params.RegisterOutputParam(CreateParameter(GH_ParameterSide.Output, Params.Output.Count));
                changed = true;
            }

            while (Params.Output.Count > requiredOutputCount)
            {
                Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
                changed = true;
            }

            if (changed)
            {
                Params.OnParametersChanged();
                VariableParameterMaintenance();

                // The new solution runs 5 milliseconds later. ExpireSolution(false) only marks the
                // component as expired, and that scheduled solution then recomputes it with the
                // resized outputs.
                gH_Document.ScheduleSolution(5, doc =>
                {
                    ExpireSolution(false);
                });
            }
        }

        /// <summary>
        /// Both checks return false, so the output count follows only the inputs and users cannot
        /// change it by hand.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var param = new Grasshopper.Kernel.Parameters.Param_GenericObject
            {
                Name = $"Item {index}",
                NickName = $"Item {index}",
                Description = $"Item at index {index}",
                Access = GH_ParamAccess.item
            };

            return param;
        }

        /// <summary>
        /// Returning true allows CallBack to unregister surplus outputs.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Resets every output's name, nickname, description and item access to its current
        /// position, replacing the "Item n" nicknames set in SolveInstance until the next solve.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = Params.Output.Count - 1; i >= 0; i--)
            {
                Params.Output[i].Name = $"Item {i}";
                Params.Output[i].NickName = $"Item {i}";
                Params.Output[i].Description = $"Item at index: {i}";
                Params.Output[i].Access = GH_ParamAccess.item;
            }
        }
    }
}
