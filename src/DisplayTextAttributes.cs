/*
 * Draws a Grasshopper component as a scrollable table of a data tree. Each branch path becomes a
 * column, each item index becomes a row, and the table has a title bar, a header row, an index
 * column and optional scroll bars. Layout measures the owner's input data, fits or clamps the
 * bounds, and splits them into regions while deciding which scroll bars show. LayoutText then
 * builds a list of cell rectangles, only for the rows in view, shifted by the owner's scroll
 * ratios. Render draws from that list, and RenderScrollBars also stores the grip rectangles that
 * the mouse handlers hit-test, so a grip can be grabbed only after a render. Clicks toggle
 * selection or open pattern dialogs through the owner, keyed by "path_index" strings, and grip
 * drags change the owner's scroll ratios and expire the layout so the cells are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace NorriNex
{
    /// <summary>
    /// Keeps the geometry and the drag state here, while the data, the selection, the display mode
    /// and the scroll ratios all live on the owning DisplayTab.
    /// </summary>
    public class DisplayTextAttributes : GH_ResizableAttributes<DisplayTab>
    {
        // dimensions and sizes
        private const int SCROLLBAR_SIZE = 12;
        private const int DEFAULT_ROW_HEIGHT = 22;
        private const int DEFAULT_CELL_WIDTH = 100;
        /// <summary>
        /// Point mode shows one bullet per cell, so its columns are much narrower than text
        /// columns.
        /// </summary>
        private const int POINT_DISPLAY_CELL_WIDTH = 24;
        private const int MIN_GRIP_SIZE = 15;
        private const int TITLE_HEIGHT = 24;
        private const int HEADER_ROW_HEIGHT = 20;
        /// <summary>
        /// Also the width of the select toggle button that sits in the top-left corner above the
        /// index column.
        /// </summary>
        private const int INDEX_COLUMN_WIDTH = 40;

        // cell structure for rendering
        private struct Cell
        {
            public Rectangle Rectangle;
            public string Content;
            public int Row;
            public int Column;
            /// <summary>
            /// Header cells use Row -1 and index cells use Column -1. Message cells from
            /// AddEmptyCell use -1 for both and set neither flag, so they are drawn and hit-tested
            /// like data cells.
            /// </summary>
            public bool IsHeader;
            public bool IsIndexColumn;
            /// <summary>
            /// Set only on data cells; header, index and message cells leave it null.
            /// </summary>
            public string CellKey; // path_index format for cell selection
        }

        // private fields - data
        private List<Cell> m_cells;
        /// <summary>
        /// True until the first Layout fits the bounds to the content. ResetLayoutFlag sets it
        /// again so the next Layout re-fits instead of keeping the user's size.
        /// </summary>
        private bool m_isInitialLayout = true;

        // private fields - scrolling
        private MouseInteraction m_mouseMode = MouseInteraction.None;
        /// <summary>
        /// The drag origin and the ratios captured at mouse down let each move compute the new
        /// ratio from the total displacement, so rounding on each step does not add up.
        /// </summary>
        private PointF m_scrollDragStartPoint = PointF.Empty;
        private double m_scrollDragStartRatioV = 0.0;
        private double m_scrollDragStartRatioH = 0.0;
        /// <summary>
        /// Full table size in pixels without the header and index column: the longest branch times
        /// the row height, and the path count times the cell width.
        /// </summary>
        private float m_totalContentWidth;
        private float m_totalContentHeight;
        private bool m_vScrollVisible;
        private bool m_hScrollVisible;
        private Rectangle m_verticalScrollBarBounds = Rectangle.Empty;
        /// <summary>
        /// Filled in RenderScrollBars rather than Layout, so it reflects the last render.
        /// </summary>
        private Rectangle m_verticalScrollGripBounds = Rectangle.Empty;
        private Rectangle m_horizontalScrollBarBounds = Rectangle.Empty;
        private Rectangle m_horizontalScrollGripBounds = Rectangle.Empty;

        // private fields - layout
        private Rectangle m_titleBounds = Rectangle.Empty;
        private Rectangle m_tableBounds = Rectangle.Empty;
        private Rectangle m_headerRowBounds = Rectangle.Empty;
        private Rectangle m_indexColumnBounds = Rectangle.Empty;
        /// <summary>
        /// Viewport for data cells after the header row, the index column and any visible scroll
        /// bars are removed.
        /// </summary>
        private Rectangle m_dataBounds = Rectangle.Empty;

        private enum MouseInteraction
        {
            None,
            DraggingVerticalGrip,
            DraggingHorizontalGrip
        }

        internal DisplayTextAttributes(DisplayTab owner) : base(owner)
        {
            Pivot = new PointF(0f, 0f);
            Bounds = new RectangleF(Pivot, new SizeF(450f, 244f)); // default size: 1.5x 300x163
        }

        /// <summary>
        /// Lets the owner force the next Layout to size the component from its content again.
        /// </summary>
        public void ResetLayoutFlag()
        {
            m_isInitialLayout = true;
        }

        protected override Size MinimumSize => new Size(76, 71); // 2/3 of 114x107, smaller than initial size

        protected override Padding SizingBorders => new Padding(8);

        public override bool TooltipEnabled => false;

        protected override void Layout()
        {
            base.Layout();

            // get input data and calculate content dimensions
            var inputData = Owner.GetInputData();
            // Rows come from the longest branch; shorter branches get blank cells below their last
            // item. DefaultIfEmpty keeps Max from throwing when there are no paths.
            var maxRowCount = 0;
            if (inputData != null && !inputData.IsEmpty)
            {
                maxRowCount = inputData.Paths
                    .Select(p => inputData.get_Branch(p)?.Count ?? 0)
                    .DefaultIfEmpty(0)
                    .Max();
            }
            // Example: a longest branch of 10 items gives 220 px.
            m_totalContentHeight = maxRowCount * DEFAULT_ROW_HEIGHT;
            var cellWidth = Owner.showAsPoints ? POINT_DISPLAY_CELL_WIDTH : DEFAULT_CELL_WIDTH;
            // Example: 5 paths give 500 px as text or 120 px as points.
            m_totalContentWidth = (inputData?.PathCount ?? 0) * cellWidth;

            if (m_isInitialLayout)
            {
                // restore initial layout logic
                float contentH = TITLE_HEIGHT + HEADER_ROW_HEIGHT + m_totalContentHeight;
                // Height is capped so tall trees scroll. Example: 10 rows need 24 + 20 + 220 = 264
                // px, which is cut to about 244.
                float maxH = 1.5f * 163f; // ~244
                float newH = Math.Min(contentH, maxH);
                newH = Math.Max(newH, MinimumSize.Height);
                
                // In text mode the width is not fitted and stays at the constructor's width.
                var newW = Bounds.Width; // keep default width for AsText
                if (Owner.showAsPoints)
                {
                    int pathCount = inputData?.PathCount ?? 0;
                    if (pathCount > 0)
                    {
                        // Room for a vertical bar is added only when the height cap cut off rows.
                        float vScrollbarSpace = (newH < contentH) ? SCROLLBAR_SIZE : 0;
                        float contentW = INDEX_COLUMN_WIDTH + m_totalContentWidth + vScrollbarSpace;
                        float maxW = 2.0f * 400f; // 800
                        newW = Math.Min(contentW, maxW);
                        newW = Math.Max(newW, MinimumSize.Width);
                    }
                }
                // The flag is cleared after the first fit, so later layouts keep the user's size.
                Bounds = new RectangleF(Bounds.Location, new SizeF(newW, newH));
                m_isInitialLayout = false;
            }
            else
            {
                // dynamic resize
                float hScrollbarSpace = (m_totalContentWidth > Bounds.Width - INDEX_COLUMN_WIDTH) ? SCROLLBAR_SIZE : 0;
                float contentH = TITLE_HEIGHT + HEADER_ROW_HEIGHT + m_totalContentHeight + hScrollbarSpace;
                if (Bounds.Height > contentH)
                {
                    Bounds = new RectangleF(Bounds.Location, new SizeF(Bounds.Width, contentH));
                }

                if (Owner.showAsPoints)
                {
                    // In point mode the width also snaps down to the content, plus a vertical bar
                    // if the rows still overflow.
                    float vScrollbarSpace = (m_totalContentHeight > (Bounds.Height - TITLE_HEIGHT - HEADER_ROW_HEIGHT - hScrollbarSpace)) ? SCROLLBAR_SIZE : 0;
                    float contentW = INDEX_COLUMN_WIDTH + m_totalContentWidth + vScrollbarSpace;
                    if (Bounds.Width > contentW)
                    {
                        Bounds = new RectangleF(Bounds.Location, new SizeF(contentW, Bounds.Height));
                    }
                }
            }

            // calculate layout regions
            m_titleBounds = new Rectangle(
                (int)Bounds.X,
                (int)Bounds.Y,
                (int)Bounds.Width,
                TITLE_HEIGHT
            );

            m_tableBounds = new Rectangle(
                (int)Bounds.X,
                m_titleBounds.Bottom,
                (int)Bounds.Width,
                (int)Bounds.Height - TITLE_HEIGHT
            );

            // Space for data before any scroll bar is taken off, used only to decide bar
            // visibility.
            var contentArea = new Rectangle(
                m_tableBounds.X + INDEX_COLUMN_WIDTH,
                m_tableBounds.Y + HEADER_ROW_HEIGHT,
                m_tableBounds.Width - INDEX_COLUMN_WIDTH,
                m_tableBounds.Height - HEADER_ROW_HEIGHT
            );

            // determine scroll bar visibility with iteration
            m_vScrollVisible = m_totalContentHeight > contentArea.Height;
            // Visibility is checked in two passes because each bar takes 12 px from the other
            // axis. Example: content 300 px wide in an area 305 px wide, with rows overflowing,
            // shows a vertical bar; the width drops to 293 px, so a horizontal bar shows too.
            m_hScrollVisible = m_totalContentWidth > contentArea.Width;
            if (m_vScrollVisible)
                m_hScrollVisible = m_totalContentWidth > contentArea.Width - SCROLLBAR_SIZE;
            if (m_hScrollVisible)
                m_vScrollVisible = m_totalContentHeight > contentArea.Height - SCROLLBAR_SIZE;

            // main data area after scroll bars
            int dataWidth = m_tableBounds.Width - INDEX_COLUMN_WIDTH - (m_vScrollVisible ? SCROLLBAR_SIZE : 0);
            int dataHeight = m_tableBounds.Height - HEADER_ROW_HEIGHT - (m_hScrollVisible ? SCROLLBAR_SIZE : 0);

            // layout regions
            m_dataBounds = new Rectangle(
                m_tableBounds.X + INDEX_COLUMN_WIDTH,
                m_tableBounds.Y + HEADER_ROW_HEIGHT,
                dataWidth,
                dataHeight
            );

            // The header row starts after the index column and matches the data width, so headers
            // scroll in line with their columns.
            m_headerRowBounds = new Rectangle(
                m_dataBounds.X,
                m_tableBounds.Y,
                dataWidth,
                HEADER_ROW_HEIGHT
            );

            // The index column lines up with the data rows vertically and has the same height.
            m_indexColumnBounds = new Rectangle(
                m_tableBounds.X,
                m_dataBounds.Y,
                INDEX_COLUMN_WIDTH,
                dataHeight
            );

            // scroll bar bounds
            m_verticalScrollBarBounds = m_vScrollVisible
                ? new Rectangle(
                    m_tableBounds.Right - SCROLLBAR_SIZE,
                    m_tableBounds.Top,
                    SCROLLBAR_SIZE,
                    m_tableBounds.Height - (m_hScrollVisible ? SCROLLBAR_SIZE : 0))
                : Rectangle.Empty;

            // The horizontal bar spans the full table width, under the index column as well.
            m_horizontalScrollBarBounds = m_hScrollVisible
                ? new Rectangle(
                    m_tableBounds.Left,
                    m_tableBounds.Bottom - SCROLLBAR_SIZE,
                    m_tableBounds.Width,
                    SCROLLBAR_SIZE)
                : Rectangle.Empty;

            // reset scroll ratios if bars are invisible
            if (!m_vScrollVisible) Owner.VerticalScrollRatio = 0.0;
            if (!m_hScrollVisible) Owner.HorizontalScrollRatio = 0.0;

            // The cells are rebuilt from the new regions every time the layout runs.
            LayoutText();
        }

        /// <summary>
        /// Dropping the cells keeps hit tests off stale rectangles. RenderTable rebuilds them when
        /// the list is null.
        /// </summary>
        public override void ExpireLayout()
        {
            base.ExpireLayout();
            m_cells = null;
        }

        /// <summary>
        /// Clicks are checked in priority order: the scroll grips, the title bar (handed to the
        /// base so the component can be selected and moved), the select toggle, and then cell
        /// selection only when selection is enabled.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var point = GH_Convert.ToPoint(e.CanvasLocation);

            if (e.Button == MouseButtons.Left)
            {
                // check scroll bar grips
                if (m_vScrollVisible && m_verticalScrollGripBounds.Contains(point))
                {
                    m_mouseMode = MouseInteraction.DraggingVerticalGrip;
                    // Stores the start point and ratio; RespondToMouseMove computes every later
                    // position from these.
                    m_scrollDragStartPoint = e.CanvasLocation;
                    m_scrollDragStartRatioV = Owner.VerticalScrollRatio;
                    return GH_ObjectResponse.Handled;
                }

                if (m_hScrollVisible && m_horizontalScrollGripBounds.Contains(point))
                {
                    m_mouseMode = MouseInteraction.DraggingHorizontalGrip;
                    m_scrollDragStartPoint = e.CanvasLocation;
                    m_scrollDragStartRatioH = Owner.HorizontalScrollRatio;
                    return GH_ObjectResponse.Handled;
                }

                if (m_titleBounds.Contains(point))
                {
                    return base.RespondToMouseDown(sender, e);
                }

                // Same rectangle that RenderTable draws as the select toggle.
                var selectButtonRect = new Rectangle(
                    m_tableBounds.X,
                    m_tableBounds.Y,
                    INDEX_COLUMN_WIDTH,
                    HEADER_ROW_HEIGHT
                );

                if (selectButtonRect.Contains(point))
                {
                    Owner.selectionEnabled = !Owner.selectionEnabled;
                    sender.Refresh();
                    return GH_ObjectResponse.Capture;
                }

                // With selection off, table clicks return Ignore so the canvas handles them.
                if (!Owner.selectionEnabled)
                    return GH_ObjectResponse.Ignore;

                // The list holds only the rows in view, so rows scrolled out of view cannot be
                // hit.
                if (m_cells != null)
                {
                    foreach (var cell in m_cells)
                    {
                        var cellRect = cell.Rectangle;
                        if (cellRect.Contains(point))
                        {
                            if (cell.IsHeader && cell.Column >= 0)
                            {
                                Owner.ToggleColumnSelection(cell.Column);
                                return GH_ObjectResponse.Capture;
                            }
                            else if (cell.IsIndexColumn && cell.Row >= 0)
                            {
                                Owner.ToggleRowSelection(cell.Row);
                                return GH_ObjectResponse.Capture;
                            }
                            else if (!cell.IsHeader && !cell.IsIndexColumn && m_dataBounds.Contains(point))
                            {
                                Owner.ToggleCellSelection(cell.CellKey);
                                return GH_ObjectResponse.Capture;
                            }
                        }
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right click opens the owner's pattern dialog: true with a column index for a
                // header, false with a row index for an index cell.
                if (!Owner.selectionEnabled)
                    return GH_ObjectResponse.Ignore;

                if (m_cells != null)
                {
                    foreach (var cell in m_cells)
                    {
                        var cellRect = cell.Rectangle;
                        if (cellRect.Contains(point))
                        {
                            if (cell.IsHeader && cell.Column >= 0)
                            {
                                Owner.ShowPatternDialog(true, cell.Column);
                                return GH_ObjectResponse.Capture;
                            }
                            else if (cell.IsIndexColumn && cell.Row >= 0)
                            {
                                Owner.ShowPatternDialog(false, cell.Row);
                                return GH_ObjectResponse.Capture;
                            }
                        }
                    }
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            switch (m_mouseMode)
            {
                case MouseInteraction.DraggingVerticalGrip:
                    // The new ratio is the start ratio plus the drag distance over the grip's free
                    // travel. Example: a 200 px bar with a 50 px grip gives 150 px of travel, and
                    // dragging 75 px down from ratio 0 gives 0.5. The travel check avoids dividing
                    // by zero when the grip fills the bar.
                    var deltaV = e.CanvasLocation.Y - m_scrollDragStartPoint.Y;
                    var travelV = m_verticalScrollBarBounds.Height - m_verticalScrollGripBounds.Height;
                    if (travelV > 0)
                    {
                        Owner.VerticalScrollRatio = m_scrollDragStartRatioV + (deltaV / travelV);
                        // Expiring the layout rebuilds the cells at the new offset before the
                        // refresh redraws them.
                        ExpireLayout();
                        sender.Refresh();
                    }
                    return GH_ObjectResponse.Capture;

                case MouseInteraction.DraggingHorizontalGrip:
                    var deltaH = e.CanvasLocation.X - m_scrollDragStartPoint.X;
                    var travelH = m_horizontalScrollBarBounds.Width - m_horizontalScrollGripBounds.Width;
                    if (travelH > 0)
                    {
                        Owner.HorizontalScrollRatio = m_scrollDragStartRatioH + (deltaH / travelH);
                        ExpireLayout();
                        sender.Refresh();
                    }
                    return GH_ObjectResponse.Capture;
            }

            // Hovering a grip sets the default cursor and captures the move so the base handler
            // does not process it.
            var point = GH_Convert.ToPoint(e.CanvasLocation);
            var onV = m_vScrollVisible && m_verticalScrollGripBounds.Contains(point);
            var onH = m_hScrollVisible && m_horizontalScrollGripBounds.Contains(point);
            if (onV || onH)
            {
                sender.Cursor = Cursors.Default;
                return GH_ObjectResponse.Capture;
            }

            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Any drag ends on mouse up. Release gives the mouse back to the canvas.
            if (m_mouseMode != MouseInteraction.None)
            {
                m_mouseMode = MouseInteraction.None;
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Every double click is captured, so the base handler never sees one.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // no expand/collapse in text
            return GH_ObjectResponse.Capture;
        }

        /// <summary>
        /// Builds the cells for the current regions and scroll ratios: one header per path, one
        /// index cell per row in view, and one data cell per path and row in view. When there is
        /// nothing to show it adds a single message cell instead.
        /// </summary>
        private void LayoutText()
        {
            m_cells = new List<Cell>();

            var inputData = Owner.GetInputData();
            // A non-positive data height happens when the component is too short for any rows.
            if (inputData == null || inputData.IsEmpty || m_dataBounds.Height <= 0)
            {
                AddEmptyCell(m_dataBounds, "No Data");
                return;
            }

            var paths = inputData.Paths.ToList();
            int totalColumns = paths.Count;
            // Recovers the same row count Layout found, from the stored content height.
            int totalRows = (int)(m_totalContentHeight / DEFAULT_ROW_HEIGHT);

            if (totalRows == 0 && totalColumns == 0)
            {
                AddEmptyCell(m_dataBounds, "Empty Branches");
                return;
            }

            // calculate column width
            float columnWidth;
            if (Owner.showAsPoints)
            {
                columnWidth = POINT_DISPLAY_CELL_WIDTH;
            }
            else
            {
                // In text mode the columns stretch to fill the viewport when there is no
                // horizontal bar. Example: 3 paths in a 360 px viewport get 120 px each. With the
                // bar shown they stay at 100 px, so they match m_totalContentWidth.
                columnWidth = (m_hScrollVisible || totalColumns == 0) ? DEFAULT_CELL_WIDTH : m_dataBounds.Width / (float)totalColumns;
            }

            // The offset is the hidden part of the content times the ratio. Example: 500 px of
            // content in a 300 px viewport at ratio 0.5 shifts everything 100 px left.
            var xOffset = m_hScrollVisible ? (m_totalContentWidth - m_dataBounds.Width) * Owner.HorizontalScrollRatio : 0.0;
            var yOffset = m_vScrollVisible ? (m_totalContentHeight - m_dataBounds.Height) * Owner.VerticalScrollRatio : 0.0;

            for (int j = 0; j < totalColumns; j++)
            {
                var branch = inputData.get_Branch(paths[j]);
                var path = paths[j]; // capture path for counter-based identification

                // build complete cell data in a single step
                var headerCell = new Cell
                {
                    Rectangle = new Rectangle(
                        (int)(m_headerRowBounds.X + (j * columnWidth) - xOffset),
                        m_headerRowBounds.Y,
                        (int)columnWidth,
                        m_headerRowBounds.Height
                    ),
                    Column = j,
                    Row = -1,
                    IsHeader = true,
                    Content = $"{paths[j]}"
                };
                m_cells.Add(headerCell);

                // Calculate visible row range based on scroll ratio
                int firstVisibleRow = (int)(yOffset / DEFAULT_ROW_HEIGHT);
                int visibleRowCount = (int)Math.Ceiling(m_dataBounds.Height / (double)DEFAULT_ROW_HEIGHT) + 1;
                int lastVisibleRow = firstVisibleRow + visibleRowCount;

                // create data cells only for visible rows
                for (int i = firstVisibleRow; i < lastVisibleRow && i < totalRows; i++)
                {
                    // first handle the index column
                    if (j == 0)
                    {
                        var indexCell = new Cell
                        {
                            Rectangle = new Rectangle(
                                m_indexColumnBounds.X,
                                (int)(m_indexColumnBounds.Y + (i * DEFAULT_ROW_HEIGHT) - yOffset),
                                m_indexColumnBounds.Width,
                                DEFAULT_ROW_HEIGHT
                            ),
                            Column = -1,
                            Row = i,
                            IsIndexColumn = true,
                            Content = i.ToString()
                        };
                        m_cells.Add(indexCell);
                    }

                    // then handle data cell
                    var dataCell = new Cell
                    {
                        Rectangle = new Rectangle(
                            (int)(m_dataBounds.X + (j * columnWidth) - xOffset),
                            (int)(m_dataBounds.Y + (i * DEFAULT_ROW_HEIGHT) - yOffset),
                            (int)columnWidth,
                            DEFAULT_ROW_HEIGHT
                        ),
                        Column = j,
                        Row = i,
                        CellKey = $"{path}_{i}" // use GH counter format for cell selection
                    };

                    // set content with null-safety
                    string content;
                    // Rows past the end of a branch, and items that are not GH_String, give blank
                    // cells. Point mode shows a bullet for any text item.
                    if (i < branch.Count && branch[i] is GH_String textItem)
                    {
                        content = Owner.showAsPoints ? "●" : (textItem.Value ?? "");
                    }
                    else
                    {
                        content = "";
                    }

                    dataCell.Content = content;
                    m_cells.Add(dataCell);
                }
            }

            // handle edge case: paths exist but no rows
            if (totalRows == 0 && totalColumns > 0)
            {
                AddEmptyCell(m_dataBounds, "");
            }
        }

        /// <summary>
        /// Adds a message cell only when the rectangle has a positive size, so collapsed regions
        /// get no cell.
        /// </summary>
        private void AddEmptyCell(Rectangle rectangle, string message)
        {
            if (rectangle.Width > 0 && rectangle.Height > 0)
            {
                var emptyCell = new Cell
                {
                    Row = -1,
                    Column = -1,
                    Rectangle = rectangle,
                    Content = message
                };
                m_cells.Add(emptyCell);
            }
        }

        public override PointF InputGrip
        {
            // The wire grips sit at the vertical middle of the title bar (top + 12), not of the
            // whole table.
            get { return new PointF(Bounds.Left, Bounds.Top + TITLE_HEIGHT / 2); }
        }

        public override PointF OutputGrip
        {
            get { return new PointF(Bounds.Right, Bounds.Top + TITLE_HEIGHT / 2); }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            switch (channel)
            {
                case GH_CanvasChannel.Wires:
                    // wires must be rendered BEFORE the capsule to prevent occlusion
                    RenderIncomingWires(canvas.Painter, Owner.Sources, Owner.WireDisplay);
                    break;

                case GH_CanvasChannel.Objects: // objects channel
                    var capsule = GH_Capsule.CreateCapsule(GH_Convert.ToRectangle(Bounds), GH_Palette.Normal, 0, 0);
                    capsule.AddInputGrip(InputGrip);
                    capsule.AddOutputGrip(OutputGrip);
                    capsule.Render(graphics, false, Owner.Locked, false);
                    // The capsule is disposed right after drawing because it is created anew on
                    // each render.
                    capsule.Dispose();

                    // ZoomFadeLow is the alpha used for every color below. At 0 nothing would
                    // show, so the table is skipped.
                    if (GH_Canvas.ZoomFadeLow == 0) return;

                    canvas.SetSmartTextRenderingHint();

                    // render the three main components
                    RenderTitleBar(graphics, GH_Canvas.ZoomFadeLow);
                    // The table is drawn before the scroll bars, and drawing the bars also
                    // refreshes the grip rectangles for hit-testing.
                    RenderTable(canvas, graphics, GH_Canvas.ZoomFadeLow);
                    RenderScrollBars(graphics, GH_Canvas.ZoomFadeLow);
                    break;
            }
        }

        private void RenderTitleBar(Graphics graphics, int zoomFadeLow)
        {
            // Colors come from the capsule style, so the title line and text follow the selected
            // and locked states.
            var style = GH_CapsuleRenderEngine.GetImpliedStyle(GH_Palette.Normal, Selected, Owner.Locked, false);

            using (var pen = new Pen(Color.FromArgb(zoomFadeLow, style.Edge)))
            {
                graphics.DrawLine(pen, m_titleBounds.Left, m_titleBounds.Bottom, m_titleBounds.Right, m_titleBounds.Bottom);
            }

            using (var brush = new SolidBrush(Color.FromArgb(zoomFadeLow, style.Text)))
            {
                graphics.DrawString(Owner.NickName, GH_FontServer.StandardBold, brush, m_titleBounds, GH_TextRenderingConstants.CenterCenter);
            }
        }

        private void RenderTable(GH_Canvas canvas, Graphics graphics, int zoomFadeLow)
        {
            // Rebuilds the cells when ExpireLayout dropped them. The second check returns if the
            // list is still null.
            if (m_cells == null) LayoutText();
            if (m_cells == null) return;

            var font = GH_FontServer.ConsoleSmallAdjusted;

            // set clipping to avoid data passing into labels
            var oldClip = graphics.Clip;

            // 1. fill all header backgrounds first
            using (var headerBgBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, 170, 200, 220)))
            using (var indexBgBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, 220, 220, 200)))
            using (var dataBgBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, Color.White)))
            {
                graphics.FillRectangle(headerBgBrush, m_headerRowBounds);
                graphics.FillRectangle(indexBgBrush, m_indexColumnBounds);
                graphics.FillRectangle(dataBgBrush, m_dataBounds);
            }

            // 2. render component cells and text
            graphics.SetClip(m_dataBounds, CombineMode.Intersect);
            using (var textBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, Color.Black)))
            {
                // Message cells carry neither flag, so they are drawn here along with the data
                // cells.
                foreach (var cell in m_cells.Where(c => !c.IsHeader && !c.IsIndexColumn))
                {
                    var cellRect = cell.Rectangle;

                    // fill selected cell background
                    if (Owner.IsCellSelected(cell.CellKey))
                    {
                        var backgroundColor = Color.FromArgb(zoomFadeLow, Color.LightGreen);
                        using (var selectionBrush = new SolidBrush(backgroundColor))
                        {
                            graphics.FillRectangle(selectionBrush, cellRect);
                        }
                    }

                    // draw component text
                    graphics.DrawString(cell.Content, font, textBrush, cellRect, GH_TextRenderingConstants.CenterCenter);
                }
            }
            graphics.Clip = oldClip; // restore clipping

            // 3. render column and row headers on top of data
            graphics.SetClip(m_headerRowBounds, CombineMode.Intersect);
            using (var textBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, Color.DarkBlue)))
            {
                foreach (var cell in m_cells.Where(c => c.IsHeader))
                {
                    // fill fully selected column header background
                    if (IsColumnFullySelected(cell.Column))
                    {
                        var backgroundColor = Color.FromArgb(zoomFadeLow, 120, 170, 200);
                        using (var selectionBrush = new SolidBrush(backgroundColor))
                        {
                            graphics.FillRectangle(selectionBrush, cell.Rectangle);
                        }
                    }
                    graphics.DrawString(cell.Content, font, textBrush, cell.Rectangle, GH_TextRenderingConstants.CenterCenter);
                }
            }
            graphics.Clip = oldClip; // restore clipping

            graphics.SetClip(m_indexColumnBounds, CombineMode.Intersect);
            using (var textBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, Color.DarkBlue)))
            {
                foreach (var cell in m_cells.Where(c => c.IsIndexColumn))
                {
                    // fill fully selected row index background
                    if (IsRowFullySelected(cell.Row))
                    {
                        var backgroundColor = Color.FromArgb(zoomFadeLow, 190, 190, 150);
                        using (var selectionBrush = new SolidBrush(backgroundColor))
                        {
                            graphics.FillRectangle(selectionBrush, cell.Rectangle);
                        }
                    }
                    graphics.DrawString(cell.Content, font, textBrush, cell.Rectangle, GH_TextRenderingConstants.CenterCenter);
                }
            }
            graphics.Clip = oldClip; // restore clipping

            // 4. render grid lines on top of everything
            using (var glPen = new Pen(Color.FromArgb(zoomFadeLow, Color.Black), 0.5f))
            {
                // draw only the lines that intersect the current viewport
                var inputData = Owner.GetInputData();
                if (inputData != null && !inputData.IsEmpty)
                {
                    var paths = inputData.Paths.ToList();
                    int totalColumns = paths.Count;
                    int totalRows = (int)(m_totalContentHeight / DEFAULT_ROW_HEIGHT);

                    float columnWidth = Owner.showAsPoints ? POINT_DISPLAY_CELL_WIDTH :
                                      (m_hScrollVisible || totalColumns == 0) ? DEFAULT_CELL_WIDTH : m_dataBounds.Width / (float)totalColumns;

                    // calculate scroll offsets
                    float xOffset = m_hScrollVisible ? (m_totalContentWidth - m_dataBounds.Width) * (float)Owner.HorizontalScrollRatio : 0;
                    float yOffset = m_vScrollVisible ? (m_totalContentHeight - m_dataBounds.Height) * (float)Owner.VerticalScrollRatio : 0;

                    // column dividers within data area
                    for (int col = 0; col <= totalColumns; col++)
                    {
                        float x = m_dataBounds.X + col * columnWidth - xOffset;
                        if (x >= m_dataBounds.Left && x <= m_dataBounds.Right + 1)
                            graphics.DrawLine(glPen, x, m_dataBounds.Top, x, m_dataBounds.Bottom);
                    }

                    // row dividers within data area
                    for (int row = 0; row <= totalRows; row++)
                    {
                        float y = m_dataBounds.Y + row * DEFAULT_ROW_HEIGHT - yOffset;
                        if (y >= m_dataBounds.Top && y <= m_dataBounds.Bottom + 1)
                            graphics.DrawLine(glPen, m_dataBounds.Left, y, m_dataBounds.Right, y);
                    }

                    // header dividers within header area
                    for (int col = 0; col <= totalColumns; col++)
                    {
                        float x = m_headerRowBounds.X + col * columnWidth - xOffset;
                        if (x >= m_headerRowBounds.Left && x <= m_headerRowBounds.Right + 1)
                            graphics.DrawLine(glPen, x, m_headerRowBounds.Top, x, m_headerRowBounds.Bottom);
                    }

                    // header boundaries
                    graphics.DrawLine(glPen, m_headerRowBounds.Left, m_headerRowBounds.Top, m_headerRowBounds.Right, m_headerRowBounds.Top);
                    graphics.DrawLine(glPen, m_headerRowBounds.Left, m_headerRowBounds.Bottom, m_headerRowBounds.Right, m_headerRowBounds.Bottom);

                    // index dividers within index area
                    for (int row = 0; row <= totalRows; row++)
                    {
                        float y = m_indexColumnBounds.Y + row * DEFAULT_ROW_HEIGHT - yOffset;
                        if (y >= m_indexColumnBounds.Top && y <= m_indexColumnBounds.Bottom + 1)
                            graphics.DrawLine(glPen, m_indexColumnBounds.Left, y, m_indexColumnBounds.Right, y);
                    }

                    // index boundaries
                    graphics.DrawLine(glPen, m_indexColumnBounds.Left, m_indexColumnBounds.Top, m_indexColumnBounds.Left, m_indexColumnBounds.Bottom);
                    graphics.DrawLine(glPen, m_indexColumnBounds.Right, m_indexColumnBounds.Top, m_indexColumnBounds.Right, m_indexColumnBounds.Bottom);
                }
            }

            // 5. render select button on top
            var selectButtonRect = new Rectangle(
                m_tableBounds.X,
                m_tableBounds.Y,
                INDEX_COLUMN_WIDTH,
                HEADER_ROW_HEIGHT
            );

            var buttonColor = Owner.selectionEnabled
                ? Color.FromArgb(zoomFadeLow, 200, 255, 200)
                : Color.FromArgb(zoomFadeLow, 255, 200, 200);

            using (var buttonBrush = new SolidBrush(buttonColor))
            {
                graphics.FillRectangle(buttonBrush, selectButtonRect);
            }

            using (var pen = new Pen(Color.FromArgb(zoomFadeLow, Color.Black), 0.5f))
            {
                graphics.DrawRectangle(pen, selectButtonRect);
            }

            var buttonText = Owner.selectionEnabled ? "✓" : "✗";
            var textColor = Owner.selectionEnabled ? Color.Green : Color.Red;
            using (var textBrush = new SolidBrush(Color.FromArgb(zoomFadeLow, textColor)))
            using (var f = new Font("Arial", 10, FontStyle.Bold))
            {
                graphics.DrawString(buttonText, f, textBrush, selectButtonRect, GH_TextRenderingConstants.CenterCenter);
            }
        }

        private void RenderScrollBars(Graphics graphics, int zoomFadeLow)
        {
            // scroll bar colors
            Color trackColor = Color.FromArgb(zoomFadeLow, Color.FromArgb(220, 220, 220));
            Color gripColor = Color.FromArgb(zoomFadeLow, Color.FromArgb(235, 235, 235));
            Color gripBorderColor = Color.FromArgb(zoomFadeLow, Color.FromArgb(100, 100, 100));

            using (var trackBrush = new SolidBrush(trackColor))
            using (var gripBrush = new SolidBrush(gripColor))
            using (var framePen = new Pen(Color.FromArgb(zoomFadeLow, Color.Black), 0f))
            using (var gripFramePen = new Pen(gripBorderColor, 0.5f))
            {
                if (m_vScrollVisible)
                {
                    graphics.DrawRectangle(framePen, m_verticalScrollBarBounds);
                    // Grip length follows the visible share of the content. Example: a 200 px bar,
                    // a 160 px viewport and 400 px of content give an 80 px grip. It is kept to at
                    // least 15 px and placed along the free travel by the ratio.
                    float gripH = m_totalContentHeight > 0 ? m_verticalScrollBarBounds.Height * (m_dataBounds.Height / (float)m_totalContentHeight) : m_verticalScrollBarBounds.Height;
                    gripH = Math.Max(gripH, MIN_GRIP_SIZE);
                    float availableH = m_verticalScrollBarBounds.Height - gripH;
                    float gripY = m_verticalScrollBarBounds.Y + (availableH * (float)Owner.VerticalScrollRatio);
                    // The grip is inset 1 px inside the track. This stored rectangle is what the
                    // mouse handlers test against.
                    m_verticalScrollGripBounds = new Rectangle(m_verticalScrollBarBounds.X + 1, (int)gripY, m_verticalScrollBarBounds.Width - 2, (int)gripH);

                    using (var path = GetRoundedRect(m_verticalScrollGripBounds, 5))
                    {
                        // Antialiasing is turned on only for the rounded grip and set back to
                        // Default afterward.
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        graphics.FillPath(gripBrush, path);
                        graphics.DrawPath(gripFramePen, path);
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                    }
                }

                if (m_hScrollVisible)
                {
                    graphics.DrawRectangle(framePen, m_horizontalScrollBarBounds);
                    float gripW = m_totalContentWidth > 0 ? m_horizontalScrollBarBounds.Width * (m_dataBounds.Width / (float)m_totalContentWidth) : m_horizontalScrollBarBounds.Width;
                    gripW = Math.Max(gripW, MIN_GRIP_SIZE);
                    float availableW = m_horizontalScrollBarBounds.Width - gripW;
                    float gripX = m_horizontalScrollBarBounds.X + (availableW * (float)Owner.HorizontalScrollRatio);
                    m_horizontalScrollGripBounds = new Rectangle((int)gripX, m_horizontalScrollBarBounds.Y + 1, (int)gripW, m_horizontalScrollBarBounds.Height - 2);

                    using (var path = GetRoundedRect(m_horizontalScrollGripBounds, 5))
                    {
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        graphics.FillPath(gripBrush, path);
                        graphics.DrawPath(gripFramePen, path);
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a closed rounded rectangle from four quarter arcs, clockwise from the top-left.
        /// The diameter is clamped to the shorter side. Example: a vertical grip 10 px wide with
        /// radius 5 gets a 10 px diameter, so its ends become half circles. The caller disposes the
        /// path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            var path = new GraphicsPath();
            if (radius <= 0f)
            {
                path.AddRectangle(rect);
                return path;
            }
            float diameter = radius * 2f;
            if (diameter > rect.Width) diameter = rect.Width;
            if (diameter > rect.Height) diameter = rect.Height;
            var size = new SizeF(diameter, diameter);
            var arc = new RectangleF(rect.Location, size);
            path.AddArc(arc, 180, 90);
            arc.X = rect.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// True only for an existing, non-empty branch whose every index key is selected. Keys come
        /// from indices, so items of any type count.
        /// </summary>
        private bool IsColumnFullySelected(int columnIndex)
        {
            var inputData = Owner.GetInputData();
            if (inputData == null || inputData.IsEmpty) return false;

            var paths = inputData.Paths.ToList();
            if (columnIndex < 0 || columnIndex >= paths.Count) return false;

            var path = paths[columnIndex];
            var branch = inputData.get_Branch(path);

            if (branch.Count == 0) return false;

            // check if all cells in this column are selected
            for (int i = 0; i < branch.Count; i++)
            {
                if (!Owner.IsCellSelected($"{path}_{i}"))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only branches long enough to have this row count. Example: with branches of 3 and 5
        /// items, row 4 needs only the second branch's key selected. It returns false when no
        /// branch reaches the row.
        /// </summary>
        private bool IsRowFullySelected(int rowIndex)
        {
            var inputData = Owner.GetInputData();
            if (inputData == null || inputData.IsEmpty) return false;

            var paths = inputData.Paths.ToList();
            bool hasAnyItem = false;

            // check if all non-empty cells in this row are selected
            for (int i = 0; i < paths.Count; i++)
            {
                var path = paths[i];
                var branch = inputData.get_Branch(path);

                if (rowIndex < branch.Count)
                {
                    hasAnyItem = true;
                    if (!Owner.IsCellSelected($"{path}_{rowIndex}"))
                        return false;
                }
            }

            return hasAnyItem; // only return true if there was at least one item in the row
        }
    }
}
