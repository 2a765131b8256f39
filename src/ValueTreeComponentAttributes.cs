/*
 * Draws a custom Grasshopper canvas block that shows one branch of the owner component's input
 * tree as a list of checkable rows, and turns mouse clicks into calls on that owner. Layout
 * measures text, sizes the block, and stores every hit rectangle in fields. Render and the mouse
 * handlers then read those rectangles, so they depend on Layout having run first. Scrolling state
 * (_scrollRatio, the drag fields and the grip rectangle) is shared across Layout, the render
 * methods and the mouse handlers. The grip rectangle is only rebuilt while rendering, so grip hit
 * tests use whatever the last drawn frame produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Linq;
using System.Drawing.Drawing2D;

namespace NorriNex
{
    /// <summary>
    /// Canvas attributes for ValueTreeComponent that replace the standard component look with a
    /// title bar, a branch navigator and a scrollable item list.
    /// </summary>
    public class ValueTreeComponentAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Casts the base Owner on every access; the constructor only accepts a ValueTreeComponent,
        /// so the cast matches the object passed in.
        /// </summary>
        private ValueTreeComponent OwnerComponent => (ValueTreeComponent)Owner;
        private const int TITLE_HEIGHT = 24;
        private const int ITEM_HEIGHT = 22;
        private const int PADDING = 4;
        private const int EXPAND_BUTTON_SIZE = 12;
        private const int CHECKBOX_SIZE = 12;
        private const int NAVIGATOR_HEIGHT = 24;
        private const int NAV_BUTTON_WIDTH = 20;
        /// <summary>
        /// Cap on the whole block's height when the list scrolls. The list viewport is therefore
        /// 300 - 24 - 24 = 252 units tall.
        /// </summary>
        private const int MAX_HEIGHT = 300;
        private const int SCROLLBAR_WIDTH = 10;

        private RectangleF _titleBounds;
        private RectangleF _itemsAreaBounds;
        private RectangleF _expandButtonBounds;
        private RectangleF _multiSelectCheckBoxBounds;
        private RectangleF _outputModeCheckBoxBounds;

        private RectangleF _navigatorBounds;
        private RectangleF _prevBranchButtonBounds;
        private RectangleF _nextBranchButtonBounds;
        private RectangleF _branchPathTextBounds;

        /// <summary>
        /// Row rectangles in unscrolled canvas coordinates, one per shown item, rebuilt by each
        /// Layout. Render and hit testing add the scroll offset themselves.
        /// </summary>
        private readonly List<RectangleF> _itemBounds = new List<RectangleF>();
        /// <summary>
        /// Check or radio glyph rectangles, kept index-aligned with _itemBounds.
        /// </summary>
        private readonly List<RectangleF> _itemCheckBounds = new List<RectangleF>(); 

        /// <summary>
        /// Scroll position as a fraction of the available travel. 0 is the top and 1 is the bottom;
        /// Layout and mouse dragging clamp it to that range.
        /// </summary>
        private float _scrollRatio = 0f;
        private RectangleF _scrollBarBounds;
        /// <summary>
        /// Set by RenderScrollBar and read by RespondToMouseDown, so a grip click is tested against
        /// the last drawn grip.
        /// </summary>
        private RectangleF _scrollGripBounds;
        private bool _isDraggingGrip = false;
        private PointF _dragStartPoint;
        private float _dragStartScrollRatio;
        /// <summary>
        /// Height of all rows plus PADDING. It stays 0 when the block is collapsed or has no items
        /// to show.
        /// </summary>
        private float _totalContentHeight;
        private bool _scrollbarVisible = false;

        public ValueTreeComponentAttributes(ValueTreeComponent owner) : base(owner)
        {
        }

        /// <summary>
        /// Returning false means no part of the block counts as a menu region.
        /// </summary>
        public override bool IsMenuRegion(PointF point) => false;
        public override bool TooltipEnabled => false;
        public override bool AllowMessageBalloon => false;


        protected override void Layout()
        {
            // Snaps the pivot to whole units so rectangles and text fall on whole pixels.
            Pivot = GH_Convert.ToPoint(Pivot);

            // Stays empty when there are no branches or the index is past the branch list. Both
            // the width and height calculations then treat the list as having no rows.
            List<string> itemsToShow = new List<string>();
            if (OwnerComponent.BranchCount > 0 && OwnerComponent.CurrentBranchIndex < OwnerComponent.InputTree.Branches.Count)
            {
                var branchData = OwnerComponent.InputTree.Branches[OwnerComponent.CurrentBranchIndex];
                if (branchData != null)
                {
                    // Null entries are shown as the text "null", so every slot still gets a row.
                    itemsToShow = branchData.Select(item => item?.ToString() ?? "null").ToList();
                }
            }

            float requiredWidth;
            // A throwaway 1×1 bitmap supplies a Graphics object for MeasureString, because Layout
            // has no canvas Graphics to use.
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Font standardFont = GH_FontServer.Standard;
                string headerText = $"Value Tree ({OwnerComponent.BranchCount})";
                // Adds room for the expand arrow, the two title checkboxes and the margins around
                // the header text.
                float headerWidth = g.MeasureString(headerText, standardFont).Width + EXPAND_BUTTON_SIZE + 32 + 16;

                string pathText = OwnerComponent.BranchCount > 0 ? OwnerComponent.CurrentPath.ToString() : "No Branches";
                float pathWidth = g.MeasureString(pathText, standardFont).Width + NAV_BUTTON_WIDTH * 2 + PADDING * 2;

                float longestItemWidth = 0f;
                // Item widths only count while expanded, so a collapsed block is not widened by
                // long values.
                if (OwnerComponent.IsExpanded && itemsToShow.Any())
                {
                    longestItemWidth = itemsToShow.Max(item => g.MeasureString(item, standardFont).Width);
                }

                // Width is the widest of header, navigator and rows. Rows reserve space for the
                // check glyph and four paddings.
                requiredWidth = Math.Max(Math.Max(headerWidth, pathWidth), longestItemWidth + CHECKBOX_SIZE + PADDING * 4);
            }

            // A width set by the user, when present, overrides the measured width. Otherwise the
            // block is never narrower than 150.
            float width = OwnerComponent.UserDefinedWidth ?? Math.Max(150f, requiredWidth);

            float contentHeight = TITLE_HEIGHT;
            _totalContentHeight = 0f;

            if (OwnerComponent.IsExpanded && OwnerComponent.BranchCount > 0)
            {
                contentHeight += NAVIGATOR_HEIGHT;
                if (itemsToShow.Any())
                {
                    // Example: 5 items give 22 × 5 + 4 = 114, which fits. 12 items give 268, which
                    // exceeds the 252 viewport.
                    _totalContentHeight = ITEM_HEIGHT * itemsToShow.Count + PADDING;
                    float viewHeight = MAX_HEIGHT - TITLE_HEIGHT - NAVIGATOR_HEIGHT;
                    var visibleHeight = _totalContentHeight;

                    // For 12 items the scrollbar turns on, visibleHeight drops to 252, and the
                    // block height becomes 24 + 24 + 252 = 300.
                    _scrollbarVisible = visibleHeight > viewHeight;

                    if (_scrollbarVisible)
                    {
                        visibleHeight = viewHeight;
                        // Clamping keeps an older ratio valid after the item count changes.
                        if (_scrollRatio > 1) _scrollRatio = 1;
                        if (_scrollRatio < 0) _scrollRatio = 0;
                    }
                    else
                    {
                        // Resetting to 0 without a scrollbar means the render and hit-test offset,
                        // -(total - view) × ratio, stays 0.
                        _scrollRatio = 0;
                    }
                    contentHeight += visibleHeight;
                }
            }
            else
            {
                // A collapsed block or one with no branches has no scroll state. This also clears
                // anything left over from an earlier expanded layout.
                _scrollbarVisible = false;
                _scrollRatio = 0;
            }

            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, contentHeight);

            _titleBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, TITLE_HEIGHT);
            // Centres the 12-unit controls vertically in the 24-unit title: (24 - 12) / 2 = 6.
            float checkboxY = _titleBounds.Y + (_titleBounds.Height - CHECKBOX_SIZE) / 2;
            _expandButtonBounds = new RectangleF(Bounds.X + PADDING, checkboxY, EXPAND_BUTTON_SIZE, EXPAND_BUTTON_SIZE);
            _multiSelectCheckBoxBounds = new RectangleF(_expandButtonBounds.Right + PADDING, checkboxY, CHECKBOX_SIZE, CHECKBOX_SIZE);
            _outputModeCheckBoxBounds = new RectangleF(_multiSelectCheckBoxBounds.Right + PADDING, checkboxY, CHECKBOX_SIZE, CHECKBOX_SIZE);

            // The row lists are cleared on every pass, so when collapsed they stay empty and the
            // item loops in Render and mouse handling do nothing.
            _itemBounds.Clear();
            _itemCheckBounds.Clear();

            if (OwnerComponent.IsExpanded && OwnerComponent.BranchCount > 0)
            {
                // The navigator is inset 2 units on each side so it sits inside the rounded
                // border.
                _navigatorBounds = new RectangleF(Bounds.X + 2, _titleBounds.Bottom, Bounds.Width - 4, NAVIGATOR_HEIGHT);
                _prevBranchButtonBounds = new RectangleF(_navigatorBounds.Left + PADDING, _navigatorBounds.Y + 1, NAV_BUTTON_WIDTH, ITEM_HEIGHT);
                _nextBranchButtonBounds = new RectangleF(_navigatorBounds.Right - NAV_BUTTON_WIDTH - PADDING, _navigatorBounds.Y + 1, NAV_BUTTON_WIDTH, ITEM_HEIGHT);
                // The path text fills the gap between the two arrow buttons, so it is centred
                // between them.
                _branchPathTextBounds = new RectangleF(_prevBranchButtonBounds.Right, _navigatorBounds.Y, _nextBranchButtonBounds.Left - _prevBranchButtonBounds.Right, NAVIGATOR_HEIGHT);

                float scrollbarSpace = _scrollbarVisible ? SCROLLBAR_WIDTH : 0;
                // Viewport height comes from the block height, so it equals visibleHeight (252
                // when scrolling). The scrollbar strip is taken from its right side.
                _itemsAreaBounds = new RectangleF(Bounds.X, _navigatorBounds.Bottom, Bounds.Width - scrollbarSpace, Bounds.Height - TITLE_HEIGHT - NAVIGATOR_HEIGHT);

                if (_scrollbarVisible)
                {
                    _scrollBarBounds = new RectangleF(_itemsAreaBounds.Right, _itemsAreaBounds.Top, SCROLLBAR_WIDTH, _itemsAreaBounds.Height);
                }
                else
                {
                    _scrollBarBounds = RectangleF.Empty;
                }

                // Half the padding goes above the first row. Together with the other half counted
                // in _totalContentHeight, this leaves matching margins above and below the rows.
                float yOffset = _itemsAreaBounds.Top + PADDING / 2;
                for (int i = 0; i < itemsToShow.Count; i++)
                {
                    // Rows are laid out in unscrolled positions and may extend below the viewport.
                    // Clipping and translation in RenderItems handle the part that does not fit.
                    var itemRect = new RectangleF(Bounds.Left, yOffset, _itemsAreaBounds.Width, ITEM_HEIGHT);
                    _itemBounds.Add(itemRect);
                    // The offset of 5 centres the 12-unit glyph in the 22-unit row: (22 - 12) / 2
                    // = 5.
                    _itemCheckBounds.Add(new RectangleF(itemRect.X + 8, itemRect.Y + 5, CHECKBOX_SIZE, CHECKBOX_SIZE));
                    yOffset += ITEM_HEIGHT;
                }
            }
            else
            {
                _itemsAreaBounds = RectangleF.Empty;
                _scrollBarBounds = RectangleF.Empty;
            }

            // The parameter grips are placed last because they use the final Bounds.
            LayoutInputParams(Owner, Bounds);
            LayoutOutputParams(Owner, Bounds);
        }

        private void LayoutInputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Input.Count == 0)
                return;

            var param = owner.Params.Input[0];
            // The single input grip sits on the left edge at mid-title height (Y + 12), with a 4×4
            // box centred on it.
            param.Attributes.Pivot = new PointF(bounds.Left, bounds.Y + TITLE_HEIGHT / 2);
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X - 2, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        private void LayoutOutputParams(IGH_Component owner, RectangleF bounds)
        {
            if (owner.Params.Output.Count == 0)
                return;

            var param = owner.Params.Output[0];
            param.Attributes.Pivot = new PointF(bounds.Right, bounds.Y + TITLE_HEIGHT / 2);
            // The output box starts at the pivot instead of being centred on it, so it sits just
            // outside the right edge.
            param.Attributes.Bounds = new RectangleF(param.Attributes.Pivot.X, param.Attributes.Pivot.Y - 2, 4, 4);
        }

        /// <summary>
        /// Wires attach to the custom parameter pivots. Without a parameter, the base grip position
        /// is used.
        /// </summary>
        public override PointF InputGrip => Owner.Params.Input.Count > 0 ? Owner.Params.Input[0].Attributes.Pivot : base.InputGrip;
        public override PointF OutputGrip => Owner.Params.Output.Count > 0 ? Owner.Params.Output[0].Attributes.Pivot : base.OutputGrip;

        /// <summary>
        /// Builds a closed path of four corner arcs drawn clockwise from the top-left. The straight
        /// edges come from joining consecutive arcs. The caller owns and disposes the returned
        /// path.
        /// </summary>
        private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            // A radius of zero or less falls back to a plain rectangle, which avoids zero-size
            // arcs.
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }

            float diam = radius * 2;
            RectangleF arc = new RectangleF(rect.Location, new SizeF(diam, diam));

            path.AddArc(arc, 180, 90);
            arc.X = rect.Right - diam;
            path.AddArc(arc, 270, 90);
            arc.Y = rect.Bottom - diam;
            path.AddArc(arc, 0, 90);
            arc.X = rect.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();

            return path;
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            // Only the Objects channel is custom drawn. Every other channel, such as wires, is
            // left to the base implementation.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, g, channel);
                return;
            }

            // A transparent capsule is drawn only so the standard input and output grips appear.
            // It is disposed right away and the visible body is painted over it.
            var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Transparent, 4, 0);
            capsule.AddOutputGrip(OutputGrip);
            capsule.AddInputGrip(InputGrip);
            capsule.Render(g, Color.Transparent);
            capsule.Dispose();
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var borderColor = Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180);
            using (var bg = new LinearGradientBrush(Bounds, Color.FromArgb(248, 248, 248), Color.FromArgb(238, 238, 238), LinearGradientMode.Vertical))
            using (var path = GetRoundedRect(Bounds, 4))
            using (var pen = new Pen(borderColor, 1f))
            {
                g.FillPath(bg, path);
                g.DrawPath(pen, path);
            }

            RenderTitle(g);

            // The navigator, list and scrollbar appear under the same condition Layout used to
            // build their rectangles. The rectangles are therefore never drawn in a stale or empty
            // state.
            if (OwnerComponent.IsExpanded && OwnerComponent.BranchCount > 0)
            {
                RenderBranchNavigator(g);
                g.DrawLine(Pens.LightGray, Bounds.Left + 2, _navigatorBounds.Bottom, Bounds.Right - 2, _navigatorBounds.Bottom);
                RenderItems(g);
                if (_scrollbarVisible)
                    RenderScrollBar(g);
            }

            // The parameters are drawn last so their grips sit on top of the custom background.
            if (Owner.Params.Input.Any())
                Owner.Params.Input[0].Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
            if (Owner.Params.Output.Any())
                Owner.Params.Output[0].Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
        }

        private void RenderScrollBar(Graphics graphics)
        {
            // The grip is cleared first, so without a scrollbar a leftover grip rectangle cannot
            // catch mouse-down events.
            _scrollGripBounds = Rectangle.Empty;
            if (!_scrollbarVisible)
            {
                return;
            }

            using (Brush brush = new SolidBrush(Color.FromArgb(10, Color.Black)))
            {
                graphics.FillRectangle(brush, _scrollBarBounds);
            }

            // Grip size follows the fraction of content visible, with a minimum of 10. For 12
            // rows: 252 / 268 × 252 ≈ 237, which leaves about 15 units of travel.
            float gripHeight = Math.Max(10.0f, (_itemsAreaBounds.Height / _totalContentHeight) * _scrollBarBounds.Height);
            float travelRange = _scrollBarBounds.Height - gripHeight;
            // The ratio maps linearly onto the travel range. A ratio of 1 puts the grip's bottom
            // at the bar's bottom.
            float gripY = _scrollBarBounds.Top + (travelRange * _scrollRatio);

            _scrollGripBounds = new RectangleF(_scrollBarBounds.Left, gripY, _scrollBarBounds.Width, gripHeight);

            using (Brush gripBrush = new SolidBrush(_isDraggingGrip ? Color.FromArgb(160, Color.Black) : Color.FromArgb(120, Color.Black)))
            {
                var insetGrip = _scrollGripBounds;
                // Shrinking by 1 unit on each side leaves a visible margin between the grip and
                // the bar edges.
                insetGrip.Inflate(-1f, -1f);
                graphics.FillRectangle(gripBrush, insetGrip);
            }
        }

        private void RenderBranchNavigator(Graphics g)
        {
            using (Brush bgBrush = new SolidBrush(Color.FromArgb(220, 220, 220)))
            {
                g.FillRectangle(bgBrush, _navigatorBounds);
            }

            // This separator between the title and the navigator is drawn after the navigator fill
            // so the fill does not cover it.
            g.DrawLine(Pens.Gray, Bounds.Left + 2, _titleBounds.Bottom, Bounds.Right - 2, _titleBounds.Bottom);

            string pathText = OwnerComponent.CurrentPath.ToString();
            g.DrawString(pathText, GH_FontServer.Standard, Brushes.Black, _branchPathTextBounds, GH_TextRenderingConstants.CenterCenter);

            using (Pen navPen = new Pen(Color.Black, 1.5f))
            {
                // The left chevron: the points go from 60% across to 30% and back, forming a "<"
                // inside the button with 4 units of margin top and bottom.
                g.DrawLines(navPen, new PointF[]
                {
                    new PointF(_prevBranchButtonBounds.Left + (_prevBranchButtonBounds.Width * 0.6f), _prevBranchButtonBounds.Top + 4),
                    new PointF(_prevBranchButtonBounds.Left + (_prevBranchButtonBounds.Width * 0.3f), _prevBranchButtonBounds.Y + _prevBranchButtonBounds.Height / 2),
                    new PointF(_prevBranchButtonBounds.Left + (_prevBranchButtonBounds.Width * 0.6f), _prevBranchButtonBounds.Bottom - 4)
                });
                // The right chevron mirrors the left one with points at 40% and 70%, forming a
                // ">".
                g.DrawLines(navPen, new PointF[]
                {
                    new PointF(_nextBranchButtonBounds.Left + (_nextBranchButtonBounds.Width * 0.4f), _nextBranchButtonBounds.Top + 4),
                    new PointF(_nextBranchButtonBounds.Left + (_nextBranchButtonBounds.Width * 0.7f), _nextBranchButtonBounds.Y + _nextBranchButtonBounds.Height / 2),
                    new PointF(_nextBranchButtonBounds.Left + (_nextBranchButtonBounds.Width * 0.4f), _nextBranchButtonBounds.Bottom - 4)
                });
            }
        }

        private void RenderTitle(Graphics g)
        {
            using (var arrowBrush = new SolidBrush(Color.Black))
            {
                PointF[] arrowPoints;
                // A downward triangle shows the expanded state and a right-pointing triangle shows
                // the collapsed state, both fitted to the 12×12 expand box.
                if (OwnerComponent.IsExpanded)
                    arrowPoints = new[] {
             new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top),
             new PointF(_expandButtonBounds.Right, _expandButtonBounds.Top),
             new PointF(_expandButtonBounds.X + _expandButtonBounds.Width / 2, _expandButtonBounds.Bottom)
         };
                else
                    arrowPoints = new[] {
             new PointF(_expandButtonBounds.Left, _expandButtonBounds.Top),
             new PointF(_expandButtonBounds.Right, _expandButtonBounds.Y + _expandButtonBounds.Height / 2),
             new PointF(_expandButtonBounds.Left, _expandButtonBounds.Bottom)
         };
                g.FillPolygon(arrowBrush, arrowPoints);
            }

            using (var pen = new Pen(Color.Black, 1f))
            {
                using (var path = GetRoundedRect(_multiSelectCheckBoxBounds, 2.0f))
                {
                    g.DrawPath(pen, path);
                    if (OwnerComponent.IsMultiSelect)
                    {
                        using (var checkPen = new Pen(Color.Black, 1.5f))
                        {
                            // A three-point tick drawn with fixed offsets tuned for the 12-unit
                            // box. The same shape is reused for item checkboxes.
                            g.DrawLines(checkPen, new[] {
                     new PointF(_multiSelectCheckBoxBounds.Left + 3, _multiSelectCheckBoxBounds.Top + 6),
                     new PointF(_multiSelectCheckBoxBounds.Left + 5, _multiSelectCheckBoxBounds.Bottom - 3),
                     new PointF(_multiSelectCheckBoxBounds.Right - 2, _multiSelectCheckBoxBounds.Top + 3)
                 });
                        }
                    }
                }
            }

            using (var pen = new Pen(Color.Black, 1f))
            {
                using (var path = GetRoundedRect(_outputModeCheckBoxBounds, 2.0f))
                {
                    g.DrawPath(pen, path);
                    if (OwnerComponent.OutputCurrentBranchOnly)
                    {
                        using (var markerFont = new Font(GH_FontServer.Standard.FontFamily, 7, FontStyle.Bold))
                        {
                            // In the output-mode box, the letter "B" marks that
                            // OutputCurrentBranchOnly is on.
                            g.DrawString("B", markerFont, Brushes.Black, _outputModeCheckBoxBounds, GH_TextRenderingConstants.CenterCenter);
                        }
                    }
                }
            }

            var titleTextBounds = _titleBounds;
            // The title text starts 4 units after the last checkbox and is centred in the
            // remaining width.
            titleTextBounds.X = _outputModeCheckBoxBounds.Right + 4;
            titleTextBounds.Width = _titleBounds.Right - titleTextBounds.X;
            using (var headerFont = new Font(GH_FontServer.Standard.FontFamily, 8, FontStyle.Bold))
            {
                string title = $"Value Tree ({OwnerComponent.BranchCount})";
                g.DrawString(title, headerFont, Brushes.Black, titleTextBounds, GH_TextRenderingConstants.CenterCenter);
            }
        }

        private void RenderItems(Graphics g)
        {
            // Same guard as in Layout. Without a valid current branch no rows are drawn, even
            // though the navigator is.
            if (OwnerComponent.BranchCount == 0 || OwnerComponent.CurrentBranchIndex >= OwnerComponent.InputTree.Branches.Count)
                return;

            GH_Path currentPath = OwnerComponent.CurrentPath;
            var branchData = OwnerComponent.InputTree.get_Branch(currentPath);

            if (branchData == null)
                return;

            var items = branchData.Cast<IGH_Goo>().Select(item => item?.ToString() ?? "null").ToList();

            // If there is no selection entry for the current path, the method returns before
            // drawing anything, so the rows stay blank.
            if (!OwnerComponent.SelectionStates.TryGetValue(currentPath, out var selections))
                return;


            // The Graphics state is saved because the clip and translation below must not leak
            // into later drawing. The Restore call at the end undoes both.
            GraphicsState state = g.Save();
            g.SetClip(_itemsAreaBounds);
            float scrollOffset = 0f;
            if (_scrollbarVisible)
            {
                // Shifts content up by at most the overflow. For 12 rows, ratio 1 gives -(268 -
                // 252) × 1 = -16.
                scrollOffset = -(_totalContentHeight - _itemsAreaBounds.Height) * _scrollRatio;
            }

            g.TranslateTransform(0, scrollOffset);

            for (int i = 0; i < _itemBounds.Count; i++)
            {
                // Guards against _itemBounds holding more entries than items, so items[i] stays in
                // range.
                if (i >= items.Count)
                    continue;

                var itemBounds = _itemBounds[i];

                // Culls rows whose shifted position lies fully outside the viewport. The clip
                // would hide them anyway, so this only skips wasted drawing.
                if (itemBounds.Bottom + scrollOffset < _itemsAreaBounds.Top || itemBounds.Top + scrollOffset > _itemsAreaBounds.Bottom)
                {
                    continue;
                }

                var checkBounds = _itemCheckBounds[i];
                // A selection list shorter than the item list counts the missing rows as
                // unselected.
                var isSelected = i < selections.Count && selections[i];

                // Multi-select shows square checkboxes. Otherwise a row shows a radio circle,
                // filled when selected.
                if (OwnerComponent.IsMultiSelect)
                {
                    using (var pen = new Pen(Color.DimGray))
                    {
                        g.DrawRectangle(pen, Rectangle.Round(checkBounds));
                        if (isSelected)
                        {
                            using (var checkPen = new Pen(Color.Black, 1.5f))
                            {
                                g.DrawLines(checkPen, new[] {
                         new PointF(checkBounds.Left + 3, checkBounds.Top + 6),
                         new PointF(checkBounds.Left + 5, checkBounds.Bottom - 3),
                         new PointF(checkBounds.Right - 2, checkBounds.Top + 3)
                     });
                            }
                        }
                    }
                }
                else
                {
                    using (var pen = new Pen(Color.DimGray))
                    {
                        g.DrawEllipse(pen, checkBounds);
                        if (isSelected)
                        {
                            var innerBounds = checkBounds;
                            innerBounds.Inflate(-3, -3);
                            g.FillEllipse(Brushes.Black, innerBounds);
                        }
                    }
                }

                // Text starts after the glyph plus padding. Its width is the row width minus the
                // glyph and three paddings, and longer text is cut off by the clip.
                var textBounds = new RectangleF(checkBounds.Right + PADDING, itemBounds.Y, itemBounds.Width - checkBounds.Width - PADDING * 3, itemBounds.Height);
                g.DrawString(items[i], GH_FontServer.Standard, Brushes.Black, textBounds, GH_TextRenderingConstants.NearCenter);
            }

            g.Restore(state);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only left clicks are handled here. Other buttons keep the default behaviour.
            if (e.Button != MouseButtons.Left) 
                return base.RespondToMouseDown(sender, e);

            // The grip is tested first, so a click on it starts a drag even though it lies over
            // other content. Capture sends the following move and up events to this object.
            if (_scrollbarVisible && _scrollGripBounds.Contains(e.CanvasLocation))
            {
                _isDraggingGrip = true;
                _dragStartPoint = e.CanvasLocation;
                _dragStartScrollRatio = _scrollRatio;
                sender.Refresh();
                return GH_ObjectResponse.Capture;
            }

            var expandHitbox = _expandButtonBounds;
            // Each small control gets a hitbox 2 units larger on every side: 12×12 becomes 16×16
            // for easier clicking.
            expandHitbox.Inflate(2, 2);
            if (expandHitbox.Contains(e.CanvasLocation))
            {
                // The undo record is made before the toggle, so it holds the state from before the
                // change.
                OwnerComponent.RecordUndoEvent("Toggle Expanded");
                OwnerComponent.ToggleExpandedState();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            var multiSelectHitbox = _multiSelectCheckBoxBounds;
            multiSelectHitbox.Inflate(2, 2);
            if (multiSelectHitbox.Contains(e.CanvasLocation))
            {
                OwnerComponent.ToggleSelectionMode();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            var outputModeHitbox = _outputModeCheckBoxBounds;
            outputModeHitbox.Inflate(2, 2);
            if (outputModeHitbox.Contains(e.CanvasLocation))
            {
                OwnerComponent.ToggleOutputMode();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            if (OwnerComponent.IsExpanded && OwnerComponent.BranchCount > 0)
            {
                var prevHitbox = _prevBranchButtonBounds;
                prevHitbox.Inflate(2, 2);
                if (prevHitbox.Contains(e.CanvasLocation))
                {
                    OwnerComponent.PreviousBranch();
                    // Changing branch resets scrolling to the top, because the new branch may have
                    // a different number of rows.
                    _scrollRatio = 0f;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }

                var nextHitbox = _nextBranchButtonBounds;
                nextHitbox.Inflate(2, 2);
                if (nextHitbox.Contains(e.CanvasLocation))
                {
                    OwnerComponent.NextBranch();
                    _scrollRatio = 0f;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }

                for (int i = 0; i < _itemBounds.Count; i++)
                {
                    // Clicks are only accepted inside the visible viewport. Rows scrolled out of
                    // view cannot be hit through the clipped area.
                    if (_itemsAreaBounds.Contains(e.CanvasLocation))
                    {
                        GH_Path currentPath = OwnerComponent.CurrentPath;
                        // Uses the same offset formula as RenderItems, so each clickable row lines
                        // up with where it was drawn. Without a scrollbar the ratio is 0 and the
                        // offset is 0.
                        float scrollOffset = -(_totalContentHeight - _itemsAreaBounds.Height) * _scrollRatio;

                        RectangleF itemBounds = _itemBounds[i];
                        itemBounds.Y += scrollOffset;

                        if (itemBounds.Contains(e.CanvasLocation))
                        {
                            OwnerComponent.RecordUndoEvent("Modify Selection");
                            // The row index i is passed with the current path, so the index refers
                            // to the position in the displayed branch.
                            OwnerComponent.ToggleItemSelection(currentPath, i);
                            return GH_ObjectResponse.Handled;
                        }
                    }
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_isDraggingGrip)
            {
                // Movement is measured from where the drag started, not from the last move, so the
                // grip tracks the pointer without drift.
                var dragDelta = e.CanvasLocation.Y - _dragStartPoint.Y;
                var availableTravel = _scrollBarBounds.Height - _scrollGripBounds.Height;

                if (availableTravel > 0)
                {
                    // One unit of pointer movement changes the ratio by 1 / travel. With about 15
                    // units of travel, dragging 15 units moves from top to bottom. When the travel
                    // is zero the ratio is left unchanged.
                    _scrollRatio = _dragStartScrollRatio + (dragDelta / availableTravel);
                    if (_scrollRatio < 0) _scrollRatio = 0;
                    if (_scrollRatio > 1) _scrollRatio = 1;
                }

                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }
            else
                return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_isDraggingGrip)
            {
                // Ending the drag returns the grip to its lighter colour on the next render.
                // Release gives up the mouse capture taken on mouse-down.
                _isDraggingGrip = false;
                sender.Refresh();
                return GH_ObjectResponse.Release;
            }
            else
                return base.RespondToMouseUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Every double click is consumed, so the base double-click behaviour never runs on
            // this block.
            return GH_ObjectResponse.Handled;
        }
    }
}
