/*
 * Draws a collapsible panel on the controller component that lists every Data Dam in its found
 * list, one row per dam with a name cell and a delay cell, and handles input on it. Layout sizes
 * the panel from the expanded flag and the found list and stores each row's cell rectangles under
 * the dam's id. Render and the mouse handlers read those stored rectangles, so they reflect the
 * list as it stood at the last Layout. A left click on the arrow toggles the panel. A double click
 * on the title rescans, and a double click on a delay cell opens a floating text box whose
 * committed text becomes that dam's delay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Components;

namespace NorriNex
{
  public class DataDamControllerAttributes : GH_ComponentAttributes
  {
    private const int TITLE_HEIGHT = 24;
    private const int CONTROL_ROW_HEIGHT = 26;
    private const int PADDING = 5;
    private const int EXPAND_BUTTON_SIZE = 14;
    private const float DELAY_CELL_WIDTH = 70f;

    private RectangleF _titleBounds;
    private RectangleF _expandButtonBounds;
    private RectangleF _controlsAreaBounds;
    /// <summary>
    /// Only one editor exists at a time; null means no edit is in progress, and ShowTextBox refuses
    /// to open a second one.
    /// </summary>
    private TextBox _textBox;
    private GH_Canvas _canvas;
    /// <summary>
    /// Canvas-space rectangle of the cell being edited, reprojected to screen space whenever the
    /// viewport changes.
    /// </summary>
    private RectangleF _editRect;
    /// <summary>
    /// Id of the dam whose delay is being edited; Guid.Empty means none, which makes
    /// UpdateValueFromText do nothing.
    /// </summary>
    private Guid _editingComponentId;

    public override bool IsMenuRegion(PointF point)
    {
      if (_titleBounds.Contains(point)) return true;
      // This rectangle is only refreshed by Layout while expanded with dams, so it is paired with
      // IsExpanded and a collapsed panel never claims the area.
      if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(point)) return false;
      return base.IsMenuRegion(point);
    }

    public override bool TooltipEnabled => false;
    public override bool AllowMessageBalloon => false;

    private DataDamControllerComponent OwnerComponent => (DataDamControllerComponent)Owner;
    /// <summary>
    /// Keyed by dam InstanceGuid; index 0 is the name cell and index 1 the delay cell, rebuilt on
    /// every Layout.
    /// </summary>
    private readonly Dictionary<Guid, RectangleF[]> _controlCellRegions = new Dictionary<Guid, RectangleF[]>();

    public DataDamControllerAttributes(DataDamControllerComponent owner) : base(owner)
    {
    }

    protected override void Layout()
    {
      // Snaps the pivot to whole canvas units so the panel edges and text land on whole pixels.
      Pivot = GH_Convert.ToPoint(Pivot);
      float componentWidth = 180f;
      int headerHeight = TITLE_HEIGHT;
      if (OwnerComponent.IsExpanded && OwnerComponent.FoundDataDams.Any())
      {
        // Each dam adds a 26 unit row plus one padding; for example 3 dams give 24 + 78 + 5 = 107
        // units of height, while a collapsed or empty panel stays at 24.
        headerHeight += (CONTROL_ROW_HEIGHT * OwnerComponent.FoundDataDams.Count) + PADDING;
      }

      Bounds = new RectangleF(Pivot.X, Pivot.Y, componentWidth, headerHeight);
      _titleBounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, TITLE_HEIGHT);
      // Centres the 14 unit button in the 24 unit title, which puts its top 5 units below the
      // panel top.
      float buttonY = _titleBounds.Y + (_titleBounds.Height - EXPAND_BUTTON_SIZE) / 2;
      _expandButtonBounds = new RectangleF(Bounds.X + PADDING, buttonY, EXPAND_BUTTON_SIZE, EXPAND_BUTTON_SIZE);
      // Cleared first so rows for dams that left the found list are not drawn or hit-tested.
      _controlCellRegions.Clear();

      if (OwnerComponent.IsExpanded && OwnerComponent.FoundDataDams.Any())
      {
        _controlsAreaBounds = new RectangleF(Bounds.X, Bounds.Y + TITLE_HEIGHT, Bounds.Width, Bounds.Height - TITLE_HEIGHT);
        // Starts half a padding below the title so the rows sit vertically inside the extra
        // padding added to the height.
        float rowY = _controlsAreaBounds.Top + PADDING / 2f;
        foreach (var dam in OwnerComponent.FoundDataDams)
        {
          var rowRect = new RectangleF(Bounds.X + PADDING, rowY, Bounds.Width - (PADDING * 2), CONTROL_ROW_HEIGHT - 5);
          // With the 180 unit width, the row is 170 wide, the name cell gets 170 − 70 − 5 = 95 and
          // the delay cell the last 70 after a 5 unit gap.
          var nameCell = new RectangleF(rowRect.X, rowRect.Y, rowRect.Width - DELAY_CELL_WIDTH - PADDING, rowRect.Height);
          var delayCell = new RectangleF(nameCell.Right + PADDING, rowRect.Y, DELAY_CELL_WIDTH, rowRect.Height);
          _controlCellRegions[dam.InstanceGuid] = new[] { nameCell, delayCell };
          rowY += CONTROL_ROW_HEIGHT;
        }
      }
    }

    private GraphicsPath GetRoundedRect(RectangleF rect, float radius)
    {
      GraphicsPath gp = new GraphicsPath();
      // A zero or negative radius falls back to a plain rectangle because the arcs would have no
      // size.
      if (radius <= 0) { gp.AddRectangle(rect); return gp; }
      float diameter = radius * 2;
      RectangleF arc = new RectangleF(rect.Location, new SizeF(diameter, diameter));
      // One arc rectangle is moved corner to corner, adding quarter arcs clockwise from the
      // top-left; CloseFigure joins the last arc back to the first.
      gp.AddArc(arc, 180, 90);
      arc.X = rect.Right - diameter;
      gp.AddArc(arc, 270, 90);
      arc.Y = rect.Bottom - diameter;
      gp.AddArc(arc, 0, 90);
      arc.X = rect.Left;
      gp.AddArc(arc, 90, 90);
      gp.CloseFigure();
      return gp;
    }

    protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
    {
      // Only the object channel is custom drawn; wires and other channels keep the base rendering.
      if (channel != GH_CanvasChannel.Objects)
      {
        base.Render(canvas, g, channel);
        return;
      }

      g.SmoothingMode = SmoothingMode.AntiAlias;
      // The shadow is the same shape offset by 2.5 units and drawn first so the panel covers all
      // but its lower right edge.
      using (var shadowBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0)))
      using (var shadowPath = GetRoundedRect(new RectangleF(Bounds.X + 2.5f, Bounds.Y + 2.5f, Bounds.Width, Bounds.Height), 6))
      {
        g.FillPath(shadowBrush, shadowPath);
      }

      var gradStart = Color.FromArgb(248, 248, 248);
      var gradEnd = Color.FromArgb(238, 238, 238);
      var borderColor = Selected ? Color.FromArgb(0, 120, 212) : Color.FromArgb(180, 180, 180);

      using (var backgroundBrush = new LinearGradientBrush(Bounds, gradStart, gradEnd, LinearGradientMode.Vertical))
      using (var backgroundPath = GetRoundedRect(Bounds, 4))
      using (var borderPen = new Pen(borderColor, 1f))
      {
        g.FillPath(backgroundBrush, backgroundPath);
        g.DrawPath(borderPen, backgroundPath);
      }

      string title = $"{Owner.NickName} ({OwnerComponent.FoundDataDams.Count})";
      // The title text starts just right of the expand arrow and spans the rest of the title
      // width, inset by padding.
      RectangleF titleTextBounds = new RectangleF(_expandButtonBounds.Right + PADDING, _titleBounds.Y, _titleBounds.Width - (_expandButtonBounds.Right - _titleBounds.X) - (PADDING * 2), _titleBounds.Height);
      g.DrawString(title, GH_FontServer.StandardBold, Brushes.Black, titleTextBounds, GH_TextRenderingConstants.NearCenter);

      using (var arrowBrush = new SolidBrush(Color.Black))
      {
        PointF[] arrowPoints;
        // The expanded state draws a downward triangle and the collapsed state a right-pointing
        // one.
        if (OwnerComponent.IsExpanded)
          arrowPoints = new[] { new PointF(_expandButtonBounds.Left + 2, _expandButtonBounds.Top + 4), new PointF(_expandButtonBounds.Right - 2, _expandButtonBounds.Top + 4), new PointF(_expandButtonBounds.X + _expandButtonBounds.Width / 2, _expandButtonBounds.Bottom - 3) };
        else
          arrowPoints = new[] { new PointF(_expandButtonBounds.Left + 4, _expandButtonBounds.Top + 2), new PointF(_expandButtonBounds.Right - 4, _expandButtonBounds.Y + _expandButtonBounds.Height / 2), new PointF(_expandButtonBounds.Left + 4, _expandButtonBounds.Bottom - 2) };
        g.FillPolygon(arrowBrush, arrowPoints);
      }

      if (OwnerComponent.IsExpanded)
      {
        if (OwnerComponent.FoundDataDams.Any())
        {
          // The divider is drawn only when rows follow, since an empty expanded panel has no
          // controls area.
          g.DrawLine(Pens.Gray, Bounds.Left + 0.5f, _titleBounds.Bottom, Bounds.Right - 0.5f, _titleBounds.Bottom);
        }

        foreach (var dam in OwnerComponent.FoundDataDams)
        {
          // A dam added after the last Layout has no stored cells yet, so it is skipped until the
          // next Layout.
          if (!_controlCellRegions.TryGetValue(dam.InstanceGuid, out var cellRects)) continue;
          RenderNameCell(g, cellRects[0], dam);
          RenderDelayCell(g, cellRects[1], dam);
        }
      }
    }

    private void RenderNameCell(Graphics g, RectangleF cellRect, GH_DataDamComponent dam)
    {
      // Falls back to Unnamed when the dam has no first input; otherwise the label is that input's
      // nickname.
      string name = "Unnamed";
      if (dam.Params.Input.Count > 0 && dam.Params.Input[0] != null)
      {
        name = dam.Params.Input[0].NickName;
      }
      // The leading space acts as a small left inset inside the cell.
      string text = $" {name}";
      var format = GH_TextRenderingConstants.NearCenter;
      g.DrawString(text, GH_FontServer.Standard, Brushes.Black, cellRect, format);
    }

    private void RenderDelayCell(Graphics g, RectangleF cellRect, GH_DataDamComponent dam)
    {
      double seconds = dam.Delay.TotalSeconds;
      // Two decimals are shown, so a 1.5 second delay reads 1.50s.
      string text = $"{seconds:F2}s";

      using (var brush = new SolidBrush(Color.FromArgb(220, 220, 220)))
      using (var pen = new Pen(Color.FromArgb(150, 150, 150)))
      using (var path = GetRoundedRect(cellRect, 3f))
      {
        g.FillPath(brush, path);
        g.DrawPath(pen, path);
      }
      g.DrawString(text, GH_FontServer.Standard, Brushes.Black, cellRect, GH_TextRenderingConstants.CenterCenter);
    }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Only left clicks on the arrow are taken; everything else, including dragging, goes to the
      // base handling.
      if (e.Button != MouseButtons.Left) return base.RespondToMouseDown(sender, e);
      if (_expandButtonBounds.Contains(e.CanvasLocation))
      {
        OwnerComponent.ToggleExpandedState();
        return GH_ObjectResponse.Handled;
      }
      return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (e.Button != MouseButtons.Left) return base.RespondToMouseDoubleClick(sender, e);

      // Undo is recorded before the rescan, so undoing restores the list that was found before.
      if (_titleBounds.Contains(e.CanvasLocation))
      {
        OwnerComponent.RecordUndoEvent("Manual Dam Scan");
        OwnerComponent.ScanForDataDams();
        OwnerComponent.ExpireSolution(true);
        return GH_ObjectResponse.Handled;
      }

      // Only the delay cell of a row opens the editor, and only if that dam is still in the found
      // list.
      if (OwnerComponent.IsExpanded && _controlsAreaBounds.Contains(e.CanvasLocation))
      {
        foreach (var region in _controlCellRegions)
        {
          // Enables editing when double clicking the duration cell (index 1)
          if (region.Value[1].Contains(e.CanvasLocation))
          {
            var dam = OwnerComponent.FoundDataDams.FirstOrDefault(c => c.InstanceGuid == region.Key);
            if (dam != null)
            {
              _editingComponentId = region.Key;
              ShowTextBox(sender, region.Value[1]);
              return GH_ObjectResponse.Handled;
            }
          }
        }
      }
      // Every other left double-click is also reported handled, so the base double-click behaviour
      // does not run.
      return GH_ObjectResponse.Handled;
    }

    private void ShowTextBox(GH_Canvas canvas, RectangleF targetRect)
    {
      if (_textBox != null) return;
      _canvas = canvas;
      _editRect = targetRect;

      var dam = OwnerComponent.FoundDataDams.FirstOrDefault(c => c.InstanceGuid == _editingComponentId);
      // Retrieves the numeric delay for text editing
      string val = dam?.Delay.TotalSeconds.ToString(CultureInfo.InvariantCulture) ?? "1.0";

      _textBox = new TextBox
      {
        Text = val,
        Font = GH_FontServer.Standard,
        BorderStyle = BorderStyle.FixedSingle,
        TextAlign = HorizontalAlignment.Center,
        AutoSize = false
      };

      // Positions and sizes the box before it is shown, then keeps it in step with zoom and pan
      // through the viewport event.
      UpdateTextBoxTransform();
      _canvas.ViewportChanged += Viewport_ZoomChanged;
      _textBox.KeyDown += TextBox_KeyDown;
      _textBox.LostFocus += TextBox_LostFocus;
      // Also detaches the viewport handler if the box is disposed by something other than
      // DestroyTextBox.
      _textBox.Disposed += (s, ev) => { if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged; };

      canvas.Controls.Add(_textBox);
      _textBox.Focus();
      // Selecting all lets typing replace the old value straight away.
      _textBox.SelectAll();
    }

    private void CommitAndDestroyTextBox()
    {
      if (_textBox == null) return;
      // Undo is recorded before the delay changes so undoing restores the old value; the update
      // must precede DestroyTextBox, which clears the edited dam id.
      OwnerComponent.RecordUndoEvent("Remote Edit Dam Delay");
      UpdateValueFromText(_textBox.Text);
      DestroyTextBox();
    }

    private void DestroyTextBox()
    {
      if (_textBox == null) return;
      if (_canvas != null) _canvas.ViewportChanged -= Viewport_ZoomChanged;
      // Handlers are detached before the box is removed so that losing focus during removal does
      // not commit again, which keeps Escape a discard.
      _textBox.KeyDown -= TextBox_KeyDown;
      _textBox.LostFocus -= TextBox_LostFocus;
      _textBox.Parent?.Controls.Remove(_textBox);
      _textBox.Dispose();
      _textBox = null;
      _editingComponentId = Guid.Empty;

      // Redraws the panel so the delay cell shows the new value.
      Owner.ExpireSolution(true);
      Instances.ActiveCanvas.Refresh();
    }

    private void UpdateValueFromText(string text)
    {
      if (_editingComponentId == Guid.Empty) return;
      var dam = OwnerComponent.FoundDataDams.FirstOrDefault(c => c.InstanceGuid == _editingComponentId);
      if (dam == null) return;

      // Converts user entered seconds into a TimeSpan
      if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double secs))
      {
        // Negative entries are clamped, so −2 becomes a zero delay.
        if (secs < 0) secs = 0;
        dam.Delay = TimeSpan.FromSeconds(secs);
        // Sets the dam's mode to StartTimer and expires the dam so it recomputes with the new
        // delay.
        dam.Mode = GH_DataDamComponent.BufferMode.StartTimer;
        dam.ExpireSolution(true);
      }
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Enter commits and Escape discards; suppressing the key press keeps the key from reaching
      // the text box.
      if (e.KeyCode == Keys.Return)
      {
        CommitAndDestroyTextBox();
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
      else if (e.KeyCode == Keys.Escape)
      {
        DestroyTextBox();
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
    }

    private void TextBox_LostFocus(object sender, EventArgs e) => CommitAndDestroyTextBox();
    private void Viewport_ZoomChanged(object sender, GH_CanvasViewportChangedEventArgs e) => UpdateTextBoxTransform();

    private void UpdateTextBoxTransform()
    {
      // Both the box and canvas are needed; viewport events can still arrive after the box is
      // gone.
      if (_textBox == null || _canvas == null) return;
      var bounds = GH_Convert.ToRectangle(_canvas.Viewport.ProjectRectangle(_editRect));
      // The font follows zoom with a floor of 6 points, so zoom 2 gives 16.5 and zoom 0.5 gives 6
      // rather than 4.125.
      float newSize = Math.Max(6f, 8.25f * _canvas.Viewport.Zoom);
      _textBox.Font = new Font(GH_FontServer.Standard.FontFamily, newSize);
      _textBox.Bounds = bounds;
    }
  }
}
