/*
 * Holds the table state (row and column counts, header strings, cell strings and display width),
 * outputs it as a text data tree and stores it in the Grasshopper document. UpdateTableDimensions
 * resizes ColumnHeaders and each TableData row to the counts; the attributes class indexes those
 * lists directly, so they must match the counts before any layout or render. The count setters,
 * called from the context menu, record undo, resize, re-layout and refresh the canvas. Write and
 * Read store the counts, width, headers and every cell under indexed keys, and Read rebuilds the
 * lists before filling them.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using Grasshopper;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorriNex
{
    public class ResizableTableComponent : GH_Component
    {
        // Stored properties that are bound to UI controls.
        // When these properties change, we recalculate geometry.
        public int RowCount
        {
            get => _rowCount;
            set
            {
                // Values below 1 are clamped, so 0 or a negative number gives 1 row.
                int newRows = Math.Max(1, value);
                // An unchanged value returns before any undo record or redraw.
                if (_rowCount == newRows) return;
                RecordUndoEvent("Set Row Count");
                _rowCount = newRows;
                // The lists are resized before the layout expires, so the next Layout and Render
                // see matching data.
                UpdateTableDimensions();
                Attributes.ExpireLayout();
                Instances.ActiveCanvas.Refresh();
            }
        }

        public int ColumnCount
        {
            get => _columnCount;
            set
            {
                // Values below 1 are clamped to 1, as for rows.
                int newCols = Math.Max(1, value);
                if (_columnCount == newCols) return;
                RecordUndoEvent("Set Column Count");
                _columnCount = newCols;
                UpdateTableDimensions();
                Attributes.ExpireLayout();
                Instances.ActiveCanvas.Refresh();
            }
        }

        /// <summary>
        /// Starts with three names to match the default column count of 3.
        /// </summary>
        public List<string> ColumnHeaders { get; private set; } = new List<string> { "Header A", "Header B", "Header C" };
        /// <summary>
        /// Starts empty and is filled to the default 5 by 3 grid in the constructor.
        /// </summary>
        public List<List<string>> TableData { get; private set; } = new List<List<string>>();

        // Used by both the attributes class (for layout) and the Write/Read methods.
        public float? UserDefinedWidth { get; set; } = 400.0f;

        // Backing fields use sensible defaults to avoid desync emptiness
        private int _rowCount = 5;
        private int _columnCount = 3;

        public ResizableTableComponent()
          : base("Create Table", "CreateTable",
              "Table with editable cells and headers, and a data tree output.",
               "Wizard", "B | Extra")
        {
            // Initialize grid to default dims so serialization has values
            UpdateTableDimensions();
        }

        /// <summary>
        /// Grasshopper identifies this component type in saved files by this value, so changing it
        /// breaks loading of existing documents.
        /// </summary>
        public override Guid ComponentGuid => new Guid("015C9EDC-FC0A-41A6-8731-06641368C289");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ctable;
        public override GH_Exposure Exposure => GH_Exposure.senary;
        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        public override void CreateAttributes()
        {
            // Replaces the default attributes so the table drawing and in-place editing are used.
            m_attributes = new ResizableTableAttributes(this);
        }

        /// <summary>
        /// Trims or pads from the end, so leading headers and cells keep their text; growing from 3
        /// to 5 columns adds "Header 4" and "Header 5".
        /// </summary>
        public void UpdateTableDimensions()
        {
            while (ColumnHeaders.Count < _columnCount) ColumnHeaders.Add($"Header {ColumnHeaders.Count + 1}");
            while (ColumnHeaders.Count > _columnCount) ColumnHeaders.RemoveAt(ColumnHeaders.Count - 1);

            while (TableData.Count < _rowCount) TableData.Add(new List<string>(new string[_columnCount]));
            while (TableData.Count > _rowCount) TableData.RemoveAt(TableData.Count - 1);

            // Rows added above hold null entries, while columns added here to existing rows get
            // empty strings; readers of TableData handle both.
            for (int i = 0; i < TableData.Count; i++)
            {
                while (TableData[i].Count < _columnCount) TableData[i].Add(string.Empty);
                while (TableData[i].Count > _columnCount) TableData[i].RemoveAt(TableData[i].Count - 1);
            }
            // Every resize, including those from the constructor and Read, asks for a new
            // solution.
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No input params for this component
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Data", "D", "Table data as a data tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var dataTree = new GH_Structure<GH_String>();

            for (int c = 0; c < ColumnCount; c++) // For each column...
            {
                // Each column becomes one branch, {0}, {1} and so on, holding that column's cells
                // in row order; a 2 by 3 table gives three branches of two items.
                var path = new GH_Path(c); // ...create a branch path.
                for (int r = 0; r < RowCount; r++) // For each row in that column...
                {
                    // Null cells from newly added rows are output as empty strings.
                    var cellValue = TableData[r][c] ?? string.Empty;
                    dataTree.Append(new GH_String(cellValue), path); // ...append the value to the branch.
                }
            }
            DA.SetDataTree(0, dataTree);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Rows control
            var rowLabel = new Label { Text = "Rows", Margin = new Padding(5, 5, 0, 0), Width = 70, TextAlign = ContentAlignment.MiddleLeft };
            var rowNumeric = new NumericUpDown { Minimum = 1, Maximum = 999, Value = RowCount, Width = 110 };
            // Every value change is applied at once through the setter, with its own undo record
            // and redraw.
            rowNumeric.ValueChanged += (s, e) => { RowCount = (int)rowNumeric.Value; };
            // Marking the wheel event handled stops scrolling over the menu from changing the
            // value.
            rowNumeric.MouseWheel += (s, e) => { ((HandledMouseEventArgs)e).Handled = true; };
            GH_DocumentObject.Menu_AppendCustomItem(menu, CreateMenuControlWithLabel(rowLabel, rowNumeric));

            // Columns control
            var colLabel = new Label { Text = "Columns", Margin = new Padding(5, 5, 0, 0), Width = 70, TextAlign = ContentAlignment.MiddleLeft };
            // Columns are limited to 1 to 99 here, rows to 1 to 999 above.
            var colNumeric = new NumericUpDown { Minimum = 1, Maximum = 99, Value = ColumnCount, Width = 110 };
            colNumeric.ValueChanged += (s, e) => { ColumnCount = (int)colNumeric.Value; };
            colNumeric.MouseWheel += (s, e) => { ((HandledMouseEventArgs)e).Handled = true; };
            GH_DocumentObject.Menu_AppendCustomItem(menu, CreateMenuControlWithLabel(colLabel, colNumeric));

            // Width control (uses UserDefinedWidth)
            var widthLabel = new Label { Text = "Width", Margin = new Padding(5, 5, 0, 0), Width = 70, TextAlign = ContentAlignment.MiddleLeft };
            var widthNumeric = new NumericUpDown { Minimum = 200, Maximum = 1200, Increment = 10, Width = 110, Value = (decimal)(UserDefinedWidth ?? 400.0f) };
            widthNumeric.ValueChanged += (s, e) =>
            {
                // Width only changes the layout, so no new solution is requested.
                UserDefinedWidth = (float)widthNumeric.Value;
                Attributes.ExpireLayout();
                Instances.ActiveCanvas.Refresh();
            };
            GH_DocumentObject.Menu_AppendCustomItem(menu, CreateMenuControlWithLabel(widthLabel, widthNumeric));

            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Save to CSV...", Menu_SaveToCsv_Clicked);
        }

        private void Menu_SaveToCsv_Clicked(object sender, EventArgs e)
        {
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "CSV File (*.csv)|*.csv|All files (*.*)|*.*";
                saveFileDialog.FileName = "table_data.csv";
                saveFileDialog.Title = "Save Table Data as CSV";

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        var csvContent = new System.Text.StringBuilder();
                        // Every field is quoted and embedded quotes are doubled, so a"b becomes
                        // "a""b"; headers come first, then one line per row.
                        csvContent.AppendLine(string.Join(",", ColumnHeaders.Select(h => $"\"{h.Replace("\"", "\"\"")}\"")));
                        foreach (var row in TableData)
                        {
                            // Null cells are written as empty quoted fields.
                            csvContent.AppendLine(string.Join(",", row.Select(cell => $"\"{(cell ?? string.Empty).Replace("\"", "\"\"")}\"")));
                        }
                        System.IO.File.WriteAllText(saveFileDialog.FileName, csvContent.ToString());
                    }
                    catch (Exception ex)
                    {
                        // A write failure is reported to the user and not rethrown.
                        MessageBox.Show("Error saving file: " + ex.Message, "CSV Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        // -------------------------
        // Serialization (Write/Read)
        // -------------------------
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Always write core state to avoid data loss on copy/paste
            writer.SetInt32("RowCount", _rowCount);
            writer.SetInt32("ColumnCount", _columnCount);
            // The width is stored only when set; Read keeps its current width when the key is
            // absent.
            if (UserDefinedWidth.HasValue) writer.SetSingle("UserDefinedWidth", UserDefinedWidth.Value);

            for (int c = 0; c < ColumnHeaders.Count; c++)
            {
                // Headers use the indexed form of the "Header" key, which Read reads back by the
                // same index.
                writer.SetString("Header", c, ColumnHeaders[c]);
            }

            for (int r = 0; r < _rowCount; r++)
            {
                for (int c = 0; c < _columnCount; c++)
                {
                    // Cells are keyed by row and column, such as Cell_2_0 for the first cell of
                    // the third row.
                    writer.SetString($"Cell_{r}_{c}", TableData[r][c]);
                }
            }
            // The base call stores the standard component data after the table values.
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // 1) Read core counts and width if present
            int rows = 5;
            // A missing key leaves the default, so a file without counts loads as 5 rows by 3
            // columns; the fields are set directly, skipping the setters' clamping and undo.
            reader.TryGetInt32("RowCount", ref rows);
            _rowCount = rows;

            int cols = 3;
            reader.TryGetInt32("ColumnCount", ref cols);
            _columnCount = cols;

            float width = 400.0f;
            // A stored width is used only when present and greater than zero.
            if (reader.TryGetSingle("UserDefinedWidth", ref width) && width > 0)
                UserDefinedWidth = width;

            // 2) Create containers to match
            UpdateTableDimensions();

            // 3) Fill values from the document
            for (int c = 0; c < _columnCount; c++)
            {
                // The lists were sized just above, so these indexed assignments stay in range; a
                // null header falls back to "Header" plus its 1-based number.
                ColumnHeaders[c] = reader.GetString("Header", c) ?? $"Header {c + 1}";
            }

            for (int r = 0; r < _rowCount; r++)
            {
                for (int c = 0; c < _columnCount; c++)
                {
                    TableData[r][c] = reader.GetString($"Cell_{r}_{c}") ?? string.Empty;
                }
            }
            // The base call restores the standard component data after the table values.
            return base.Read(reader);
        }

        private static TableLayoutPanel CreateMenuControlWithLabel(Label label, Control control)
        {
            // Two columns: the label on the left and the input control on the right.
            var panel = new TableLayoutPanel { ColumnCount = 2, Height = 30, AutoSize = true, BackColor = System.Drawing.Color.Transparent, Width = 220 };
            panel.Controls.Add(label, 0, 0);
            panel.Controls.Add(control, 1, 0);
            return panel;
        }
    }
}
