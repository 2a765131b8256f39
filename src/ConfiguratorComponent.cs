/*
 * A Grasshopper component with no inputs keeps a list of between 1 and 20 rows (5 by default).
 * Each row holds min, max, decimals, duration and start offset, and the component outputs them as
 * a number tree with one branch per row. ConfiguratorAttributes draws the rows as a table and
 * caches each cell's rectangle in Layout. A double-click on a cell opens a TextBox over it, and
 * committing the edit parses the text into the row, records an undo point and re-solves. The
 * context menu changes the row count through the ItemCount setter. Write and Read persist the
 * count and every row under per-index keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Rhino.UI;
using Wizard;
using GH_IO.Serialization;

namespace NorriNex
{
    public class ConfiguratorComponent : GH_Component
    {
        /// <summary>
        /// Backing field for the row count. Read also falls back to 5 when a saved file has no
        /// count.
        /// </summary>
        private int _itemCount = 5;

        public int ItemCount
        {
            get => _itemCount;
            set
            {
                // Clamps any request into 1..20: for example 25 becomes 20 and 0 becomes 1. When
                // the clamped value equals the current count, nothing is recorded or redrawn.
                var proposed = Math.Max(1, Math.Min(20, value));
                if (_itemCount == proposed)
                    return;

                // The undo point is recorded before the field changes, so undoing restores the
                // previous count.
                RecordUndoEvent("Set Item Count");
                _itemCount = proposed;
                // Resizes at the end of the list only, so rows that remain keep their edited
                // values.
                UpdateItemList();

                // Layout must run again because the component height is 24 + 22 per row, and the
                // cell rectangles are rebuilt there.
                Attributes.ExpireLayout();
                Instances.ActiveCanvas.Refresh();
                // Re-solving makes the output tree gain or lose branches to match the new count.
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Shared with ConfiguratorAttributes, which reads it for layout, drawing and editing.
        /// UpdateItemList keeps its length equal to the stored count.
        /// </summary>
        public List<ValueListItem> Items { get; private set; } = new List<ValueListItem>();

        public ConfiguratorComponent()
          : base("Multi-Slider Configurator", "MSliderConfig",
              "Creates a DataTree to configure the Multi-Slider component. Double-click a value to edit it.",
              "Wizard", "C | Controls")
        {
            // Fills the list with the default five rows so the attributes have something to lay
            // out before any file is read.
            UpdateItemList();
        }

        public override Guid ComponentGuid => new Guid("068C7337-9923-4030-B3C4-13E9DBB3B4E3");

        protected override System.Drawing.Bitmap Icon => NorriNex.Properties.Resources.cmslider;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override TimeSpan ProcessorTime => TimeSpan.Zero;

        public override void CreateAttributes()
        {
            // Replaces the standard component box with the table drawing and cell editing below.
            m_attributes = new ConfiguratorAttributes(this);
        }

        /// <summary>
        /// Appends new default items or removes items from the tail until the list length matches
        /// _itemCount. For example, going from 5 to 3 drops rows 3 and 4.
        /// </summary>
        private void UpdateItemList()
        {
            while (Items.Count < _itemCount)
            {
                Items.Add(new ValueListItem());
            }

            while (Items.Count > _itemCount)
            {
                Items.RemoveAt(Items.Count - 1);
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Spacer and Label
            GH_DocumentObject.Menu_AppendSeparator(menu);

            Label label = new Label()
            {
                Text = "Count",
                Margin = new Padding(5, 5, 0, 0),
                Width = 60,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Numeric Widget
            var countNumeric = new NumericUpDown()
            {
                Minimum = 1,
                Maximum = 20,
                Value = (decimal)this.ItemCount,
                Width = 110,
                Height = 23
            };

            // Every change of the spinner goes through the ItemCount setter, so each step records
            // an undo point and re-solves. The spinner's 1..20 range matches the setter's clamp.
            countNumeric.ValueChanged += (s, e) =>
            {
                this.ItemCount = (int)countNumeric.Value;
            };

            countNumeric.MouseWheel += (sender, e) =>
            {
                // Marking the wheel event as handled stops NumericUpDown from stepping its value,
                // so scrolling over the open menu does not change the count.
                HandledMouseEventArgs handledMouseEventArgs = (HandledMouseEventArgs)(object)e;
                handledMouseEventArgs.Handled = true;
            };

            // A two-column table puts the label and spinner on one row so they can be added to the
            // menu as a single custom item.
            TableLayoutPanel rowPanel = new TableLayoutPanel
            {
                ColumnCount = 2,
                Height = 30,
                AutoSize = true,
                BackColor = System.Drawing.Color.Transparent,
                Width = 220
            };

            rowPanel.Controls.Add(label, 0, 0);
            rowPanel.Controls.Add(countNumeric, 1, 0);

            Menu_AppendCustomItem(menu, rowPanel);
        }

        /// <summary>
        /// There are no inputs: the output depends only on the values edited on the canvas and the
        /// count.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Config Tree", "T", "DataTree formatted for the Multi-Slider component", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Builds one branch per row. For example, two rows give paths {0} and {1}, each holding
        /// five numbers.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Number> tree = new GH_Structure<GH_Number>();

            for (int i = 0; i < Items.Count; i++)
            {
                ValueListItem item = Items[i];
                GH_Path path = new GH_Path(i);

                // The append order min, max, decimals, duration, offset fixes what each index in a
                // branch means to whatever reads the tree.
                tree.Append(new GH_Number(item.MinValue), path);
                tree.Append(new GH_Number(item.MaxValue), path);
                tree.Append(new GH_Number(item.DecimalPlaces), path);
                tree.Append(new GH_Number(item.Duration), path);
                tree.Append(new GH_Number(item.StartOffset), path);
            }

            DA.SetDataTree(0, tree);
        }

        // Save ItemCount and Items
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The count is written first so Read can size the list before reading the per-row
            // keys.
            writer.SetInt32("ItemCount", _itemCount);

            for (int i = 0; i < Items.Count; i++)
            {
                ValueListItem item = Items[i];
                // Keys look like Item_2_MaxValue, so row values are tied to their index.
                string prefix = $"Item_{i}_";

                writer.SetDouble(prefix + "MinValue", item.MinValue);
                writer.SetDouble(prefix + "MaxValue", item.MaxValue);
                // DecimalPlaces is stored as a double, the same as the other four fields.
                writer.SetDouble(prefix + "DecimalPlaces", item.DecimalPlaces);
                writer.SetDouble(prefix + "Duration", item.Duration);
                writer.SetDouble(prefix + "StartOffset", item.StartOffset);
            }

            // The base call stores the rest of the component state after the custom keys.
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Read ItemCount directly into the field to avoid calling the setter
            _itemCount = 5;
            // If the key is absent, the count stays at the default of 5 that was set just above.
            reader.TryGetInt32("ItemCount", ref _itemCount);

            // Ensure Items list matches the count
            UpdateItemList();

            // Each field is read only when its key exists. A missing key leaves that row's current
            // value in place: for example, a newly appended row keeps its defaults.
            for (int i = 0; i < Items.Count; i++)
            {
                ValueListItem item = Items[i];
                string prefix = $"Item_{i}_";

                // The value is seeded with the current field so the assignment below only happens
                // on a successful read.
                double value = item.MinValue;
                if (reader.TryGetDouble(prefix + "MinValue", ref value))
                    item.MinValue = value;

                value = item.MaxValue;
                if (reader.TryGetDouble(prefix + "MaxValue", ref value))
                    item.MaxValue = value;

                value = item.DecimalPlaces;
                if (reader.TryGetDouble(prefix + "DecimalPlaces", ref value))
                    item.DecimalPlaces = value;

                value = item.Duration;
                if (reader.TryGetDouble(prefix + "Duration", ref value))
                    item.Duration = value;

                value = item.StartOffset;
                if (reader.TryGetDouble(prefix + "StartOffset", ref value))
                    item.StartOffset = value;
            }

            // Returns the base class result after the custom keys have been restored.
            return base.Read(reader);
        }
    }

    /// <summary>
    /// Canvas attributes that draw the owner's rows as a 340-wide table with a header. They also
    /// turn double-clicks on cells into a TextBox editor that writes back into the owner's items.
    /// </summary>
    public class ConfiguratorAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Height of the column-title strip at the top. The output grip is centred on it.
        /// </summary>
        private const int HEADER_HEIGHT = 24;
        /// <summary>
        /// Every row takes 22 units. Cells are 4 smaller in each direction, leaving a gutter for
        /// separator lines.
        /// </summary>
        private const int ROW_HEIGHT = 22;
        /// <summary>
        /// Left inset of the first column, both in the cell layout and in the header text.
        /// </summary>
        private const int PADDING = 4;
        private const int BORDER_RADIUS = 4; // Radius for rounded corners

        /// <summary>
        /// Set by Layout and used by RenderHeader to place the title strip and its text.
        /// </summary>
        private RectangleF _headerBounds;
        /// <summary>
        /// The one editor that is open, or null when no cell is being edited. The commit and cancel
        /// paths null it after disposing it.
        /// </summary>
        private TextBox _textBox;

        /// <summary>
        /// The attributes are only created by ConfiguratorComponent.CreateAttributes, so the cast
        /// matches that owner.
        /// </summary>
        private ConfiguratorComponent OwnerList => (ConfiguratorComponent)base.Owner;

        /// <summary>
        /// Cell rectangles per row, five per row, in canvas coordinates. Layout rebuilds them and
        /// both rendering and double-click hit testing read them.
        /// </summary>
        private readonly List<List<RectangleF>> _cellBounds = new List<List<RectangleF>>();

        // Track which cell is being edited
        private int _editRow = -1;
        /// <summary>
        /// Both stay at -1 when idle. A double-click sets them, and UpdateValueFromText reads them
        /// to pick the row and field.
        /// </summary>
        private int _editCol = -1;

        public ConfiguratorAttributes(ConfiguratorComponent owner) : base(owner) { }

        public override bool TooltipEnabled => false;

        public override bool AllowMessageBalloon => false;

        /// <summary>
        /// Sizes the component from the row count: for example, 5 rows give a height of 24 + 5 × 22
        /// = 134 and a fixed width of 340.
        /// </summary>
        protected override void Layout()
        {
            // Snaps the pivot to whole units so the table edges fall on whole coordinates.
            Pivot = GH_Convert.ToPoint(Pivot);

            int rowCount = OwnerList.Items.Count;
            int totalHeight = HEADER_HEIGHT + (ROW_HEIGHT * rowCount);
            int totalWidth = 340; // Fixed width

            Bounds = new RectangleF(Pivot.X, Pivot.Y, totalWidth, totalHeight);

            _headerBounds = new RectangleF(
                Bounds.X,
                Bounds.Y,
                Bounds.Width,
                HEADER_HEIGHT);

            _cellBounds.Clear();

            // Columns: Min, Max, Dec, Dur, Offset
            float[] colWidths = { 70f, 70f, 60f, 70f, 70f };

            // Column left edges come out at X+4, X+74, X+144, X+204 and X+274, so the last cell
            // ends at X+340, the right edge.
            float currX = Bounds.X + PADDING;

            // Rows
            for (int r = 0; r < OwnerList.Items.Count; r++)
            {
                List<RectangleF> rowRects = new List<RectangleF>();
                // Row r starts below the header: for example, row 2 starts at Y + 24 + 44 = Y +
                // 68.
                float currY = Bounds.Y + HEADER_HEIGHT + (r * ROW_HEIGHT);
                currX = Bounds.X + PADDING;

                for (int c = 0; c < colWidths.Length; c++)
                {
                    // Each cell is 4 narrower and 4 shorter than its slot, so the first cell is 66
                    // by 18. Separators are drawn in the 4-unit gutters.
                    rowRects.Add(new RectangleF(currX, currY, colWidths[c] - 4, ROW_HEIGHT - 4));
                    currX += colWidths[c];
                }
                _cellBounds.Add(rowRects);
            }


            // Position output grip
            if (base.Owner.Params.Output.Count > 0)
            {
                IGH_Param outputParam = base.Owner.Params.Output[0];
                // LayoutOutputParams just below sets the pivot again at the header's middle, so
                // its position is the one that takes effect.
                outputParam.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Y + (Bounds.Height / 2));
            }
            // CRITICAL: Update parameter positions after layout
            this.LayoutOutputParams(base.Owner, Bounds);
        }
        /// <summary>
        /// Puts the first output's pivot on the right edge, 12 units down, which is the middle of
        /// the 24-high header. It gives the output a 4 by 4 box around that point.
        /// </summary>
        private void LayoutOutputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Output.Count == 0) return;

            var param = owner.Params.Output[0];
            param.Attributes.Pivot = new PointF(bounds.Right, bounds.Y + 12);  // Manually position
            param.Attributes.Bounds = new RectangleF(
                param.Attributes.Pivot.X - 2,
                param.Attributes.Pivot.Y - 2,
                4, 4
            );
        }

        /// <summary>
        /// Wires attach at the first output's pivot set in Layout. The base grip is used only when
        /// there is no output.
        /// </summary>
        public override PointF OutputGrip =>
            base.Owner.Params.Output.Count > 0
                ? base.Owner.Params.Output[0].Attributes.Pivot
                : base.OutputGrip;

        /// <summary>
        /// Builds a closed outline from four corner arcs, drawn clockwise from the top-left. A
        /// radius of zero or less gives a plain rectangle. The caller disposes the path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            GraphicsPath path = new GraphicsPath();

            if (radius <= 0.0F)
            {
                path.AddRectangle(rect);
                return path;
            }

            // The arc box is a diameter-sized square that is moved to each corner in turn. For a
            // radius of 4 it is 8 by 8.
            float diameter = radius * 2.0F;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(rect.Location, sizeF);

            // Top Left
            path.AddArc(arc, 180, 90);

            // Top Right
            arc.X = rect.Right - diameter;
            path.AddArc(arc, 270, 90);

            // Bottom Right
            arc.Y = rect.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // Bottom Left
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Other channels, such as wires, go to the base renderer. On the Objects channel the base
        /// drawing is skipped and the table is painted instead.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, g, channel);
                return;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            // 1. Create a dummy capsule ONLY to generate the exact Wire-Grip bounds
            var dummyCapsule = GH_Capsule.CreateCapsule(this.Bounds, GH_Palette.Transparent, 4, 0);
            // The grip is added at the header-centred OutputGrip, so the drawn grip matches where
            // wires attach.
            dummyCapsule.AddOutputGrip(OutputGrip);

            // Render the dummy to get exact grip size, but HIDE the shape by rendering clear/transparent
            dummyCapsule.Render(g, Color.Transparent);
            // The capsule is only needed for this one draw and is disposed right after.
            dummyCapsule.Dispose();

            // 2. Draw white background with rounded corners
            using (GraphicsPath path = GetRoundedRect(this.Bounds, BORDER_RADIUS))
            using (SolidBrush whiteBrush = new SolidBrush(Color.FromArgb(245, 245, 245)))
            using (Pen blackPen = new Pen(this.Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1))
            {
                // The border turns blue when the component is selected and is gray otherwise.
                g.FillPath(whiteBrush, path);
                g.DrawPath(blackPen, path);
            }

            // 4. Header
            RenderHeader(g);

            // 5. Rows
            for (int i = 0; i < OwnerList.Items.Count; i++)
            {
                // Rows are drawn after the header and background so text and separators sit on
                // top.
                RenderRow(g, i);
            }
        }

        private void RenderHeader(Graphics g)
        {
            RectangleF r = _headerBounds;
            // Inset by 1 with a radius one smaller, so the header fill sits just inside the outer
            // border.
            r.Inflate(-1, -1);

            using (GraphicsPath path = GetRoundedRect(r, BORDER_RADIUS - 1))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(215, 215, 215)))
            using (Pen pen = new Pen(Color.FromArgb(160, 160, 160), 1))
            {
                g.FillPath(brush, path);
            }

            // Draw Text
            string[] headers = { "Min", "Max", "Decimals", "Duration", "Offset" };
            // These widths and the start at PADDING must stay in step with Layout, or titles will
            // not line up over their cells.
            float[] colWidths = { 70f, 70f, 60f, 70f, 70f };
            float currX = Bounds.X + PADDING;

            // Use GH_FontServer for standard interaction fonts
            using (Font headerFont = new Font(GH_FontServer.Standard.FontFamily, 7.5f, FontStyle.Bold))
            {
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                for (int c = 0; c < headers.Length; c++)
                {
                    // Each title is centred in a box with the same x and width as that column's
                    // cells, spanning the full header height.
                    RectangleF textR = new RectangleF(currX, _headerBounds.Y, colWidths[c] - 4, _headerBounds.Height);
                    g.DrawString(headers[c], headerFont, Brushes.Black, textR, sf);
                    currX += colWidths[c];
                }
            }
        }

        private void RenderRow(Graphics g, int rowIndex)
        {
            // Skips a row that Layout has not yet produced a rectangle for, or one that no longer
            // exists in Items.
            if (rowIndex >= _cellBounds.Count || rowIndex >= OwnerList.Items.Count) return;

            var item = OwnerList.Items[rowIndex];
            var cells = _cellBounds[rowIndex];

            StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

            // Display formats use the current culture. G5 shows min and max with five significant
            // digits, so 3.14159 appears as 3.1416. F2 shows duration and offset with two
            // decimals, so 1.5 appears as 1.50.
            string[] values = {
                item.MinValue.ToString("G5"),
                item.MaxValue.ToString("G5"),
                item.DecimalPlaces.ToString("F0"),
                item.Duration.ToString("F2"),
                item.StartOffset.ToString("F2")
            };

            // Use Standard GH Font for Data values (adapts to zoom automatically)
            Font font = GH_FontServer.Standard;
            Brush brush = Brushes.Black;

            // Draw separators using the nice gray color
            using (Pen gridPen = new Pen(Color.FromArgb(220, 220, 220)))
            {
                // Cell Values
                for (int c = 0; c < cells.Count; c++)
                {
                    // Only draw text if cell has valid size (prevents zero-width errors)
                    if (cells[c].Width > 0 && cells[c].Height > 0)
                    {
                        g.DrawString(values[c], font, brush, cells[c], sf);
                    }

                    // Vertical separators
                    if (c < cells.Count - 1)
                    {
                        // Each vertical line runs through the middle of the 4-unit gutter to the
                        // right of a cell, and none is drawn after the last column.
                        g.DrawLine(gridPen, cells[c].Right + 2, cells[c].Top, cells[c].Right + 2, cells[c].Bottom);
                    }
                }

                // Horizontal separator (bottom of row)
                if (rowIndex < OwnerList.Items.Count - 1)
                {
                    // The line runs under each row except the last, across the full width, in the
                    // middle of the gutter below the cells.
                    g.DrawLine(gridPen,
                        Bounds.X,
                        cells[0].Bottom + 2,
                        Bounds.Right,
                        cells[0].Bottom + 2);
                }
            }
        }

        /// <summary>
        /// Only left double-clicks are examined. A hit on a cell opens the editor for that row and
        /// column.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Check cells
                for (int r = 0; r < _cellBounds.Count; r++)
                {
                    for (int c = 0; c < _cellBounds[r].Count; c++)
                    {
                        if (_cellBounds[r][c].Contains(e.CanvasLocation))
                        {
                            _editRow = r;
                            _editCol = c;
                            // The edit indices are stored before the editor opens so the commit
                            // knows which field to write.
                            ShowTextBox(sender, _cellBounds[r][c], GetValueAsString(r, c));
                            return GH_ObjectResponse.Handled;
                        }
                    }
                }

                // Check if the click is ANYWHERE within the component bounds.
                // This covers the edges, borders, and corners, so the user doesn't 
                // have to be pixel-perfect when hitting a row boundary.
                if (this.Bounds.Contains(e.CanvasLocation))
                {
                    // We clicked inside the component but not on a specific cell.
                    // Handle the event to prevent the default behavior,
                    // but do nothing else (no text box opens).
                    return GH_ObjectResponse.Handled;
                }
            }
            // Double-clicks outside the component, or with other buttons, get the default
            // handling.
            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Opens a TextBox over one cell in screen space. Its font follows zoom but never drops
        /// below 8: for example, a size of 8 at zoom 0.5 gives 4, which is raised to 8.
        /// </summary>
        private void ShowTextBox(GH_Canvas canvas, RectangleF targetRect, string initialText)
        {
            float zoom = canvas.Viewport.Zoom;

            // Scaling:
            // GH_FontServer.Standard.Size is in points (e.g. 8pt).
            // When zoom=1.0 (100%), we want the text box font to be that same point size.
            float scaledFontSize = GH_FontServer.Standard.Size * zoom;

            // Prevent font from becoming too small/invalid at extreme zooms
            if (scaledFontSize < 8f) scaledFontSize = 8f;

            Font textFont = new Font(GH_FontServer.Standard.FontFamily, scaledFontSize);

            _textBox = new TextBox
            {
                Text = initialText,
                Font = textFont,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center,
                AutoSize = false
            };

            // Project the item-space bounds to screen-space
            RectangleF projectedBounds = canvas.Viewport.ProjectRectangle(targetRect);

            // The projected canvas rectangle is rounded to whole pixels because control bounds are
            // integers.
            _textBox.Bounds = Rectangle.Round(projectedBounds);

            _textBox.KeyDown += TextBox_KeyDown;
            _textBox.LostFocus += TextBox_LostFocus;
            // The TextBox does not dispose a font it was given, so the font is freed when the box
            // is disposed.
            _textBox.Disposed += (s, args) => textFont.Dispose();

            // Adding the box to the canvas puts it over the cell. Selecting all text means typing
            // replaces the shown value.
            canvas.Controls.Add(_textBox);
            _textBox.Focus();
            _textBox.SelectAll();
        }

        /// <summary>
        /// Writes the edited text into the row and tears down the editor. Returning at once when
        /// there is no box prevents a second commit.
        /// </summary>
        private void CommitAndDestroyTextBox()
        {
            if (_textBox == null) return;

            // CRITICAL: Record undo event before modifying data
            OwnerList.RecordUndoEvent("Edit Value");

            // Text that does not parse leaves the row unchanged, but the undo point above is still
            // recorded.
            UpdateValueFromText(_textBox.Text);

            // Handlers are detached before the box is removed, so losing focus during removal
            // cannot call this method again.
            _textBox.KeyDown -= TextBox_KeyDown;
            _textBox.LostFocus -= TextBox_LostFocus;

            _textBox.Parent?.Controls.Remove(_textBox);
            _textBox.Dispose();
            _textBox = null;

            _editRow = -1;
            _editCol = -1;

            // Re-solving rebuilds the output tree and redraws the table with the new value.
            OwnerList.ExpireSolution(true);
        }

        /// <summary>
        /// Clicking elsewhere commits the edit, the same as pressing Enter.
        /// </summary>
        private void TextBox_LostFocus(object sender, EventArgs e) => CommitAndDestroyTextBox();

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // SuppressKeyPress keeps the Enter key from reaching the box after it is committed and
            // disposed.
            if (e.KeyCode == Keys.Return)
            {
                CommitAndDestroyTextBox();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Escape throws the text away: the row stays unchanged and no undo point is
                // recorded. The edit indices stay set until the next double-click overwrites them.
                _textBox.KeyDown -= TextBox_KeyDown;
                _textBox.LostFocus -= TextBox_LostFocus;
                _textBox.Parent?.Controls.Remove(_textBox);
                _textBox.Dispose();
                _textBox = null;
                OwnerList.ExpireSolution(true);
            }
        }

        /// <summary>
        /// Uses the invariant culture so the editor shows a dot as the decimal separator, matching
        /// the parser. Unknown columns give an empty string.
        /// </summary>
        private string GetValueAsString(int row, int col)
        {
            var item = OwnerList.Items[row];
            switch (col)
            {
                case 0: return item.MinValue.ToString(CultureInfo.InvariantCulture);
                case 1: return item.MaxValue.ToString(CultureInfo.InvariantCulture);
                case 2: return item.DecimalPlaces.ToString(CultureInfo.InvariantCulture);
                case 3: return item.Duration.ToString(CultureInfo.InvariantCulture);
                case 4: return item.StartOffset.ToString(CultureInfo.InvariantCulture);
                default: return string.Empty;
            }
        }

        private void UpdateValueFromText(string text)
        {
            // Ignores a commit when no cell was chosen or when the row has since been removed.
            if (_editRow < 0 || _editCol < 0 || _editRow >= OwnerList.Items.Count) return;

            var item = OwnerList.Items[_editRow];

            // Commas become dots before parsing, so "1,5" is read as 1.5.
            if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
            {
                switch (_editCol)
                {
                    case 0: item.MinValue = val; break;
                    case 1: item.MaxValue = val; break;
                    // Decimals are rounded with the default to-even rule and floored at 0: 2.6
                    // becomes 3, 2.5 becomes 2, and -1 becomes 0. Duration is at least 0.01 and
                    // offset at least 0, while min and max are kept as typed.
                    case 2: item.DecimalPlaces = Math.Max(0, Math.Round(val)); break;
                    case 3: item.Duration = Math.Max(0.01, val); break;
                    case 4: item.StartOffset = Math.Max(0, val); break;
                }
            }
        }
    }
}
