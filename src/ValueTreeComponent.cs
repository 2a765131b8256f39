/*
 * A Grasshopper component that keeps a copy of its input data tree and lets the user pick items
 * branch by branch through custom attributes, then outputs the picked items as a tree. Selections
 * are stored as string keys made from a branch path and an item index, so they survive re-solves
 * and saving. Each UI action changes state and then expires the solution, and SolveInstance
 * rebuilds everything from those keys. On each solve it prunes keys when the tree's shape changes,
 * rebuilds the per-branch bool lists the attributes draw from, and emits either the current
 * branch's picks or every branch's picks.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;   // For GH_Structure
using Grasshopper.Kernel.Types;  // For IGH_Goo
using Rhino.Geometry;
using System;
using System.Collections;          // For IList
using System.Collections.Generic;  // For List, HashSet
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;


namespace NorriNex
{
    public class ValueTreeComponent : GH_Component
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float? _userDefinedWidth = null;
        /// <summary>
        /// Null means no width has been chosen; Write stores it only when it has a value, and Read
        /// restores it only when the stored value is positive.
        /// </summary>
        public float? UserDefinedWidth {
            get => _userDefinedWidth;
            set => _userDefinedWidth = value;
        }

        // Property to expose the raw input tree preserving structure
        public GH_Structure<IGH_Goo> InputTree { get; private set; } = new GH_Structure<IGH_Goo>();

        // Selection state per item within each branch
        private HashSet<string> _selectedItemKeys = new HashSet<string>(); // Store selected items as "path_index"
        /// <summary>
        /// Derived from _selectedItemKeys on every solve, with one bool per item in each branch, so
        /// the attributes can draw selection state without parsing keys.
        /// </summary>
        public Dictionary<GH_Path, List<bool>> SelectionStates { get; private set; } = new Dictionary<GH_Path, List<bool>>();

        // State properties
        public GH_Path CurrentPath => CurrentBranchIndex >= 0 && CurrentBranchIndex < InputTree.Paths.Count
                                       ? InputTree.Paths[CurrentBranchIndex]
                                       : new GH_Path();
        /// <summary>
        /// Can be stale after Read or an input change; SolveInstance clamps it to the last path,
        /// and CurrentPath falls back to an empty path while it is out of range.
        /// </summary>
        public int CurrentBranchIndex { get; private set; } = 0;
        public int BranchCount => InputTree.PathCount;
        public bool IsExpanded { get; private set; } = true;
        /// <summary>
        /// Setting this directly skips the trimming that ToggleSelectionMode does, so several items
        /// per branch can stay selected in single mode until the user clicks in that branch.
        /// </summary>
        public bool IsMultiSelect { get; set; } = true;

        // New state to toggle output mode
        public bool OutputCurrentBranchOnly { get; set; } = false;


        // Constructor
        public ValueTreeComponent()
          : base("Wizard Value Tree",
                 "WValueTree",
                 "Displays a selectable list of values from a data tree with branch navigation.",
                 "Wizard",
                 "C | Controls")
        {
        }

        public override Guid ComponentGuid => new Guid("B2313A63-9729-4B31-BD9B-11144108341E");
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.valstree;

        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        // Attributes for custom UI
        public override void CreateAttributes()
        {
            // Swaps in the custom attributes that draw the list and call the public toggle and
            // navigation methods below.
            m_attributes = new ValueTreeComponentAttributes(this);
        }

        // Helper to create a unique key for an item
        private string GetKey(GH_Path path, int index) => $"{path}_{index}";

        // Toggle expanded/compact view
        public void ToggleExpandedState()
        {
            // Unlike the other toggles this records no undo event; ExpireLayout makes the
            // attributes re-measure because the compact and expanded views differ in size.
            IsExpanded = !IsExpanded;
            Attributes.ExpireLayout();
            ExpireSolution(true);
        }

        // Toggle between output mode where we filter either the whole tree or the current branch only
        public void ToggleOutputMode()
        {
            RecordUndoEvent("Toggle Output Mode");
            OutputCurrentBranchOnly = !OutputCurrentBranchOnly;
            ExpireSolution(true);
        }

        // Navigate between branches
        public void NextBranch()
        {
            if (BranchCount > 0)
            {
                // Wraps around, so with 3 branches index 2 goes to 0.
                CurrentBranchIndex = (CurrentBranchIndex + 1) % BranchCount;
                Attributes.ExpireLayout();
                ExpireSolution(true);
            }
        }

        public void PreviousBranch()
        {
            if (BranchCount > 0)
            {
                // Adding BranchCount before the modulo keeps the result non-negative: with 3
                // branches, index 0 gives (0 - 1 + 3) % 3 = 2.
                CurrentBranchIndex = (CurrentBranchIndex - 1 + BranchCount) % BranchCount;
                Attributes.ExpireLayout();
                ExpireSolution(true);
            }
        }

        // Toggle selection mode (single/multi)
        public void ToggleSelectionMode()
        {
            RecordUndoEvent("Toggle Selection Mode");
            IsMultiSelect = !IsMultiSelect;

            // If switching from multi to single, keep only the first selected item
            if (!IsMultiSelect && InputTree != null)
            {
                // Scans each branch in index order and keeps only its lowest-index selected key,
                // so one item per branch remains, not one for the whole tree. Keys whose paths are
                // no longer in InputTree are dropped.
                HashSet<string> firstSelectedKeys = new HashSet<string>();
                foreach (GH_Path path in InputTree.Paths)
                {
                    IList branch = InputTree.get_Branch(path);
                    for (int i = 0; i < branch.Count; i++)
                    {
                        if (_selectedItemKeys.Contains(GetKey(path, i)))
                        {
                            firstSelectedKeys.Add(GetKey(path, i));
                            break; // Keep only the first one found in this branch
                        }
                    }
                }
                _selectedItemKeys = firstSelectedKeys;
            }

            ExpireSolution(true);
        }

        // Toggle selection of an individual item
        public void ToggleItemSelection(GH_Path path, int index)
        {
            string key = GetKey(path, index);
            if (IsMultiSelect)
            {
                if (_selectedItemKeys.Contains(key))
                    _selectedItemKeys.Remove(key);
                else
                    _selectedItemKeys.Add(key);
            }
            else
            {
                // Single mode clears every key in this branch and then re-adds the clicked key
                // only if it was not already selected. Clicking the selected item therefore leaves
                // the branch with nothing selected; clicking another item moves the selection to
                // it.
                IList branch = InputTree.get_Branch(path);
                bool currentlySelected = _selectedItemKeys.Contains(key);
                for (int i = 0; i < branch.Count; i++)
                {
                    // Deselect all others in this branch
                    _selectedItemKeys.Remove(GetKey(path, i));
                }
                if (!currentlySelected)
                {
                    _selectedItemKeys.Add(key);
                }
            }
            ExpireSolution(true);
        }

        /// <summary>
        /// Compares total path count, total item count and the set of path strings only. Two trees
        /// with the same paths and total but different branch lengths, such as {0} with 2 items and
        /// {1} with 1 against {0} with 1 and {1} with 2, count as equal, so no keys are pruned.
        /// </summary>
        private bool AreTopologiesEqual(GH_Structure<IGH_Goo> t1, GH_Structure<IGH_Goo> t2)
        {
            if (ReferenceEquals(t1, t2)) return true;
            if (t1 == null || t2 == null) return false;
            if (t1.PathCount != t2.PathCount) return false;
            if (t1.DataCount != t2.DataCount) return false; // Quick check total items

            // Check paths (optional but good)
            if (t1.PathCount == 0) return true; // Both empty
            var t1Paths = new HashSet<string>(t1.Paths.Select(p => p.ToString()));
            return t2.Paths.All(p => t1Paths.Contains(p.ToString()));
        }

        // Input Parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Items", "Items", "Tree of items to display", GH_ParamAccess.tree);
            // Optional so the component solves with nothing connected; SolveInstance then outputs
            // an empty tree.
            pManager[0].Optional = true;
            pManager[0].MutableNickName = false;
        }

        // Output Parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Selected Items", "Selected Items", "The items that are currently selected", GH_ParamAccess.tree);
            pManager[0].MutableNickName = false;
            pManager.HideParameter(1);
        }

        // --- Serialization ---
        // Simple booleans and ints for state persistence
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("IsExpanded", IsExpanded);
            writer.SetBoolean("IsMultiSelect", IsMultiSelect);
            writer.SetBoolean("OutputCurrentBranchOnly", OutputCurrentBranchOnly);
            if (UserDefinedWidth.HasValue) writer.SetSingle("UserDefinedWidth", UserDefinedWidth.Value);
            writer.SetInt32("CurrentBranchIndex", CurrentBranchIndex);

            // Serialize selection keys
            writer.SetInt32("SelectedItemCount", _selectedItemKeys.Count);
            // Keys are written under numbered names after a count, because the writer stores
            // single values; Read walks the same count and names.
            int keyIndex = 0;
            foreach (string key in _selectedItemKeys)
            {
                writer.SetString($"SelectedItemKey_{keyIndex}", key);
                keyIndex++;
            }

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Read mirrors Write's names. The branch index is restored unchecked and is only
            // clamped on the next solve.
            IsExpanded = reader.GetBoolean("IsExpanded");
            IsMultiSelect = reader.GetBoolean("IsMultiSelect");
            OutputCurrentBranchOnly = reader.GetBoolean("OutputCurrentBranchOnly");

            float width = 0f;
            if (reader.TryGetSingle("UserDefinedWidth", ref width) && width > 0 )
                UserDefinedWidth = width;

            CurrentBranchIndex = reader.GetInt32("CurrentBranchIndex");

            // Read selection keys
            _selectedItemKeys.Clear();
            int selectedItemCount = reader.GetInt32("SelectedItemCount");
            for (int i = 0; i < selectedItemCount; i++)
            {
                string key = reader.GetString($"SelectedItemKey_{i}");
                 // Empty keys are skipped, so a missing or blank entry simply drops that
                 // selection.
                 if (!string.IsNullOrEmpty(key))
                {
                    _selectedItemKeys.Add(key);
                }
            }

            return base.Read(reader);
        }


        // --- Solve ---
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> incomingTree;

            // 1. Get incoming data
            DA.GetDataTree(0, out incomingTree);

            // 2. Handle null/empty input
            if (incomingTree == null || incomingTree.IsEmpty)
            {
                // Selection keys are deliberately kept here. Because InputTree is then empty, the
                // next non-empty input is treated as a topology change, which prunes the keys
                // against the new tree.
                if (!InputTree.IsEmpty)
                {
                    InputTree.Clear();
                }
                SelectionStates.Clear();
                DA.SetDataTree(0, new GH_Structure<IGH_Goo>());
                return;
            }

            // 3. Check if topology changed and prune keys
            bool topologyChanged = InputTree.IsEmpty || !AreTopologiesEqual(InputTree, incomingTree);

            // Update InputTree using Duplicate
            InputTree = incomingTree.Duplicate();

            // Pruning keeps only keys that name an existing path and an index below that branch's
            // length. For a branch {0} of 3 items, "{0}_5" is dropped and "{0}_2" is kept.
            if (topologyChanged)
            {
                HashSet<string> validKeys = new HashSet<string>();
                foreach (GH_Path path in InputTree.Paths)
                {
                    IList branch = InputTree.get_Branch(path);
                    for (int i = 0; i < branch.Count; i++)
                    {
                        validKeys.Add(GetKey(path, i));
                    }
                }
                _selectedItemKeys.RemoveWhere(key => !validKeys.Contains(key));
            }

            // 4. Build Selection States for UI using the current _selectedItemKeys
            SelectionStates.Clear();
            foreach (GH_Path path in InputTree.Paths)
            {
                IList branch = InputTree.get_Branch(path);
                List<bool> stateList = new List<bool>();
                for (int i = 0; i < branch.Count; i++)
                {
                    stateList.Add(_selectedItemKeys.Contains(GetKey(path, i)));
                }
                SelectionStates[path] = stateList;
            }

            // Ensure CurrentBranchIndex is valid after update
            if (CurrentBranchIndex >= InputTree.PathCount)
            {
                // Keeps the index inside the new path count so CurrentPath and navigation stay in
                // range; Math.Max guards against a negative index when there are no paths.
                CurrentBranchIndex = Math.Max(0, InputTree.PathCount - 1);
            }

            // Update UI
            Attributes.ExpireLayout();

            // Base output on currently selected values in the UI
            var outTree = new GH_Structure<IGH_Goo>();
            // Both modes keep the input paths on the output and skip branches with no picks, so an
            // output branch exists only where something is selected.
            if(OutputCurrentBranchOnly)
            {
                // Only output the currently selected branch.
                GH_Path pathToOutput = CurrentPath;
                if (InputTree.PathExists(pathToOutput) && SelectionStates.TryGetValue(pathToOutput, out List<bool> states))
                {
                    IList branch = InputTree.get_Branch(pathToOutput);
                    List<IGH_Goo> itemsInBranch = new List<IGH_Goo>();
                    // Bounded by both counts, so a mismatch between the branch and its state list
                    // cannot index past either one.
                    for (int i = 0; i < branch.Count && i < states.Count; i++)
                    {
                        if (states[i])
                            itemsInBranch.Add(branch[i] as IGH_Goo);
                    }
                    if (itemsInBranch.Count > 0)
                        outTree.AppendRange(itemsInBranch, pathToOutput);
                }
            }
            else
            {
                // Output the selected items across all branches.
                foreach (GH_Path path in InputTree.Paths)
                {
                    if (SelectionStates.TryGetValue(path, out List<bool> states))
                    {
                        IList branch = InputTree.get_Branch(path);
                        List<IGH_Goo> itemsInBranch = new List<IGH_Goo>();
                        for (int i = 0; i < branch.Count && i < states.Count; i++)
                        {
                            if (states[i])
                                itemsInBranch.Add(branch[i] as IGH_Goo);
                        }
                        if (itemsInBranch.Count > 0)
                            outTree.AppendRange(itemsInBranch, path);
                    }
                }
            }
            // An empty tree is set when nothing is selected or the current branch has no picks.
            DA.SetDataTree(0, outTree);
        }
    }
}
