/*
 * Draws a Grasshopper component as a small table with one row per item of the owning
 * CombinationGeneratorComponent, showing each item's Name and Steps, and writes the product of all
 * Steps just above it. Layout works out the outer bounds and caches one rectangle per cell in
 * _cellBounds. Render, RenderRow and the double-click handler all read those cached rectangles, so
 * they reflect the Items list as it was at the last Layout. Double-clicking a Steps cell places a
 * WinForms TextBox over the canvas. Enter or losing focus writes the parsed value back with an
 * undo record and re-solves the component, while Escape throws the edit away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Parameters;

namespace NorriNex{
    public class CombinationGeneratorAttributes : GH_ComponentAttributes {
        private CombinationGeneratorComponent OwnerList => (CombinationGeneratorComponent)Owner;
        /// <summary>
        /// Vertical sizes are in canvas units, and every row adds ROW_HEIGHT below a HEADER_HEIGHT
        /// band, so three items give a height of 24 + 3*22 = 90.
        /// </summary>
        private const int HEADER_HEIGHT = 24;
        private const int ROW_HEIGHT = 22;
        private const int PADDING = 4;
        private const int BORDER_RADIUS = 4;

        private RectangleF _headerBounds;
        /// <summary>
        /// The outer list is indexed by row and the inner list by column (0 = Name, 1 = Steps). It
        /// is rebuilt on every Layout and stays empty when there are no items.
        /// </summary>
        private readonly List<List<RectangleF>> _cellBounds = new List<List<RectangleF>>();
        /// <summary>
        /// Index of the item whose Steps is being edited, or -1 when no edit is open;
        /// UpdateValueFromText ignores any value outside the Items range.
        /// </summary>
        private int _editRow = -1;
        /// <summary>
        /// Non-null only while an edit box is on the canvas; CommitAndDestroyTextBox uses it to
        /// guard against running twice.
        /// </summary>
        private TextBox _textBox;

        public CombinationGeneratorAttributes(CombinationGeneratorComponent owner) : base(owner) { }

        // -------------------------------------------------------
        // LAYOUT
        // -------------------------------------------------------

        protected override void Layout() {
            // Fix floating-point pivot jitter (stops the component from drifting)
            Pivot = GH_Convert.ToPoint(Pivot);

            // At least one row of height is kept so an empty list still leaves room for the
            // placeholder text drawn in Render.
            int rowCount = Math.Max(1, OwnerList.Items.Count);
            int totalH = HEADER_HEIGHT + (ROW_HEIGHT * rowCount);

            // The width 130 equals the column widths 80 + 50 used below and in RenderHeader, so
            // these values must change together.
            this.Bounds = new RectangleF(Pivot.X, Pivot.Y, 130, totalH);
            
            _headerBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, HEADER_HEIGHT);

            _cellBounds.Clear();
            float[] colWidths = { 80, 50 };

            for (int r = 0; r < OwnerList.Items.Count; r++) {
                List<RectangleF> rowCells = new List<RectangleF>();
                // Example: row 2 starts at Bounds.Y + 24 + 44. Each cell is 18 tall inside a 22
                // row, which leaves the gap where RenderRow draws its separator.
                float currentY = Bounds.Y + HEADER_HEIGHT + (r * ROW_HEIGHT);
                float currentX = Bounds.X + 4;

                for (int c = 0; c < colWidths.Length; c++) {
                    // Each cell is 4 narrower than its column, so the Name cell spans 76 and the
                    // Steps cell 46, with a 4-unit gap between them.
                    rowCells.Add(new RectangleF(currentX, currentY, colWidths[c] - 4, 18));
                    currentX += colWidths[c];
                }
                _cellBounds.Add(rowCells);
            }

            // Both parameters sit halfway down the header (12 of 24), on the left and right edges;
            // InputGrip and OutputGrip return these pivots.
            LayoutParam(Owner.Params.Input[0], new PointF(this.Bounds.Left, Bounds.Y + 12));
            LayoutParam(Owner.Params.Output[0], new PointF(this.Bounds.Right, Bounds.Y + 12));
        }

        private void LayoutParam(IGH_Param param, PointF pivot) {
            param.Attributes.Pivot = pivot;
            // A 4x4 box centred on the pivot, so the parameters take up no visible space of their
            // own.
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X - 2, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        // -------------------------------------------------------
        // RENDER
        // -------------------------------------------------------

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel) {
            // Only the object channel gets custom drawing; wires and the other channels use the
            // default rendering.
            if (channel != GH_CanvasChannel.Objects) {
                base.Render(canvas, g, channel);
                return;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            // 1. Define background shape
            var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, PADDING, 0);
            
            // The transparent capsule is drawn only so the wire grips land at the parameter
            // pivots; the visible body is painted after it.
            capsule.AddInputGrip(Owner.Params.Input[0].Attributes.Pivot);
            capsule.AddOutputGrip(OutputGrip);
            capsule.Render(g, System.Drawing.Color.Transparent);
            capsule.Dispose();


            // 2. Render Body Background
            using (GraphicsPath path = GetRoundedRect(Bounds, BORDER_RADIUS))
            using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(245, 245, 245)))
            using (Pen borderPen = new Pen(Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180), 1))
            {
                // The border turns blue while the component is selected and stays grey otherwise.
                g.FillPath(bgBrush, path);
                g.DrawPath(borderPen, path);
            }

            // 3. Render Header & Data
            RenderHeader(g);
            RenderSummary(g);

            // With no items, only the placeholder is shown, centred in the one reserved row.
            if (OwnerList.Items.Count == 0) {
                var stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                var area = new RectangleF(Bounds.X, Bounds.Y + HEADER_HEIGHT, Bounds.Width, Bounds.Height - HEADER_HEIGHT);
                g.DrawString("Connect a valid Source", GH_FontServer.Standard, Brushes.Gray, area, stringFormat);
            } else {
                for (int i = 0; i < OwnerList.Items.Count; i++) {
                    RenderRow(g, i);
                }
            }
        }
        
        private void RenderSummary(Graphics g) {
            long totalCombinations = 1;
            
            // 1. Calculate Total
            if (OwnerList.Items.Any()) {
                // The count is the product of all Steps, accumulated as a long. Steps of 3, 4 and
                // 5 give 60, shown as "60 Combinations". An empty list shows 0 rather than the
                // seed value of 1.
                totalCombinations = OwnerList.Items.Aggregate(1L, (acc, item) => acc * item.Steps);
            } else {
                totalCombinations = 0;
            }

            // 2. Format String with Thousands Separator
            string text = $"{totalCombinations:N0} Combinations";

            // 3. Define Layout - Align it with the header below
            var stringFormat = new StringFormat { 
                Alignment = StringAlignment.Center, 
                LineAlignment = StringAlignment.Center 
            };
            
            // Place it just above the header
            var textRect = new RectangleF(
                new PointF(_headerBounds.Left, _headerBounds.Top - 20), 
                new SizeF(_headerBounds.Width, HEADER_HEIGHT));

            // 4. Draw it slightly smaller and gray to look like documentation
            using (Font summaryFont = new Font(GH_FontServer.Standard.FontFamily, 7.0f, FontStyle.Italic)) {
                // The text rectangle starts 20 above the header top and is 24 tall, so the centred
                // line falls about 8 units above the component's top edge.
                g.DrawString(text, summaryFont, Brushes.DimGray, textRect, stringFormat);
            }
        }


        private void RenderHeader(Graphics g) {
            var headerRect = _headerBounds;
            headerRect.Inflate(-1, -1);
            // The header band is inset by 1 on each side so its rounded fill stays inside the body
            // border.
            using (GraphicsPath p = GetRoundedRect(headerRect, 3))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(215, 215, 215))) g.FillPath(b, p);

            string[] headers = { "Name", "Steps" };
            // These are the same column widths and 4-unit offset as in Layout, so the labels line
            // up over the cells.
            float[] colWidths = { 80, 50 };
            float hx = Bounds.X + 4;
            var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

            using (Font f = new Font(GH_FontServer.Standard.FontFamily, 7.5f, FontStyle.Bold)) {
                for (int i = 0; i < headers.Length; i++) {
                    var hRect = new RectangleF(hx, _headerBounds.Y, colWidths[i] - 4, _headerBounds.Height);
                    g.DrawString(headers[i], f, Brushes.Black, hRect, sf);
                    hx += colWidths[i];
                }
            }
        }

        private void RenderRow(Graphics g, int rowIndex) {
            // Guards against Items having changed since the last Layout, when the cached
            // rectangles and the list can differ in length.
            if (rowIndex >= _cellBounds.Count || rowIndex >= OwnerList.Items.Count) return;
            var item = OwnerList.Items[rowIndex];
            var rects = _cellBounds[rowIndex];
            string[] texts = { item.Name, item.Steps.ToString() };

            using (Pen p = new Pen(Color.FromArgb(220, 220, 220))) {
                for (int i = 0; i < rects.Count; i++) {
                    var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                    // Name is left-aligned, while Steps is centred and drawn in dark blue, marking
                    // it as the editable column.
                    if (i == 0) sf.Alignment = StringAlignment.Near;
                    Brush txtBrush = (i == 1) ? new SolidBrush(Color.DarkBlue) : Brushes.Black;
                    g.DrawString(texts[i], GH_FontServer.Standard, txtBrush, rects[i], sf);
                    // Only the Steps brush is created here, so only it is disposed; Brushes.Black
                    // is a shared system brush.
                    if (i == 1) txtBrush.Dispose();
                    if (i < rects.Count - 1) {
                        // Vertical divider 2 units right of the cell, in the 4-unit gap between
                        // the columns.
                        g.DrawLine(p, rects[i].Right + 2, rects[i].Top, rects[i].Right + 2, rects[i].Bottom);
                    }
                }
                // Horizontal divider under every row except the last, drawn 2 below the 18-tall
                // cell.
                if (rowIndex < OwnerList.Items.Count - 1) {
                    g.DrawLine(p, Bounds.X, rects[0].Bottom + 2, Bounds.Right, rects[0].Bottom + 2);
                }
            }
        }

        // -------------------------------------------------------
        // INTERACTION (EDIT ON CANVAS)
        // -------------------------------------------------------

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) {
            if (e.Button != MouseButtons.Left) return base.RespondToMouseDoubleClick(sender, e);

            // Only the Steps column (index 1) opens an edit box; double-clicking a Name cell never
            // does.
            int editableColIndex = 1;

            if (_cellBounds.Count > 0) {
                 for (int r = 0; r < _cellBounds.Count; r++) {
                    // Hit testing uses the cells cached by Layout, which are in canvas
                    // coordinates, the same space as e.CanvasLocation.
                    if (_cellBounds[r][editableColIndex].Contains(e.CanvasLocation)) {
                        _editRow = r;
                        ShowTextBox(sender, _cellBounds[r][editableColIndex], OwnerList.Items[r].Steps.ToString());
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            // Double-clicks elsewhere inside the component are consumed and do nothing.
            if (Bounds.Contains(e.CanvasLocation)) return GH_ObjectResponse.Handled;

            return base.RespondToMouseDoubleClick(sender, e);
        }

        private void ShowTextBox(GH_Canvas canvas, RectangleF targetRect, string initialText) {
            float zoom = canvas.Viewport.Zoom;
            // The box is sized in screen pixels, so its font scales with the canvas zoom. It is
            // held at 8 or above so the text stays legible when zoomed out.
            float fontSize = (float)GH_FontServer.Standard.Size * zoom;
            if (fontSize < 8) fontSize = 8;
            
            Font textFont = new Font(GH_FontServer.Standard.FontFamily, fontSize);

            _textBox = new TextBox {
                Text = initialText,
                Font = textFont,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center,
                AutoSize = false
            };

            // Converts the cell from canvas to control coordinates so the box covers the cell at
            // the current zoom and pan.
            var screenRect = canvas.Viewport.ProjectRectangle(targetRect);
            _textBox.Bounds = Rectangle.Round(screenRect);

            _textBox.KeyDown += TextBox_KeyDown;
            _textBox.LostFocus += TextBox_LostFocus;
            // The zoomed font belongs to this box and is released when the box is disposed.
            _textBox.Disposed += (s, args) => textFont.Dispose(); 

            canvas.Controls.Add(_textBox);
            _textBox.Focus();
            _textBox.SelectAll();
        }

        private void CommitAndDestroyTextBox() {
            if (_textBox == null) return;
            TextBox tb = _textBox;
            // Clearing the field first makes any second call return early, for example when
            // LostFocus fires during removal after Enter has already committed.
            _textBox = null;

            tb.KeyDown -= TextBox_KeyDown;
            tb.LostFocus -= TextBox_LostFocus;

            // The undo record is taken before the value changes, so undo restores the old Steps.
            OwnerList.RecordUndoEvent("Edit Steps Value");
            
            UpdateValueFromText(tb.Text);

            tb.Parent?.Controls.Remove(tb);
            tb.Dispose();
            _editRow = -1;

            // Re-solving the owner refreshes its output and the combination count.
            OwnerList.ExpireSolution(true);
        }

        private void TextBox_LostFocus(object sender, EventArgs e) => CommitAndDestroyTextBox();

        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                CommitAndDestroyTextBox();
                e.Handled = true; e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape) {
                // Escape removes the box without calling UpdateValueFromText or recording undo, so
                // Steps keeps its old value and only the display is refreshed.
                TextBox tb = _textBox;
                _textBox = null;
                tb.KeyDown -= TextBox_KeyDown;
                tb.LostFocus -= TextBox_LostFocus;
                tb.Parent?.Controls.Remove(tb);
                tb.Dispose();
                Owner.OnDisplayExpired(true);
            }
        }

        private void UpdateValueFromText(string text) {
            if (_editRow < 0 || _editRow >= OwnerList.Items.Count) return;

            if (int.TryParse(text, out int sVal)) {
                // Text that is not an integer leaves Steps unchanged, and values below 1 become 1,
                // so "0" or "-3" give 1.
                OwnerList.Items[_editRow].Steps = Math.Max(1, sVal);
            }
        }

        // -------------------------------------------------------
        // GEOMETRY
        // -------------------------------------------------------

        public override PointF InputGrip => Owner.Params.Input[0].Attributes.Pivot;
        public override PointF OutputGrip => Owner.Params.Output[0].Attributes.Pivot;
        public override bool TooltipEnabled => false;
        public override bool AllowMessageBalloon => false;

        private GraphicsPath GetRoundedRect(RectangleF rect, float radius) {
            GraphicsPath path = new GraphicsPath();
            if (radius <= 0) { path.AddRectangle(rect); return path; }
            float d = radius * 2;
            RectangleF arc = new RectangleF(rect.Location, new SizeF(d, d));
            // Four quarter arcs of diameter 2*radius run clockwise from top-left through
            // top-right, bottom-right and bottom-left; CloseFigure joins them with the straight
            // edges.
            path.AddArc(arc, 180, 90);
            arc.X = rect.Right - d; path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - d; path.AddArc(arc, 0, 90);
            arc.X = rect.Left; path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
