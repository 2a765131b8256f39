/*
 * Splits a data tree into separate list outputs, one per requested branch, and grows or shrinks
 * the output parameters to match. SolveInstance works out how many outputs are needed and stores
 * that count in requiredOutputCount. If the current count differs, it schedules CallBack on the
 * document, which adds or removes outputs outside the running solution and then re-solves. Until
 * that happens, requested branches beyond the existing outputs are skipped.
 */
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
    public class ExpandTree : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// The output count the last solve asked for; CallBack reads it to decide how many outputs
        /// to add or remove.
        /// </summary>
        private int requiredOutputCount = 0;

        public ExpandTree()
          : base("Explode Tree", "ExplodeTree",
              "Extract branches from a data tree",
              "Wizard", "B | Extra")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tree", "Tree", "Data tree to explode", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Paths", "Paths", "Branches to extract", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override Bitmap Icon => Properties.Resources.tree;

        public override Guid ComponentGuid => new Guid("{4AD153B2-0A7C-497B-888F-674AC1C475F9}");

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.DisableGapLogic();
            var doc = Instances.ActiveCanvas.Document;
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            List<int> paths = new List<int>();

            // An empty or missing tree sets the target to zero but schedules no CallBack, so
            // existing outputs stay as they are.
            if (!DA.GetDataTree(0, out tree) || tree == null || tree.DataCount == 0)
            {
                requiredOutputCount = 0;
                return;
            }

            // Paths are positions in tree.Branches, not GH_Path values. For example, 2 selects the
            // third branch in stored order.
            if (!DA.GetDataList(1, paths) || paths == null || paths.Count == 0)
            {
                // With no Paths input, every branch is requested: a tree of 4 branches gives
                // indices 0 to 3 and four outputs.
                paths = Enumerable.Range(0, tree.Branches.Count).ToList();
            }

            // determine output count - if indices are provided, use them; otherwise, use all items
            requiredOutputCount = paths.Count;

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
                int pathIndex = paths[i];

                // validate the index range
                if (pathIndex >= 0 && pathIndex < tree.Branches.Count)
                {
                    var branch = tree.Branches[pathIndex];
                    int branchCount = branch.Count;
                    // The nickname shows the branch index and its item count. For example, branch
                    // 2 with 7 items reads "Branch 2 (7)". It replaces the plain "Branch i" name
                    // that VariableParameterMaintenance sets.
                    Params.Output[i].NickName = $"Branch {pathIndex} ({branchCount})";
                    DA.SetDataList(i, tree.Branches[pathIndex]);
                }
                else
                {
                    // out of range index
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Branch index {pathIndex} is out of range.");
                }
            }
        }

        /// <summary>
        /// Runs before the next solution, when changing the parameter list is allowed. It adds or
        /// removes outputs from the end until the count matches requiredOutputCount.
        /// </summary>
        public void CallBack(GH_Document gH_Document)
        {
            while (Params.Output.Count < requiredOutputCount)
            {
                // The new output's index is the current count, so outputs are appended in order 0,
                // 1, 2.
                Params.RegisterOutputParam(CreateParameter(GH_ParameterSide.Output, Params.Output.Count));
            }

            while (Params.Output.Count > requiredOutputCount)
            {
                // Outputs are always removed from the end, so the remaining ones keep their
                // indices.
                Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);

            }

            Params.OnParametersChanged();
            VariableParameterMaintenance();
            // Expiring with recompute runs SolveInstance again so the new outputs receive data.
            // Because the count now matches, that solve schedules no further CallBack.
            ExpireSolution(true);
        }

        /// <summary>
        /// Returning false for insert and remove stops users from adding or deleting outputs by
        /// hand; only CallBack changes their number.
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
                Name = $"Branch {index}",
                NickName = $"Branch {index}",
                Description = $"Branch at index {index}",
                Access = GH_ParamAccess.list
            };

            return param;
        }

        /// <summary>
        /// Returning true lets UnregisterOutputParameter in CallBack remove outputs without
        /// objection.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Gives every output a name, nickname and description based on its position, and list
        /// access so a whole branch fits in one output.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 0; i < Params.Output.Count; i++)
            {
                Params.Output[i].Name = $"Branch {i}";
                Params.Output[i].NickName = $"Branch {i}";
                Params.Output[i].Description = $"Branch at index: {i}";
                Params.Output[i].Access = GH_ParamAccess.list;
            }
        }
    }
}
