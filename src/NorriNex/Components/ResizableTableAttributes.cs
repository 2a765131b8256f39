/*
 * Draws the component as a table on the Grasshopper canvas and lets the user edit headers and
 * cells in place. Layout computes the outer bounds, the output grip position and cached rectangles
 * for every column header and data cell. Render and the double-click handler read those cached
 * lists, so they match the table only after a layout pass. A double-click opens a WinForms TextBox
 * over the hit rectangle and records the target in _textBox, _editRow and _editCol. Return or loss
 * of focus writes the text into the owner's lists with an undo record and re-solves; Escape
 * discards it.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NorriNex
{
    public class ResizableTableAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Hides the base Owner with a typed cast so the table members (counts, ColumnHeaders,
        /// TableData) can be read directly; it throws if the attributes are attached to any other
        /// component type.
        /// </summary>
        private new ResizableTableComponent Owner => (ResizableTableComponent)base.Owner;
        private const int HEADER_BAR_HEIGHT = 24;
        private const int COLUMN_HEADER_HEIGHT = 22;
        /// <summary>
        /// Also used as the height of the column header row in Layout, so both rows change
        /// together.
        /// </summary>
        private const int ROW_HEIGHT = 22;
        private const int BORDER_RADIUS = 4;
        private const int PADDING = 2;

        private RectangleF _headerBarBounds;
        private readonly List<RectangleF> _columnHeaderBounds = new List<RectangleF>();
        private readonly List<List<RectangleF>> _cellBounds = new List<List<RectangleF>>();
        private TextBox _textBox;
        /// <summary>
        /// _editRow of -1 with a column index of 0 or more means a header is being edited; both at
        /// -1 means no edit is open.
        /// </summary>
        private int _editRow = -1, _editCol = -1;

        public ResizableTableAttributes(ResizableTableComponent owner) : base(owner) { }
        public override bool TooltipEnabled => false;

        protected override void Layout()
        {
            // Converts the pivot to whole-number coordinates before every rectangle is derived
            // from it.
            Pivot = GH_Convert.ToPoint(Pivot);

            // total component bounds height keeps header + column header + rows exact
            float width = Owner.UserDefinedWidth ?? 400.0f;
            // Bar plus one header row plus the data rows; with 5 rows this is 24 + 22 * 6 = 156
            // units.
            int height = HEADER_BAR_HEIGHT + ROW_HEIGHT * (Owner.RowCount + 1);
            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, height);

            // One output grip pinned at the right, vertically centered on the header bar
            _headerBarBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, HEADER_BAR_HEIGHT);
            // The grip is only placed when an output exists, so the indexing below cannot run on
            // an empty list.
            if (Owner.Params.Output.Count > 0)
            {
                var outputParam = Owner.Params.Output[0];
                // The pivot sits on the right edge at half the header bar height, Y + 12, where
                // the capsule draws the grip.
                outputParam.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Y + HEADER_BAR_HEIGHT / 2f);
                // A 4 by 4 box starting at the pivot and centred vertically on it.
                outputParam.Attributes.Bounds = new RectangleF(outputParam.Attributes.Pivot.X, outputParam.Attributes.Pivot.Y - 2, 4, 4);
            }

            // Grid: column header area, then data cells
            float columnWidth = Owner.ColumnCount > 0 ? Bounds.Width / Owner.ColumnCount : Bounds.Width;

            _columnHeaderBounds.Clear();
            float x = Bounds.X;
            for (int c = 0; c < Owner.ColumnCount; c++)
            {
                // The header row starts at the bottom of the header bar, 24 units below the top.
                _columnHeaderBounds.Add(new RectangleF(x, _headerBarBounds.Bottom, columnWidth, ROW_HEIGHT));
                x += columnWidth;
            }

            _cellBounds.Clear();
            // The first data row begins one header row below the bar, 46 units below the top.
            float y = _headerBarBounds.Bottom + ROW_HEIGHT;
            for (int r = 0; r < Owner.RowCount; r++)
            {
                var rowList = new List<RectangleF>();
                x = Bounds.X;
                for (int c = 0; c < Owner.ColumnCount; c++)
                {
                    rowList.Add(new RectangleF(x, y, columnWidth, ROW_HEIGHT));
                    x += columnWidth;
                }
                // Rows are added in order, so _cellBounds[r][c] lines up with the owner's
                // TableData[r][c].
                _cellBounds.Add(rowList);
                y += ROW_HEIGHT;
            }
        }

        protected override void Render(Grasshopper.GUI.Canvas.GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            // Only the object channel is drawn by hand; every other channel, such as wires, goes
            // to the base renderer.
            if (channel != GH_CanvasChannel.Objects) { base.Render(canvas, g, channel); return; }

            // Ensure a single outgoing link is represented by a grip at the right edge
            var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, BORDER_RADIUS, 0);
            // A transparent capsule is used only to draw the standard output grip at the pivot set
            // in Layout.
            if (Owner.Params.Output.Count > 0) capsule.AddOutputGrip(Owner.Params.Output[0].Attributes.Pivot);
            capsule.Render(g, Color.Transparent);
            capsule.Dispose();

            g.SmoothingMode = SmoothingMode.AntiAlias;

            using (var shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
            using (var shadowPath = GetRoundedRect(new RectangleF(Bounds.X + 2.5f, Bounds.Y + 2.5f, Bounds.Width, Bounds.Height), BORDER_RADIUS * 1.5f))
            {
                // The shadow is the body shape offset by 2.5 units with a 6 unit radius, and is
                // skipped for a zero-sized bounds.
                if (Bounds.Width > 0 && Bounds.Height > 0) g.FillPath(shadowBrush, shadowPath);
            }

            using (var bodyBrush = new SolidBrush(Color.FromArgb(245, 245, 245)))
            using (GraphicsPath path = GetRoundedRect(Bounds, BORDER_RADIUS))
            {
                g.FillPath(bodyBrush, path);
            }

            // Drawn after the body fill so the bars and text sit on top of it.
            RenderHeaderBar(g);
            RenderColumnHeader(g);
            RenderGrid(g);

            // The border is drawn last so it covers the outer edges of header and cell fills; it
            // turns blue while the component is selected.
            using (GraphicsPath path = GetRoundedRect(Bounds, BORDER_RADIUS))
            using (Pen borderPen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1.0f))
            {
                g.DrawPath(borderPen, path);
            }
        }

        private void RenderHeaderBar(Graphics g)
        {
            var headerRect = _headerBarBounds;
            // Shrinking by one unit on each side keeps the bar fill inside the outer border line.
            headerRect.Inflate(-1, -1);
            using (var path = GetTopRoundedRect(headerRect, 3))
            using (var brush = new SolidBrush(Color.FromArgb(215, 215, 215)))
            using (var pen = new Pen(Color.FromArgb(215, 215, 215), 1.0f))
            {
                g.FillPath(brush, path);
                g.DrawPath(pen, path);
            }
            using (var textBrush = new SolidBrush(Color.Black))
            using (var font = new Font(GH_FontServer.Standard.FontFamily, 8, FontStyle.Bold))
            {
                // The text is centred in the full bar, not the shrunk rectangle, so it stays in
                // the true middle.
                g.DrawString(Owner.NickName, font, textBrush, _headerBarBounds, GH_TextRenderingConstants.CenterCenter);
            }
        }

        /// <summary>Creates a path with rounded top corners.</summary>
        private GraphicsPath GetTopRoundedRect(RectangleF rect, float radius)
        {
            var path = new GraphicsPath();
            if (radius <= 0) { path.AddRectangle(rect); return path; }
            float diameter = radius * 2;
            path.StartFigure();
            // Top-left arc from 180 to 270 degrees, then the top-right arc from 270 to 360;
            // GraphicsPath adds the straight top edge between them.
            path.AddArc(new RectangleF(rect.Left, rect.Top, diameter, diameter), 180, 90);
            path.AddArc(new RectangleF(rect.Right - diameter, rect.Top, diameter, diameter), 270, 90);
            path.AddLine(rect.Right, rect.Top + radius, rect.Right, rect.Bottom);
            path.AddLine(rect.Right, rect.Bottom, rect.Left, rect.Bottom);
            // Closing the figure draws the left edge from the bottom-left corner back up to the
            // start of the first arc, so only the top corners are rounded.
            path.CloseFigure();
            return path;
        }

        private void RenderColumnHeader(Graphics g)
        {
            // Guards the read of element 0 below.
            if (_columnHeaderBounds.Count == 0) return;
            var format = GH_TextRenderingConstants.CenterCenter;

            using (var headerFont = new Font(GH_FontServer.Standard.FontFamily, 7.5f, FontStyle.Bold))
            using (var headerBackBrush = new SolidBrush(Color.FromArgb(230, 230, 230)))
            using (var headerLinePen = new Pen(Color.FromArgb(180, 180, 180)))
            {
                foreach (var bounds in _columnHeaderBounds)
                {
                    g.FillRectangle(headerBackBrush, bounds);
                }

                // The union of all header rectangles spans the whole header row, so the top and
                // bottom lines are drawn once across its full width.
                var headerGridBounds = _columnHeaderBounds[0];
                for (int i = 1; i < _columnHeaderBounds.Count; i++)
                {
                    headerGridBounds = RectangleF.Union(headerGridBounds, _columnHeaderBounds[i]);
                }

                g.DrawLine(headerLinePen, headerGridBounds.Left, headerGridBounds.Top, headerGridBounds.Right, headerGridBounds.Top);
                g.DrawLine(headerLinePen, headerGridBounds.Left, headerGridBounds.Bottom, headerGridBounds.Right, headerGridBounds.Bottom);

                for (int c = 0; c < _columnHeaderBounds.Count; c++)
                {
                    var headerRect = _columnHeaderBounds[c];
                    // Indexes ColumnHeaders by the layout column, which relies on the owner
                    // keeping ColumnHeaders the same length as ColumnCount.
                    g.DrawString(Owner.ColumnHeaders[c], headerFont, Brushes.Black, headerRect, format);
                    // The first column has no left separator because the outer border already
                    // draws that edge.
                    if (c > 0)
                    {
                        g.DrawLine(headerLinePen, headerRect.Left, headerRect.Top, headerRect.Left, headerRect.Bottom);
                    }
                }
            }
        }

        private void RenderGrid(Graphics g)
        {
            var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            // Disposed by hand after the loop rather than through a using block.
            Font font = new Font(GH_FontServer.Standard.FontFamily, 7);
            using (Pen gridPen = new Pen(Color.FromArgb(220, 220, 220)))
            {
                for (int r = 0; r < _cellBounds.Count; r++)
                {
                    var rowBounds = _cellBounds[r];
                    for (int c = 0; c < rowBounds.Count; c++)
                    {
                        var cellRect = rowBounds[c];
                        // Cells created for new rows may hold null, so null is treated like an
                        // empty cell and nothing is drawn.
                        string text = Owner.TableData[r][c] ?? string.Empty;
                        if (!string.IsNullOrEmpty(text))
                        {
                            g.DrawString(text, font, Brushes.Black, cellRect, format);
                        }

                        // vertical cell separators inside a row
                        if (c > 0)
                        {
                            // A separator on the left edge of every cell except the first, which
                            // lies on the outer border.
                            g.DrawLine(gridPen, cellRect.Left, cellRect.Top, cellRect.Left, cellRect.Bottom);
                        }
                    }

                    // horizontal row separator spanning full width
                    if (r < _cellBounds.Count - 1)
                    {
                        // The line goes at the bottom of each row except the last, whose bottom is
                        // the outer border; it spans Bounds.X to Bounds.Right rather than the cell
                        // range.
                        var firstCell = rowBounds[0];
                        g.DrawLine(gridPen, Bounds.X, firstCell.Bottom, Bounds.Right, firstCell.Bottom);
                    }
                }
            }
            font.Dispose();
        }

        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            var path = new GraphicsPath();
            // A radius of zero or less gives a plain rectangle.
            if (radius <= 0) { path.AddRectangle(rect); return path; }
            float diameter = radius * 2;
            RectangleF cornerBox = new RectangleF(rect.Location, new SizeF(diameter, diameter));
            // Arcs go clockwise from the top-left corner, moving one corner box across and down;
            // GraphicsPath joins consecutive arcs with straight edges.
            path.AddArc(cornerBox, 180, 90);
            cornerBox.X = rect.Right - diameter; path.AddArc(cornerBox, 270, 90);
            cornerBox.Y = rect.Bottom - diameter; path.AddArc(cornerBox, 0, 90);
            cornerBox.X = rect.Left; path.AddArc(cornerBox, 90, 90);
            path.CloseFigure();
            return path;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the left button edits; other buttons get the default behaviour.
            if (e.Button != MouseButtons.Left) return base.RespondToMouseDoubleClick(sender, e);

            // Header rectangles are tested before data cells, and the first hit wins.
            for (int c = 0; c < _columnHeaderBounds.Count; c++)
            {
                if (_columnHeaderBounds[c].Contains(e.CanvasLocation))
                {
                    // Any open editor is committed before the indices change, so its text goes to
                    // the old target.
                    CommitAndDestroyTextBox();
                    // Row -1 marks this edit as a header edit for CommitAndDestroyTextBox.
                    _editRow = -1; _editCol = c;
                    ShowTextBox(sender, _columnHeaderBounds[c], Owner.ColumnHeaders[c]);
                    return GH_ObjectResponse.Capture;
                }
            }

            // _cellBounds[r][c] matches TableData[r][c], so the same indices read the initial
            // text.
            for (int r = 0; r < _cellBounds.Count; r++)
            {
                for (int c = 0; c < _cellBounds[r].Count; c++)
                {
                    if (_cellBounds[r][c].Contains(e.CanvasLocation))
                    {
                        CommitAndDestroyTextBox();
                        _editRow = r; _editCol = c;
                        ShowTextBox(sender, _cellBounds[r][c], Owner.TableData[r][c]);
                        return GH_ObjectResponse.Capture;
                    }
                }
            }

            // Double-clicks on the header bar or any other part of the table that is not a cell
            // are captured so the base handler does not act on them.
            if (Bounds.Contains(e.CanvasLocation)) return GH_ObjectResponse.Capture;

            return base.RespondToMouseDoubleClick(sender, e);
        }

        private void ShowTextBox(GH_Canvas canvas, RectangleF targetRect, string initialText)
        {
            // Committing first means at most one text box exists at a time.
            if (_textBox != null) CommitAndDestroyTextBox();

            float zoom = canvas.Viewport.Zoom;
            float fontSize = GH_FontServer.Standard.Size * zoom;
            // The font follows the canvas zoom but never goes below 8; for example, a scaled size
            // of 6 becomes 8.
            if (fontSize < 8f) fontSize = 8f;
            var textFont = new Font(GH_FontServer.Standard.FontFamily, fontSize);

            _textBox = new TextBox
            {
                Text = initialText,
                Font = textFont,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center,
                AutoSize = false,
                BackColor = System.Drawing.Color.LightYellow
            };

            // Converts the canvas-space rectangle into control coordinates at the current pan and
            // zoom, then shrinks it 2 units per side so the grid lines stay visible.
            RectangleF screenRect = canvas.Viewport.ProjectRectangle(targetRect);
            screenRect.Inflate(-2f, -2f);
            _textBox.Bounds = System.Drawing.Rectangle.Round(screenRect);

            _textBox.KeyDown += TextBox_KeyDown;
            // Clicking elsewhere commits the edit in the same way as pressing Return.
            _textBox.LostFocus += TextBox_LostFocus;
            // The font belongs to this editor, so it is released together with the text box.
            _textBox.Disposed += (s, args) => textFont.Dispose();

            canvas.Controls.Add(_textBox);
            // Focusing and selecting all lets typing replace the current value at once.
            _textBox.Focus();
            _textBox.SelectAll();
        }

        private void CommitAndDestroyTextBox()
        {
            if (_textBox == null) return;
            // The undo record is taken before the value changes so undo brings back the old text.
            Owner.RecordUndoEvent("Edit Table Value");
            // _editRow of -1 sends the text to the header list; otherwise it goes to the cell at
            // _editRow, _editCol.
            if (_editRow == -1) Owner.ColumnHeaders[_editCol] = _textBox.Text; else Owner.TableData[_editRow][_editCol] = _textBox.Text;
            DestroyTextBox(true);
        }

        private void DestroyTextBox(bool commit)
        {
            if (_textBox == null) return;
            // Handlers are removed before the control is removed and disposed, so a focus loss
            // during teardown cannot call CommitAndDestroyTextBox again.
            _textBox.KeyDown -= TextBox_KeyDown;
            _textBox.LostFocus -= TextBox_LostFocus;
            _textBox.Parent?.Controls.Remove(_textBox);
            _textBox.Dispose();
            _textBox = null;
            _editRow = -1;
            _editCol = -1;
            // Always redraws the canvas; the solution is recomputed only when the edit was
            // committed, so the output reflects the new text.
            Owner.OnDisplayExpired(true);
            if (commit) Owner.ExpireSolution(true);
        }

        private void TextBox_LostFocus(object sender, System.EventArgs e) => CommitAndDestroyTextBox();

        private void TextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    CommitAndDestroyTextBox();
                    // SuppressKeyPress stops the key from being passed on as a character after the
                    // editor is gone.
                    e.Handled = true; e.SuppressKeyPress = true;
                    break;
                case Keys.Escape:
                    // Escape closes the editor without writing the text, without an undo record
                    // and without re-solving.
                    DestroyTextBox(false);
                    e.Handled = true; e.SuppressKeyPress = true;
                    break;
            }
        }
    }
}
