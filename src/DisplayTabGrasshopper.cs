/*
 * Shows a Grasshopper data tree as a table of text cells and outputs which cells are picked
 * instead of the incoming values. Cells can be picked one at a time, by whole column or row, or
 * with repeating 0/1 patterns. Each time data flows in, PostProcessData turns every item into
 * text, optionally transposes the tree, and stores it as inputData. It then carries the picked
 * cells over and rewrites the parameter's own data as "True"/"False" text, one value per cell.
 * Picks live in selectedCells as keys made of the path text, an underscore and the item index, and
 * selectionTree is a boolean copy rebuilt from that set. Each editing method changes the set and
 * then calls UpdateOutputs, and most also call RefreshCanvas, which expire and reschedule the
 * solution so the new state reaches the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using NorriNex.Properties;
using System.Linq;

namespace NorriNex
{
    /// <summary>
    /// A floating parameter of text items; its public toggle, pattern, query and getter members are
    /// the entry points for outside callers, and all private helpers work on the shared state
    /// fields below.
    /// </summary>
    public class DisplayTab : GH_Param<GH_String>
    {
        // Store selected cells as string data - each string represents a cell coordinate
        private HashSet<string> selectedCells = new HashSet<string>();

        // Internal data structure to store selection state that can be merged with input data
        private Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Boolean> selectionTree = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Boolean>();

        // Store the input data structure to merge with selection
        private Grasshopper.Kernel.Data.GH_Structure<GH_String> inputData = null;

        /// <summary>
        /// Persisted under the key SelectionEnabled in Write and Read.
        /// </summary>
        public bool selectionEnabled = true;

        /// <summary>
        /// Switched by TogglePointDisplay from the menu, which also resets the attributes' layout;
        /// saved as ShowAsPoints.
        /// </summary>
        public bool showAsPoints = false;

        public int size = 30;

        public bool setWidth = false;
        public float? UserDefinedWidth = null;
        /// <summary>
        /// When true, PostProcessData transposes the incoming tree with FlipDataTree before storing
        /// it, so columns become rows; the FlipData menu item switches it and re-solves.
        /// </summary>
        public bool flipData = false;

        // Scroll properties for the attributes renderer
        public double VerticalScrollRatio
        {
            get => m_verticalScroll;
            // Clamps to the range 0 to 1: setting 1.4 stores 1.0 and -0.2 stores 0.0.
            set => m_verticalScroll = Math.Max(0.0, Math.Min(1.0, value));
        }

        public double HorizontalScrollRatio
        {
            get => m_horizontalScroll;
            // Same clamp as the vertical ratio; Read writes both backing fields directly, which
            // does not pass through this clamp.
            set => m_horizontalScroll = Math.Max(0.0, Math.Min(1.0, value));
        }

        // Backing fields for scroll properties
        private double m_verticalScroll = 0.0;
        private double m_horizontalScroll = 0.0;

        /// <summary>
        /// Registers the object under the Wizard tab's "B | Extra" panel, with the same name and
        /// nickname.
        /// </summary>
        public DisplayTab()
          : base(new GH_InstanceDescription("Display Table", "Display Table", "Display Table data with selection", "Wizard", "B | Extra"))
        {
        }

        public override void CreateAttributes()
        {
            // The type checks on Attributes in PostProcessData and TogglePointDisplay rely on this
            // override so that ResetLayoutFlag can be reached.
            m_attributes = new DisplayTextAttributes(this);
        }

        /// <summary>
        /// Grasshopper matches saved objects to this type by this id, so changing it stops existing
        /// documents from loading the table.
        /// </summary>
        public override Guid ComponentGuid => new Guid("06977ACB-A389-46A3-9C72-DBA2E8EBC859");

        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        /// <summary>
        /// Places the icon in the sixth exposure group of the panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Decodes the embedded w_tab resource bytes into a new bitmap every time the
                // property is read.
                using (var ms = new System.IO.MemoryStream(Properties.Resources.w_tab))
                {
                    return new System.Drawing.Bitmap(ms);
                }
            }
        }

        // Toggle column selection
        public void ToggleColumnSelection(int columnIndex)
        {
            // Without stored input there are no columns to address, so the call does nothing; the
            // column index is the branch's position in the tree's path order, not a path number.
            if (inputData == null || inputData.IsEmpty) return;

            var paths = inputData.Paths.ToList();
            // Out-of-range indices are ignored rather than thrown.
            if (columnIndex < 0 || columnIndex >= paths.Count) return;

            var path = paths[columnIndex];
            var branch = inputData.get_Branch(path);

            // Check if all cells in this column are selected
            bool allSelected = true;
            // A column counts as fully selected only if every row key is in the set; an empty
            // branch stays "all selected", and the toggle loop then has no rows to touch.
            for (int rowIndex = 0; rowIndex < branch.Count; rowIndex++)
            {
                // Keys follow the shared format of path text, '_' and row index, e.g. "{0;1}_2"
                // for item 2 of path {0;1}.
                string cellKey = $"{path}_{rowIndex}";
                if (!selectedCells.Contains(cellKey))
                {
                    allSelected = false;
                    break;
                }
            }

            // Toggle all cells in the column
            for (int rowIndex = 0; rowIndex < branch.Count; rowIndex++)
            {
                string cellKey = $"{path}_{rowIndex}";
                // The whole column moves to one state: if every cell was selected they are all
                // cleared, otherwise all become selected, so a column with rows 0 and 2 picked out
                // of 3 ends with all three picked.
                if (allSelected)
                {
                    selectedCells.Remove(cellKey);
                }
                else
                {
                    selectedCells.Add(cellKey);
                }
                // Keeps the boolean tree in step cell by cell; UpdateOutputs below rebuilds it
                // from the set in any case.
                UpdateSelectionInTree(cellKey, !allSelected);
            }

            // Rebuilds the boolean tree and expires the solution so PostProcessData rewrites the
            // output; RefreshCanvas then schedules another solve on the document.
            UpdateOutputs();
            RefreshCanvas();
        }

        // Toggle row selection
        public void ToggleRowSelection(int rowIndex)
        {
            // A row is the same item index taken across every branch; branches shorter than the
            // row index are skipped in both passes, so ragged trees are handled.
            if (inputData == null || inputData.IsEmpty) return;

            var paths = inputData.Paths.ToList();

            // Check if all cells in this row are selected
            bool allSelected = true;
            // If no branch reaches rowIndex, allSelected stays true and no cell changes, though
            // the outputs are still refreshed.
            for (int colIndex = 0; colIndex < paths.Count; colIndex++)
            {
                var path = paths[colIndex];
                var branch = inputData.get_Branch(path);
                if (rowIndex < branch.Count)
                {
                    string cellKey = $"{path}_{rowIndex}";
                    if (!selectedCells.Contains(cellKey))
                    {
                        allSelected = false;
                        break;
                    }
                }
            }

            // Toggle all cells in the row
            for (int colIndex = 0; colIndex < paths.Count; colIndex++)
            {
                var path = paths[colIndex];
                var branch = inputData.get_Branch(path);
                if (rowIndex < branch.Count)
                {
                    string cellKey = $"{path}_{rowIndex}";
                    if (allSelected)
                    {
                        selectedCells.Remove(cellKey);
                    }
                    else
                    {
                        selectedCells.Add(cellKey);
                    }
                    UpdateSelectionInTree(cellKey, !allSelected);
                }
            }

            UpdateOutputs();
            RefreshCanvas();
        }

        // Show pattern dialog for column/row selection
        public void ShowPatternDialog(bool isColumn, int index)
        {
            // Builds a small modal dialog in code; the text box starts with "10", and the typed
            // pattern is applied to the column or row at index only when OK is pressed.
            using (var form = new Form())
            {
                form.Text = isColumn ? "Column Pattern Selection" : "Row Pattern Selection";
                form.Size = new Size(300, 150);
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;

                var label = new Label()
                {
                    Text = "Enter pattern (1=select, 0=deselect):",
                    Location = new System.Drawing.Point(10, 10),
                    Size = new Size(250, 20)
                };
                var textBox = new TextBox()
                {
                    Location = new System.Drawing.Point(10, 35),
                    Size = new Size(250, 25),
                    Text = "10" // Default pattern
                };
                var okButton = new Button()
                {
                    Text = "OK",
                    Location = new System.Drawing.Point(105, 70),
                    Size = new Size(75, 25),
                    DialogResult = DialogResult.OK
                };
                var cancelButton = new Button()
                {
                    Text = "Cancel",
                    Location = new System.Drawing.Point(190, 70),
                    Size = new Size(75, 25),
                    DialogResult = DialogResult.Cancel
                };
                form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
                // Enter triggers OK and Escape triggers Cancel through these two properties.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                // Cancel or the close box leaves the selection untouched.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Surrounding whitespace is trimmed; any other character, including inner
                    // spaces, fails validation and shows a warning instead of changing the
                    // selection.
                    string pattern = textBox.Text.Trim();
                    if (!string.IsNullOrEmpty(pattern) && pattern.All(c => c == '0' || c == '1'))
                    {
                        ApplyPattern(pattern, isColumn, index);
                    }
                    else
                    {
                        MessageBox.Show("Pattern must contain only 0 and 1 characters.", "Invalid Pattern", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        // Apply pattern to column or row
        private void ApplyPattern(string pattern, bool isColumn, int index)
        {
            // An empty pattern would make the modulo below divide by zero, so it is rejected here
            // along with missing data.
            if (inputData == null || inputData.IsEmpty || string.IsNullOrEmpty(pattern)) return;

            var paths = inputData.Paths.ToList();

            if (isColumn)
            {
                // Column mode uses the branch at position index; row mode instead uses item number
                // index in every branch.
                if (index < 0 || index >= paths.Count) return;
                var path = paths[index];
                var branch = inputData.get_Branch(path);

                for (int rowIndex = 0; rowIndex < branch.Count; rowIndex++)
                {
                    string cellKey = $"{path}_{rowIndex}";
                    // The pattern repeats down the column: with "10" and five rows, rows 0, 2 and
                    // 4 are selected and rows 1 and 3 are cleared. Unlike the toggles, every cell
                    // is set explicitly, so earlier picks in the column are overwritten.
                    bool shouldSelect = pattern[rowIndex % pattern.Length] == '1';
                    if (shouldSelect)
                    {
                        selectedCells.Add(cellKey);
                    }
                    else
                    {
                        selectedCells.Remove(cellKey);
                    }
                    UpdateSelectionInTree(cellKey, shouldSelect);
                }
            }
            else
            {
                for (int colIndex = 0; colIndex < paths.Count; colIndex++)
                {
                    var path = paths[colIndex];
                    var branch = inputData.get_Branch(path);
                    // Branches too short for this row are skipped, but colIndex still advances, so
                    // the pattern position stays tied to the column position.
                    if (index < branch.Count)
                    {
                        string cellKey = $"{path}_{index}";
                        // Here the pattern repeats across columns: "110" over four columns selects
                        // columns 0, 1 and 3 in this row and clears column 2.
                        bool shouldSelect = pattern[colIndex % pattern.Length] == '1';
                        if (shouldSelect)
                        {
                            selectedCells.Add(cellKey);
                        }
                        else
                        {
                            selectedCells.Remove(cellKey);
                        }
                        UpdateSelectionInTree(cellKey, shouldSelect);
                    }
                }
            }

            UpdateOutputs();
            RefreshCanvas();
        }

        // Force canvas refresh
        private void RefreshCanvas()
        {
            // Walks from this parameter's attributes up to the owning document and asks it to
            // solve again after 1 ms; a missing link anywhere along the way makes this a no-op.
            if (Attributes != null)
            {
                var topLevel = Attributes.GetTopLevel;
                if (topLevel?.DocObject != null)
                {
                    topLevel.DocObject.OnPingDocument()?.ScheduleSolution(1);
                }
            }
        }

        // Create internal boolean tree that matches input data structure
        private void CreateInternalBooleanTree()
        {
            // Replaced before the empty check, so with no input the tree ends up empty rather than
            // keeping stale branches.
            selectionTree = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Boolean>();

            if (inputData == null || inputData.IsEmpty) return;

            foreach (Grasshopper.Kernel.Data.GH_Path path in inputData.Paths)
            {
                var branch = inputData.get_Branch(path);
                var booleanList = new List<Grasshopper.Kernel.Types.GH_Boolean>();

                for (int itemIndex = 0; itemIndex < branch.Count; itemIndex++)
                {
                    // Check if this cell is in our selection set
                    string cellKey = $"{path}_{itemIndex}";
                    // A cell is true exactly when its key is in selectedCells, so the tree mirrors
                    // the set as it stands at the time of the call.
                    bool isSelected = selectedCells.Contains(cellKey);

                    booleanList.Add(new Grasshopper.Kernel.Types.GH_Boolean(isSelected));
                }

                // Branches keep the same paths and item counts as inputData, which is what lets
                // UpdateSelectionInTree find cells by path text and index.
                selectionTree.AppendRange(booleanList, path);
            }
        }

        // Toggle selection of a specific cell
        public void ToggleCellSelection(string cellKey)
        {
            // Keys are not checked against the data here; a key for a cell that does not exist
            // joins the set, has no effect on the tree, and is dropped during the next
            // PostProcessData.
            if (selectedCells.Contains(cellKey))
            {
                selectedCells.Remove(cellKey);
            }
            else
            {
                selectedCells.Add(cellKey);
            }

            // Update the boolean structure
            UpdateSelectionInTree(cellKey, selectedCells.Contains(cellKey));

            UpdateOutputs();
            RefreshCanvas();
        }

        // Update selection state in the boolean tree
        private void UpdateSelectionInTree(string cellKey, bool selected)
        {
            // Extract path and index from cell key
            if (string.IsNullOrEmpty(cellKey)) return;

            // The key is split on '_' and all parts but the last are joined back, so path text
            // containing underscores still matches; "{0;1}_3" gives the path "{0;1}" and index 3.
            var parts = cellKey.Split('_');
            if (parts.Length < 2) return;

            // Reconstruct path string and index
            string pathStr = string.Join("_", parts.Take(parts.Length - 1));
            int indexStr;
            // A last part that is not an integer leaves the tree unchanged.
            if (!int.TryParse(parts[parts.Length - 1], out indexStr)) return;

            // Find the matching branch and update
            foreach (Grasshopper.Kernel.Data.GH_Path path in selectionTree.Paths)
            {
                // Paths are matched by their text form in a linear scan over the branches.
                if (path.ToString() == pathStr)
                {
                    var branch = selectionTree.get_Branch(path);
                    // Out-of-range indices are ignored; the scan stops at the first matching path
                    // either way.
                    if (indexStr >= 0 && indexStr < branch.Count)
                    {
                        branch[indexStr] = new Grasshopper.Kernel.Types.GH_Boolean(selected);
                    }
                    break;
                }
            }
        }

        // Check if a cell is selected
        public bool IsCellSelected(string cellKey)
        {
            // Lookup is by exact key text, so callers must build keys the same way this class
            // does: path text, '_', item index.
            return selectedCells.Contains(cellKey);
        }

        // Update outputs
        private void UpdateOutputs()
        {
            // Update the selection tree to match current input data structure
            CreateInternalBooleanTree();
            // ExpireSolution(true) recomputes right away, which runs PostProcessData and rebuilds
            // the tree once more against the current input.
            ExpireSolution(true);
        }

        // Validate and clean up selections after data restoration
        private void ValidateRestoredSelections()
        {
            // With no data every stored key is stale, so the whole set is emptied.
            if (inputData == null || inputData.IsEmpty)
            {
                selectedCells.Clear();
                return;
            }

            // Build set of valid cell keys based on current data structure
            var validKeys = new HashSet<string>();
            foreach (var path in inputData.Paths)
            {
                var branch = inputData.get_Branch(path);
                for (int i = 0; i < branch.Count; i++)
                {
                    // Keys are generated exactly as everywhere else, so set membership can be
                    // compared by text.
                    validKeys.Add($"{path}_{i}");
                }
            }

            // Remove any selected cells that are no longer valid
            selectedCells.RemoveWhere(key => !validKeys.Contains(key));
        }

        /// <summary>
        /// Runs on each solve after the parameter has gathered its incoming data. It copies that
        /// data into inputData and carries the selection over. It then overwrites the parameter's
        /// own data with the selection, so downstream objects receive "True"/"False" text per cell
        /// instead of the original values.
        /// </summary>
        public override void PostProcessData()
        {
            // Base processing runs first, and everything below reads VolatileData after it.
            base.PostProcessData(); // Call base class first
            
            // Store the input data (possibly flipped)
            bool structureChanged = false;
            GH_Structure<GH_String> processedData = null;

            // Get and convert input data
            if (VolatileData != null && !VolatileData.IsEmpty)
            {
                processedData = new GH_Structure<GH_String>();
                foreach (GH_Path path in VolatileData.Paths)
                {
                    var branch = VolatileData.get_Branch(path);
                    var stringBranch = new List<GH_String>();

                    foreach (var item in branch)
                    {
                        // Every item is stored as its ToString text, and a null item becomes an
                        // empty string, so the table holds plain strings whatever type arrived.
                        var stringValue = item?.ToString() ?? "";
                        stringBranch.Add(new GH_String(stringValue));
                    }

                    processedData.AppendRange(stringBranch, path);
                }
            }

            // Check if data flip is enabled
            if (flipData == true)
            {
                // The transposed tree is what gets stored, shown, exported to CSV and used for
                // cell keys, so while this flag is on, keys refer to the flipped paths {0}, {1}
                // and so on.
                processedData = FlipDataTree(processedData);
            }

            // Assumed changed unless the check below finds the old and new trees have the same
            // shape; a first run, or empty input on either side, therefore counts as changed.
            structureChanged = true;

            // Check if structure changed (different paths or counts)
            if (inputData != null && processedData != null &&
                inputData.PathCount == processedData.PathCount &&
                BranchesHaveSameItemCounts(inputData, processedData))
            {
                // Same shape means the same number of branches with equal item counts in the same
                // order; path names and cell text may differ.
                structureChanged = false;

                // Structure is same but content may have changed - preserve selections intelligently
                // Create mapping from old data to new data for content-sensitive preservation
                var newSelectedCells = new HashSet<string>();
                var oldPaths = inputData.Paths.ToList();
                var newPaths = processedData.Paths.ToList();

                // Selection is carried over by position: the i-th old branch maps to the i-th new
                // branch whatever their paths, so if paths {0} and {1} become {5} and {6}, a pick
                // on "{0}_2" becomes "{5}_2".
                for (int pathIdx = 0; pathIdx < oldPaths.Count; pathIdx++)
                {
                    var oldPath = oldPaths[pathIdx];
                    var newPath = newPaths[pathIdx];
                    var oldBranch = inputData.get_Branch(oldPath);

                    for (int itemIdx = 0; itemIdx < oldBranch.Count; itemIdx++)
                    {
                        string oldCellKey = $"{oldPath}_{itemIdx}";
                        if (selectedCells.Contains(oldCellKey))
                        {
                            // This cell was selected - keep it at the same position in the new data
                            string newCellKey = $"{newPath}_{itemIdx}";
                            newSelectedCells.Add(newCellKey);
                        }
                    }
                }

                // Update selection to preserve content-sensitive mapping
                selectedCells = newSelectedCells;
            }

            // Set the data for DisplayTextAttributes access
            inputData = processedData;

            // Validate that restored selections are still valid
            ValidateRestoredSelections();

            // Reset layout if structure changed
            if (structureChanged)
            {
                // Reset justification flag in attributes
                if (Attributes is DisplayTextAttributes attrs)
                {
                    // Layout is reset only when the shape changed, so ordinary value updates keep
                    // the current layout; ResetLayoutFlag is reachable only through the attributes
                    // type set in CreateAttributes.
                    attrs.ResetLayoutFlag();
                }
                Attributes.ExpireLayout();
            }

            // Create the internal boolean tree to match input structure
            if (inputData != null && !inputData.IsEmpty)
            {
                // Rebuilt from the pruned set so its branches match the new inputData.
                CreateInternalBooleanTree();
            }
            else
            {
                // Clear selection if no input data
                selectionTree = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Boolean>();
                // Empty input drops every pick, so data connected later starts with no selection.
                selectedCells.Clear();
            }

            // Update VolatileData to reflect current selection state (for potential other components)
            m_data.Clear();

            // Convert selection tree to GH_String format to match VolatileData type
            if (!selectionTree.IsEmpty)
            {
                // The output keeps the input tree's paths and item counts, with each value "True"
                // or "False" as bool.ToString produces it; an empty tree leaves the parameter with
                // no data.
                foreach (Grasshopper.Kernel.Data.GH_Path path in selectionTree.Paths)
                {
                    var branch = selectionTree.get_Branch(path);
                    var stringBranch = new List<GH_String>();

                    foreach (GH_Boolean boolVal in branch)
                    {
                        // Convert boolean to string
                        stringBranch.Add(new GH_String(boolVal.Value.ToString()));
                    }

                    m_data.AppendRange(stringBranch, path);
                }
            }
        }

        // Get selection data as boolean tree
        public Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Boolean> GetSelectionData()
        {
            // Returns the live tree rather than a copy, so a caller that changes it alters this
            // parameter's state until the next rebuild.
            return selectionTree;
        }

        // Get the input data
        public Grasshopper.Kernel.Data.GH_Structure<GH_String> GetInputData()
        {
            // Returns the stored and possibly flipped text tree; it is null before the first solve
            // and whenever the input is empty.
            return inputData;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // The standard parameter items come first, followed by the table's own options.
            Menu_AppendWireDisplay(menu);
            Menu_AppendDisconnectWires(menu);
            Menu_AppendSimplifyParameter(menu);

            // Shown checked while flipData is on.
            GH_DocumentObject.Menu_AppendItem(menu, "Flip DataTree", FlipData, true, flipData);

            // Export is enabled only when there is stored data to write.
            bool hasData = inputData != null && !inputData.IsEmpty;
            GH_DocumentObject.Menu_AppendItem(menu, "Save CSV File", SaveCsv, hasData);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // Both pattern items are always enabled; the methods behind them return silently when
            // there is no data.
            GH_DocumentObject.Menu_AppendItem(menu, "Apply Row Pattern to All", ApplyRowPatternToAll, true);
            GH_DocumentObject.Menu_AppendItem(menu, "Apply Column Pattern to All", ApplyColumnPatternToAll, true);

            GH_DocumentObject.Menu_AppendSeparator(menu);

            GH_DocumentObject.Menu_AppendItem(menu, "Clear Selection", ClearSelection, true);
            // Shown checked while showAsPoints is on.
            GH_DocumentObject.Menu_AppendItem(menu, "Show as Points", TogglePointDisplay, true, showAsPoints);
            GH_DocumentObject.Menu_AppendSeparator(menu);
        }

        private void FlipData(object sender, EventArgs e)
        {
            // Only the flag changes here; the transposition happens in PostProcessData during the
            // solve this call triggers.
            flipData = !flipData;
            ExpireSolution(true);
        }

        private void TogglePointDisplay(object sender, EventArgs e)
        {
            // Toggle the display mode
            showAsPoints = !showAsPoints;

            // Reset layout to force resize calculation
            if (Attributes is DisplayTextAttributes attrs)
            {
                // Clearing the layout flag and expiring the layout make the attributes size
                // themselves again for the new display mode.
                attrs.ResetLayoutFlag();
            }
            Attributes.ExpireLayout();
            ExpireSolution(true);
        }

        private void ApplyRowPatternToAll(object sender, EventArgs e)
        {
            // Builds the same dialog as ShowPatternDialog, but the pattern is applied to every row
            // at once.
            using (var form = new Form())
            {
                form.Text = "Apply Row Pattern to All";
                form.Size = new Size(300, 150);
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;

                var label = new Label()
                {
                    Text = "Enter pattern (1=select, 0=deselect):",
                    Location = new System.Drawing.Point(10, 10),
                    Size = new Size(250, 20)
                };

                var textBox = new TextBox()
                {
                    Location = new System.Drawing.Point(10, 35),
                    Size = new Size(250, 25),
                    Text = "10"
                };

                var okButton = new Button()
                {
                    Text = "OK",
                    Location = new System.Drawing.Point(105, 70),
                    Size = new Size(75, 25),
                    DialogResult = DialogResult.OK
                };

                var cancelButton = new Button()
                {
                    Text = "Cancel",
                    Location = new System.Drawing.Point(190, 70),
                    Size = new Size(75, 25),
                    DialogResult = DialogResult.Cancel
                };

                form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    string pattern = textBox.Text.Trim();
                    // Same validation as the single-line dialog: only 0 and 1 remain after
                    // trimming.
                    if (!string.IsNullOrEmpty(pattern) && pattern.All(c => c == '0' || c == '1'))
                    {
                        ApplyPatternToAllRows(pattern);
                    }
                    else
                    {
                        MessageBox.Show("Pattern must contain only 0 and 1 characters.", "Invalid Pattern",
                                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private GH_Structure<GH_String> FlipDataTree(GH_Structure<GH_String> originalTree)
        {
            // Null or empty trees pass through unchanged, which is how empty input stays null
            // after flipping.
            if (originalTree == null || originalTree.IsEmpty) return originalTree;

            var flippedTree = new GH_Structure<GH_String>();
            var originalPaths = originalTree.Paths;
            // The longest branch sets how many branches the result has; DefaultIfEmpty keeps Max
            // from throwing on a tree with no branches.
            var maxItems = originalTree.Branches.Select(b => b.Count).DefaultIfEmpty(0).Max();

            // If every branch is empty there is nothing to transpose, and the original tree is
            // kept.
            if (maxItems == 0) return originalTree;

            // For each item index (becomes new path)
            for (int itemIndex = 0; itemIndex < maxItems; itemIndex++)
            {
                // Output paths are single-index paths {0}, {1} and so on, so the original path
                // names are lost after flipping.
                var newPath = new GH_Path(itemIndex);
                var newBranch = new List<GH_String>();

                // Gather items from each original path at this index
                for (int pathIndex = 0; pathIndex < originalPaths.Count; pathIndex++)
                {
                    var originalBranch = originalTree.get_Branch(originalPaths[pathIndex]);

                    // Shorter branches are padded with empty strings so every new branch has one
                    // item per original branch; {0}:[a,b,c] and {1}:[d] become {0}:[a,d],
                    // {1}:[b,""] and {2}:[c,""].
                    if (itemIndex < originalBranch.Count)
                    {
                        // An item that is not text is also replaced by an empty string.
                        newBranch.Add(originalBranch[itemIndex] as GH_String ?? new GH_String(""));
                    }
                    else
                    {
                        newBranch.Add(new GH_String(""));
                    }
                }

                flippedTree.AppendRange(newBranch, newPath);
            }

            return flippedTree;
        }

        private void ApplyColumnPatternToAll(object sender, EventArgs e)
        {
            // Builds the same dialog again, this time applying the pattern down every column.
            using (var form = new Form())
            {
                form.Text = "Apply Column Pattern to All";
                form.Size = new Size(300, 150);
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;

                var label = new Label()
                {
                    Text = "Enter pattern (1=select, 0=deselect):",
                    Location = new System.Drawing.Point(10, 10),
                    Size = new Size(250, 20)
                };

                var textBox = new TextBox()
                {
                    Location = new System.Drawing.Point(10, 35),
                    Size = new Size(250, 25),
                    Text = "10"
                };

                var okButton = new Button()
                {
                    Text = "OK",
                    Location = new System.Drawing.Point(105, 70),
                    Size = new Size(75, 25),
                    DialogResult = DialogResult.OK
                };

                var cancelButton = new Button()
                {
                    Text = "Cancel",
                    Location = new System.Drawing.Point(190, 70),
                    Size = new Size(75, 25),
                    DialogResult = DialogResult.Cancel
                };

                form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    string pattern = textBox.Text.Trim();
                    if (!string.IsNullOrEmpty(pattern) && pattern.All(c => c == '0' || c == '1'))
                    {
                        ApplyPatternToAllColumns(pattern);
                    }
                    else
                    {
                        MessageBox.Show("Pattern must contain only 0 and 1 characters.", "Invalid Pattern",
                                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private void ApplyPatternToAllRows(string pattern)
        {
            // Rejecting an empty pattern here keeps the modulo below from dividing by zero.
            if (inputData == null || inputData.IsEmpty || string.IsNullOrEmpty(pattern)) return;

            var paths = inputData.Paths.ToList();
            // Rows run up to the longest branch; shorter branches are skipped in the rows they do
            // not reach.
            int maxRows = paths.Select(path => inputData.get_Branch(path).Count).DefaultIfEmpty(0).Max();

            for (int rowIndex = 0; rowIndex < maxRows; rowIndex++)
            {
                for (int colIndex = 0; colIndex < paths.Count; colIndex++)
                {
                    var path = paths[colIndex];
                    var branch = inputData.get_Branch(path);

                    if (rowIndex < branch.Count)
                    {
                        string cellKey = $"{path}_{rowIndex}";
                        // The pattern is indexed by column, so every row gets the same column
                        // pattern: "10" over three columns selects columns 0 and 2 in all rows and
                        // clears column 1.
                        bool shouldSelect = pattern[colIndex % pattern.Length] == '1';

                        if (shouldSelect)
                            selectedCells.Add(cellKey);
                        else
                            selectedCells.Remove(cellKey);

                        UpdateSelectionInTree(cellKey, shouldSelect);
                    }
                }
            }

            UpdateOutputs();
            RefreshCanvas();
        }

        private void ApplyPatternToAllColumns(string pattern)
        {
            if (inputData == null || inputData.IsEmpty || string.IsNullOrEmpty(pattern)) return;

            var paths = inputData.Paths.ToList();

            for (int colIndex = 0; colIndex < paths.Count; colIndex++)
            {
                var path = paths[colIndex];
                var branch = inputData.get_Branch(path);

                for (int rowIndex = 0; rowIndex < branch.Count; rowIndex++)
                {
                    string cellKey = $"{path}_{rowIndex}";
                    // Indexed by row, so every column gets the same row pattern: "10" selects rows
                    // 0, 2, 4 and so on in each column and clears the rest.
                    bool shouldSelect = pattern[rowIndex % pattern.Length] == '1';

                    if (shouldSelect)
                        selectedCells.Add(cellKey);
                    else
                        selectedCells.Remove(cellKey);

                    UpdateSelectionInTree(cellKey, shouldSelect);
                }
            }

            UpdateOutputs();
            RefreshCanvas();
        }

        private void ClearSelection(object sender, EventArgs e)
        {
            // Both the set and the tree are cleared; UpdateOutputs then rebuilds the tree from the
            // now empty set and re-solves, and no separate RefreshCanvas call follows.
            selectedCells.Clear();

            // Clear the selection tree
            foreach (Grasshopper.Kernel.Data.GH_Path path in selectionTree.Paths)
            {
                var branch = selectionTree.get_Branch(path);
                for (int i = 0; i < branch.Count; i++)
                {
                    branch[i] = new Grasshopper.Kernel.Types.GH_Boolean(false);
                }
            }

            UpdateOutputs();
        }

        // Helper method to check if branches have same item counts
        private bool BranchesHaveSameItemCounts(GH_Structure<GH_String> treeA, GH_Structure<GH_String> treeB)
        {
            // Branches are compared by their position in the list, not by path, which matches how
            // PostProcessData remaps selections by position.
            var branchesA = treeA.Branches;
            var branchesB = treeB.Branches;

            if (branchesA.Count != branchesB.Count) return false;

            for (int i = 0; i < branchesA.Count; i++)
            {
                if (branchesA[i].Count != branchesB[i].Count) return false;
            }

            return true;
        }

        // Serialization support for selection state
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Store selection state
            writer.SetBoolean("SelectionEnabled", selectionEnabled);
            // The stored fields are selection mode, point mode, both scroll ratios and the cell
            // keys.
            writer.SetBoolean("ShowAsPoints", showAsPoints);

            // Store scroll state
            writer.SetDouble("VerticalScroll", m_verticalScroll);
            writer.SetDouble("HorizontalScroll", m_horizontalScroll);

            // Store selected cells as string array
            if (selectedCells != null && selectedCells.Count > 0)
            {
                // Keys are written as a count plus one entry per key named SelectedCell_0,
                // SelectedCell_1 and so on; the order follows the set's enumeration and carries no
                // meaning.
                writer.SetInt32("SelectedCellsCount", selectedCells.Count);
                int i = 0;
                foreach (string cellKey in selectedCells)
                {
                    writer.SetString($"SelectedCell_{i}", cellKey);
                    i++;
                }
            }
            else
            {
                // A zero count is written explicitly so Read restores an empty selection.
                writer.SetInt32("SelectedCellsCount", 0);
            }

            // The base class writes its own fields after these.
            return base.Write(writer);
        }

        /// <summary>
        /// Each TryGet assigns only on success, so a missing key leaves the field's current value
        /// in place.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Restore selection state
            reader.TryGetBoolean("SelectionEnabled", ref selectionEnabled);

            // Restore display mode
            reader.TryGetBoolean("ShowAsPoints", ref showAsPoints);

            // Restore scroll state
            reader.TryGetDouble("VerticalScroll", ref m_verticalScroll);
            // Scroll values go straight into the backing fields, so the 0 to 1 clamp of the
            // properties is not applied to them.
            reader.TryGetDouble("HorizontalScroll", ref m_horizontalScroll);

            // Clear current selection
            selectedCells.Clear();

            // Restore string data array
            int count = 0;
            // Without a stored count, count stays 0 and no keys are read.
            reader.TryGetInt32("SelectedCellsCount", ref count);

            for (int i = 0; i < count; i++)
            {
                string cellKeyName = $"SelectedCell_{i}";
                string cellKey = string.Empty;
                // Missing or empty entries are skipped, so a partly written list still restores
                // the keys that are present.
                if (reader.TryGetString(cellKeyName, ref cellKey))
                {
                    if (!string.IsNullOrEmpty(cellKey))
                    {
                        // Restored keys are not checked against the data here; the next
                        // PostProcessData prunes any that no longer match a cell.
                        selectedCells.Add(cellKey);
                    }
                }
            }

            return base.Read(reader);
        }

        // Save the current table to a CSV file
        private void SaveCsv(object sender, EventArgs e)
        {
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                saveFileDialog.DefaultExt = "csv";
                saveFileDialog.AddExtension = true;

                // Cancelling the dialog writes nothing.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Exports the stored table, so a flipped tree is written in its flipped
                        // layout.
                        var volatileData = inputData;

                        // With no data the method returns without creating a file, even though a
                        // file name was chosen.
                        if (volatileData == null || volatileData.IsEmpty)
                            return;

                        var paths = volatileData.Paths.ToList();
                        if (paths.Count == 0)
                            return;

                        // Calculate max rows across all branches
                        int maxRows = paths.Select(path => volatileData.get_Branch(path).Count).DefaultIfEmpty(0).Max();

                        // The file is overwritten rather than appended, and is written as UTF-8
                        // with the byte order mark that Encoding.UTF8 emits.
                        using (var writer = new System.IO.StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.UTF8))
                        {
                            // Write header row
                            var headerLine = new List<string>();
                            for (int col = 0; col < paths.Count; col++)
                            {
                                var branch = volatileData.get_Branch(paths[col]);
                                // Each branch is one CSV column and its first item becomes the
                                // header; an empty branch, or a first item that is not text, gets
                                // "Column n" counting from 1.
                                string headerValue = branch.Count > 0 ?
                                    (branch[0] as GH_String)?.Value ?? $"Column {col + 1}" :
                                    $"Column {col + 1}";

                                // Escape quotes and wrap in quotes
                                headerLine.Add($"\"{headerValue.Replace("\"", "\"\"")}\"");
                            }
                            writer.WriteLine(string.Join(",", headerLine));

                            // Write data rows
                            for (int row = 1; row < maxRows; row++)
                            {
                                // Data rows start at index 1 because index 0 went to the header;
                                // {0}:[Name,A,B] and {1}:[Age,3] give the header "Name","Age",
                                // then "A","3" and "B","".
                                var dataLine = new List<string>();
                                for (int col = 0; col < paths.Count; col++)
                                {
                                    var branch = volatileData.get_Branch(paths[col]);
                                    string value = "";
                                    // Missing cells in shorter branches are written as empty
                                    // quoted fields, so every line has one field per column.
                                    if (row < branch.Count && branch[row] is GH_String stringValue)
                                    {
                                        value = stringValue.Value;
                                    }

                                    // Escape quotes and wrap in quotes
                                    dataLine.Add($"\"{value.Replace("\"", "\"\"")}\"");
                                }
                                writer.WriteLine(string.Join(",", dataLine));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while writing, such as a locked or read-only file, is
                        // reported in a message box instead of being thrown to the caller.
                        MessageBox.Show("Could not save CSV file: " + ex.Message, "Save CSV File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                       
                    }
                }
            }
       }
    }
}
