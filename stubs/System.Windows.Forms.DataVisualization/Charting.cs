// Stand-in for System.Windows.Forms.DataVisualization (Mono ships only a skeleton whose collections throw
// NotImplementedException, and no package serves it): a small working replacement that draws the chart with
// System.Drawing: title, axes with grid and titles, the series as columns, bars, lines, areas, points or pie
// slices by chart type, value labels, and an oblique depth when 3D is on.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Point, FastPoint, Bubble, Line, Spline, StepLine, FastLine, Bar, StackedBar, StackedBar100, Column, StackedColumn,
        StackedColumn100, Area, SplineArea, StackedArea, StackedArea100, Pie, Doughnut, Stock, Candlestick, Range, SplineRange,
        RangeBar, RangeColumn, Radar, Polar, ErrorBar, BoxPlot, Renko, ThreeLineBreak, Kagi, PointAndFigure, Funnel, Pyramid
    }

    public enum LightStyle { None, Simplistic, Realistic }

    public class Grid { public Color LineColor { get; set; } = Color.Black; }

    public class Axis
    {
        public string Title { get; set; } = "";
        public Grid MajorGrid { get; } = new Grid();
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }
        public int Rotation { get; set; } = 30;
        public int Inclination { get; set; } = 30;
        public int PointDepth { get; set; } = 100;
        public int Perspective { get; set; }
        public LightStyle LightStyle { get; set; } = LightStyle.Simplistic;
    }

    public class ChartArea
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
    }

    public class Title
    {
        public Title(string text) { Text = text; }
        public string Text { get; set; }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
            return Count - 1;
        }
    }

    public class Series
    {
        public string Name { get; set; } = "";
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public DataPointCollection Points { get; } = new DataPointCollection();
        public bool IsValueShownAsLabel { get; set; }
    }

    public class Chart
    {
        /// <summary>
        /// A fixed set of colours, taken in turn by series index in Cartesian charts and by point
        /// index in pies; the library has no such fixed list here.
        /// </summary>
        private static readonly Color[] Palette = { Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod };

        public System.Drawing.Size Size { get; set; } = new System.Drawing.Size(300, 300);
        public int Width => Size.Width;
        public int Height => Size.Height;
        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public Collection<Title> Titles { get; } = new Collection<Title>();
        public Collection<Series> Series { get; } = new Collection<Series>();

        public void DrawToBitmap(Bitmap bitmap, Rectangle targetBounds)
        {
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            using (var titleFont = new Font(FontFamily.GenericSansSerif, 11f, System.Drawing.FontStyle.Bold))
            {
                g.SmoothingMode = Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.TranslateTransform(targetBounds.X, targetBounds.Y);
                g.Clear(Color.White);
                var centre = new StringFormat { Alignment = StringAlignment.Center };
                float top = 5;
                foreach (var t in Titles) { g.DrawString(t.Text, titleFont, Brushes.Black, new RectangleF(0, top, targetBounds.Width, 20), centre); top += 20; }
                var area = ChartAreas.FirstOrDefault() ?? new ChartArea();
                var plot = new RectangleF(55, top + 10, targetBounds.Width - 75, targetBounds.Height - top - 60);
                var points = Series.SelectMany(s => s.Points).ToList();
                if (plot.Width <= 0 || plot.Height <= 0 || points.Count == 0) return;
                var style = area.Area3DStyle;
                var depth = style.Enable3D
                    ? new SizeF((float)(style.PointDepth / 8.0 * Math.Cos(style.Rotation * Math.PI / 180)), (float)(-style.PointDepth / 8.0 * Math.Sin(style.Inclination * Math.PI / 180)))
                    : SizeF.Empty;
                for (int i = 0; i < Series.Count; i++)
                {
                    var color = Palette[i % Palette.Length];
                    // Funnel and Pyramid are drawn as pie slices here, whereas the library draws
                    // funnel and pyramid shapes. Each round series fills the same plot rectangle,
                    // so several of them overlap.
                    if (IsRound(Series[i].ChartType)) DrawPie(g, font, Series[i], plot, depth);
                    else
                    {
                        if (i == 0) DrawAxes(g, font, area, plot, points, Series[i].ChartType);
                        DrawCartesian(g, font, Series[i], plot, points, color, depth);
                    }
                }
            }
        }

        private static bool IsRound(SeriesChartType t) => t == SeriesChartType.Pie || t == SeriesChartType.Doughnut || t == SeriesChartType.Funnel || t == SeriesChartType.Pyramid;
        private static bool IsHorizontal(SeriesChartType t) => t == SeriesChartType.Bar || t == SeriesChartType.StackedBar || t == SeriesChartType.StackedBar100 || t == SeriesChartType.RangeBar;
        /// <summary>
        /// Stacked and 100% types are handled like their plain kinds here: no values are summed or
        /// scaled, so several series overlap where the library would stack them.
        /// </summary>
        private static bool IsColumn(SeriesChartType t) => IsHorizontal(t) || t == SeriesChartType.Column || t == SeriesChartType.StackedColumn || t == SeriesChartType.StackedColumn100
            || t == SeriesChartType.RangeColumn || t == SeriesChartType.BoxPlot || t == SeriesChartType.Candlestick;
        private static bool IsPoint(SeriesChartType t) => t == SeriesChartType.Point || t == SeriesChartType.FastPoint || t == SeriesChartType.Bubble || t == SeriesChartType.PointAndFigure;
        private static bool IsArea(SeriesChartType t) => t == SeriesChartType.Area || t == SeriesChartType.StackedArea || t == SeriesChartType.StackedArea100 || t == SeriesChartType.SplineArea;

        /// <summary>The value ranges of the points; columns and areas reach down to zero.</summary>
        private static void Ranges(List<DataPoint> points, SeriesChartType type, out double x0, out double x1, out double y0, out double y1)
        {
            x0 = points.Min(p => p.XValue); x1 = points.Max(p => p.XValue);
            // Only the first Y value of each point is read. Stock, Candlestick, Range, RangeBar,
            // RangeColumn, ErrorBar and BoxPlot therefore lose the extra values that the library
            // plots.
            y0 = points.Min(p => p.YValues[0]); y1 = points.Max(p => p.YValues[0]);
            if (IsColumn(type) || IsArea(type)) { y0 = Math.Min(0, y0); y1 = Math.Max(0, y1); }
            if (IsColumn(type)) { double pad = (x1 - x0) / Math.Max(1, points.Count - 1) / 2; x0 -= pad; x1 += pad; }
            if (x1 == x0) { x0 -= 1; x1 += 1; }
            if (y1 == y0) { y0 -= 1; y1 += 1; }
        }

        private static void DrawAxes(Graphics g, Font font, ChartArea area, RectangleF plot, List<DataPoint> points, SeriesChartType type)
        {
            Ranges(points, type, out double x0, out double x1, out double y0, out double y1);
            bool flip = IsHorizontal(type);
            using (var grid = new Pen(area.AxisX.MajorGrid.LineColor))
            using (var gridY = new Pen(area.AxisY.MajorGrid.LineColor))
                for (int k = 0; k <= 5; k++)
                {
                    float fx = plot.Left + plot.Width * k / 5, fy = plot.Bottom - plot.Height * k / 5;
                    g.DrawLine(grid, fx, plot.Top, fx, plot.Bottom);
                    g.DrawLine(gridY, plot.Left, fy, plot.Right, fy);
                    double vx = flip ? y0 + (y1 - y0) * k / 5 : x0 + (x1 - x0) * k / 5, vy = flip ? x0 + (x1 - x0) * k / 5 : y0 + (y1 - y0) * k / 5;
                    g.DrawString(vx.ToString("0.##", CultureInfo.InvariantCulture), font, Brushes.Black, fx - 10, plot.Bottom + 3);
                    g.DrawString(vy.ToString("0.##", CultureInfo.InvariantCulture), font, Brushes.Black, plot.Left - 40, fy - 6);
                }
            g.DrawRectangle(Pens.Black, plot.X, plot.Y, plot.Width, plot.Height);
            g.DrawString(area.AxisX.Title ?? "", font, Brushes.Black, new RectangleF(plot.Left, plot.Bottom + 18, plot.Width, 16), new StringFormat { Alignment = StringAlignment.Center });
            g.DrawString(area.AxisY.Title ?? "", font, Brushes.Black, 2, plot.Top - 14);
        }

        private static void DrawCartesian(Graphics g, Font font, Series series, RectangleF plot, List<DataPoint> all, Color color, SizeF depth)
        {
            var type = series.ChartType;
            Ranges(all, type, out double x0, out double x1, out double y0, out double y1);
            bool flip = IsHorizontal(type);
            PointF At(double x, double y)
            {
                float u = (float)((x - x0) / (x1 - x0)), v = (float)((y - y0) / (y1 - y0));
                return flip ? new PointF(plot.Left + v * plot.Width, plot.Bottom - u * plot.Height) : new PointF(plot.Left + u * plot.Width, plot.Bottom - v * plot.Height);
            }
            var pts = series.Points.OrderBy(p => p.XValue).ToList();
            var screen = pts.Select(p => At(p.XValue, p.YValues[0])).ToList();
            using (var brush = new SolidBrush(color))
            using (var shade = new SolidBrush(ControlPaint.Dark(color)))
            using (var pen = new Pen(color, 2))
            using (var shadePen = new Pen(ControlPaint.Dark(color), 2))
            {
                foreach (var layer in depth.IsEmpty ? new[] { 0 } : new[] { 1, 0 })
                {
                    var offset = layer == 1 ? depth : SizeF.Empty;
                    var s = screen.Select(p => p + offset).ToList();
                    if (IsColumn(type))
                    {
                        float half = (flip ? plot.Height : plot.Width) / Math.Max(1, pts.Count) / 3;
                        for (int i = 0; i < pts.Count; i++)
                        {
                            var b = At(pts[i].XValue, 0) + offset;
                            var r = flip ? RectangleF.FromLTRB(Math.Min(b.X, s[i].X), s[i].Y - half, Math.Max(b.X, s[i].X), s[i].Y + half)
                                         : RectangleF.FromLTRB(s[i].X - half, Math.Min(b.Y, s[i].Y), s[i].X + half, Math.Max(b.Y, s[i].Y));
                            g.FillRectangle(layer == 1 ? shade : brush, r);
                        }
                    }
                    else if (IsPoint(type))
                        foreach (var p in s) g.FillEllipse(layer == 1 ? shade : brush, p.X - 4, p.Y - 4, 8, 8);
                    else if (s.Count > 1)
                    {
                        // Spline and SplineArea get straight segments here. Radar, Polar, Kagi,
                        // Renko, ThreeLineBreak and the other types not matched above also fall
                        // into this plain line branch, unlike the library's own shapes for them.
                        var line = type == SeriesChartType.StepLine
                            ? s.SelectMany((p, i) => i == 0 ? new[] { p } : new[] { new PointF(p.X, s[i - 1].Y), p }).ToArray()
                            : s.ToArray();
                        if (IsArea(type))
                        {
                            var baseLeft = At(pts[0].XValue, 0) + offset;
                            var baseRight = At(pts[pts.Count - 1].XValue, 0) + offset;
                            g.FillPolygon(layer == 1 ? shade : brush, line.Concat(new[] { baseRight, baseLeft }).ToArray());
                        }
                        else g.DrawLines(layer == 1 ? shadePen : pen, line);
                    }
                }
                if (series.IsValueShownAsLabel)
                    for (int i = 0; i < pts.Count; i++)
                        g.DrawString(pts[i].YValues[0].ToString("0.##", CultureInfo.InvariantCulture), font, Brushes.Black, screen[i].X + 2, screen[i].Y - 14);
            }
        }

        private static void DrawPie(Graphics g, Font font, Series series, RectangleF plot, SizeF depth)
        {
            var values = series.Points.Select(p => Math.Abs(p.YValues[0])).ToList();
            double total = values.Sum();
            if (total <= 0) return;
            float size = Math.Min(plot.Width, plot.Height);
            var disc = new RectangleF(plot.Left + (plot.Width - size) / 2, plot.Top + (plot.Height - size) / 2, size, size);
            foreach (var layer in depth.IsEmpty ? new[] { 0 } : new[] { 1, 0 })
            {
                float start = -90;
                for (int i = 0; i < values.Count; i++)
                {
                    float sweep = (float)(360 * values[i] / total);
                    var color = Palette[i % Palette.Length];
                    using (var brush = new SolidBrush(layer == 1 ? ControlPaint.Dark(color) : color))
                        g.FillPie(brush, disc.X + (layer == 1 ? depth.Width : 0), disc.Y + (layer == 1 ? depth.Height : 0), disc.Width, disc.Height, start, sweep);
                    if (layer == 0 && series.IsValueShownAsLabel)
                    {
                        double mid = (start + sweep / 2) * Math.PI / 180;
                        g.DrawString(series.Points[i].YValues[0].ToString("0.##", CultureInfo.InvariantCulture), font, Brushes.Black,
                            (float)(disc.X + size / 2 + size / 3 * Math.Cos(mid)) - 8, (float)(disc.Y + size / 2 + size / 3 * Math.Sin(mid)) - 6);
                    }
                    start += sweep;
                }
            }
            if (series.ChartType == SeriesChartType.Doughnut)
                g.FillEllipse(Brushes.White, disc.X + size / 4, disc.Y + size / 4, size / 2, size / 2);
        }
    }
}
