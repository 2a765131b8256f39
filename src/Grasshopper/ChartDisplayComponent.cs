/*
 * Turns paired lists of X and Y numbers into a WinForms chart and outputs it as a bitmap. The
 * right-click menu writes the 3D view fields (enable3d, rotation, inclination, depth, lighting,
 * perspective) and calls ExpireSolution(true), so SolveInstance runs again and copies those fields
 * onto the chart area's 3D style. SolveInstance reads and validates the inputs, picks a series
 * type through GetChartType, adds the points and draws the chart off-screen with
 * ConvertChartToBitmap. Write and Read store the same six fields under fixed keys, so the view
 * settings survive saving and reopening the definition.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.DataVisualization.Charting;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace NorriNex
{
    public class ChartDisplayComponent : GH_Component
    {
        /// <summary>
        /// Indexed by the lighting field: 0 gives Simplistic and 1 gives Realistic. This order
        /// matches the order of the combo box items, so the combo's SelectedIndex maps straight
        /// onto this list.
        /// </summary>
        List<LightStyle> lightStyles = new List<LightStyle>() { LightStyle.Simplistic, LightStyle.Realistic };

        /// <summary>
        /// Menu-driven 3D view state. These defaults apply to a new component, and Read overwrites
        /// each one whose key exists in a saved file.
        /// </summary>
        private Boolean enable3d = false;
        private int rotation = 45;
        private int inclination = 30;
        private int depth = 100;
        /// <summary>
        /// Index into lightStyles, so it must stay 0 or 1. SolveInstance indexes the list with it
        /// directly.
        /// </summary>
        private int lighting = 0;
        private int perspective = 0;


        /// <summary>
        /// Registers the display name, nickname, description, category "Wizard" and subcategory "B
        /// | Extra".
        /// </summary>
        public ChartDisplayComponent() : base("Plot Chart", "PlotChart", "Create various types of charts", "Wizard", "B | Extra")
        {
        }

        /// <summary>
        /// The GUID must stay fixed because Grasshopper uses it to match saved component instances
        /// to this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("165A8CA5-2E53-4FE0-A425-4D38470351F8");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.w_chart;
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Rebuilds the menu each time it opens: a 3D toggle, then a five-row, two-column table
        /// with a label in column 0 and a control in column 1 for each setting. Each control is
        /// seeded from its current field, so the menu always reflects the stored state.
        /// </summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            // The last argument sets the check mark from enable3d. Clicking the item calls
            // Enable3D.
            var enable3dItem = Menu_AppendItem(menu, "Enable 3D", Enable3D, true, enable3d);

            Menu_AppendSeparator(menu);

            var tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 5,
                AutoSize = true,
                Height = 150,
                BackColor = System.Drawing.Color.Transparent,
                Width = 170
            };


            // Rotation label and control
            var rotationLabel = new System.Windows.Forms.Label
            {
                Text = "Rotation  ",
                AutoSize = true,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            // The Value is set in the initializer, before the ValueChanged handler is attached
            // further down. Seeding the control therefore doesn't trigger a recompute when the
            // menu opens.
            var numericUpDownRot = new System.Windows.Forms.NumericUpDown
            {
                Minimum = 0,
                Maximum = 90,
                DecimalPlaces = 0,
                Value = (decimal)rotation,
                Increment = 1,
                Width = 85,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            tableLayoutPanel.Controls.Add(rotationLabel, 0, 0);
            tableLayoutPanel.Controls.Add(numericUpDownRot, 1, 0);

            // Inclination label and control
            var inclinationLabel = new System.Windows.Forms.Label
            {
                Text = "Inclination  ",
                AutoSize = true,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            // Math.Min caps the stored inclination at the control's Maximum, because NumericUpDown
            // rejects a Value above it. For example, a stored 120 is shown as 90.
            var numericUpDownIncl = new System.Windows.Forms.NumericUpDown
            {
                Minimum = 0,
                Maximum = 90,
                DecimalPlaces = 0,
                Value = (decimal)Math.Min(inclination, 90),
                Increment = 1,
                Width = 85,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            tableLayoutPanel.Controls.Add(inclinationLabel, 0, 1);
            tableLayoutPanel.Controls.Add(numericUpDownIncl, 1, 1);

            // Depth label and control
            var depthLabel = new System.Windows.Forms.Label
            {
                Text = "Depth  ",
                AutoSize = true,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            // Depth allows 0..1000 and feeds Area3DStyle.PointDepth in SolveInstance.
            var numericUpDownDep = new System.Windows.Forms.NumericUpDown
            {
                Minimum = 0,
                Maximum = 1000,
                DecimalPlaces = 0,
                Value = (decimal)depth,
                Increment = 1,
                Width = 85,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            tableLayoutPanel.Controls.Add(depthLabel, 0, 2);
            tableLayoutPanel.Controls.Add(numericUpDownDep, 1, 2);

            // Perspective label and control

            var numericUpDownPersp = new System.Windows.Forms.NumericUpDown
            {
                Minimum = 0,
                Maximum = 100,
                DecimalPlaces = 0,
                Value = (decimal)perspective,
                Increment = 1,
                Width = 85,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            var perspectiveLabel = new System.Windows.Forms.Label
            {
                Text = "Perspective  ",
                AutoSize = true,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            // Perspective sits in row 3. Its control allows 0..100, and the value goes straight to
            // Area3DStyle.Perspective.
            tableLayoutPanel.Controls.Add(perspectiveLabel, 0, 3);
            tableLayoutPanel.Controls.Add(numericUpDownPersp, 1, 3);

            // LightStyle ComboBox label and control
            var lightStyleLabel = new System.Windows.Forms.Label
            {
                Text = "LightStyle  ",
                AutoSize = true,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            var lightComboBox = new System.Windows.Forms.ComboBox
            {
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                Width = 85,
                Anchor = System.Windows.Forms.AnchorStyles.Left
            };
            // Items are added in the same order as lightStyles, so a SelectedIndex of 1 means
            // Realistic both here and in SolveInstance.
            lightComboBox.Items.Add(LightStyle.Simplistic.ToString());
            lightComboBox.Items.Add(LightStyle.Realistic.ToString());
            // Selecting the index before SelectedIndexChanged is subscribed keeps the menu from
            // expiring the solution just by opening.
            lightComboBox.SelectedIndex = lighting;

            tableLayoutPanel.Controls.Add(lightStyleLabel, 0, 4);
            tableLayoutPanel.Controls.Add(lightComboBox, 1, 4);
            // Hosts the whole table inside the dropdown menu as a single custom item.
            Menu_AppendCustomItem(menu, tableLayoutPanel);

            // Marking the wheel event as handled stops scrolling over the box from changing its
            // value. The value then changes only by typing or by the arrow buttons.
            numericUpDownRot.MouseWheel += (sender, e) => ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            // Each change stores the truncated integer and expires the solution with a recompute,
            // so the chart is redrawn with the new angle.
            numericUpDownRot.ValueChanged += (sender, e) =>
            {
                rotation = (int)numericUpDownRot.Value;
                ExpireSolution(true);
            };



            numericUpDownIncl.MouseWheel += (sender, e) => ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            numericUpDownIncl.ValueChanged += (sender, e) =>
            {
                inclination = (int)numericUpDownIncl.Value;
                ExpireSolution(true);
            };

            numericUpDownDep.MouseWheel += (sender, e) => ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            numericUpDownDep.ValueChanged += (sender, e) =>
            {
                depth = (int)numericUpDownDep.Value;
                ExpireSolution(true);
            };

            numericUpDownPersp.MouseWheel += (sender, e) => ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            numericUpDownPersp.ValueChanged += (sender, e) =>
            {
                perspective = (int)numericUpDownPersp.Value;
                ExpireSolution(true);
            };

            // Stores the chosen light style index and recomputes, even when the index is
            // unchanged.
            lightComboBox.SelectedIndexChanged += (sender, e) =>
            {
                if (lighting != lightComboBox.SelectedIndex)
                {
                    lighting = lightComboBox.SelectedIndex;
                }
                ExpireSolution(true);
            };
        }

        /// <summary>
        /// Flips the 3D flag and recomputes. The menu is rebuilt on the next open, so its check
        /// mark then shows the new state.
        /// </summary>
        private void Enable3D(object sender, EventArgs e)
        {
            enable3d = !enable3d;
            ExpireSolution(true);
        }

        /// <summary>
        /// All eight inputs are marked optional, but SolveInstance stops at its GetDataList checks
        /// when X or Y yields no list. The other items fall back to SolveInstance's local defaults.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("X Values", "", "X-axis values", GH_ParamAccess.list);
            pManager.AddNumberParameter("Y Values", "", "Y-axis values", GH_ParamAccess.list);
            pManager.AddTextParameter("X Title", "", "X-axis title", GH_ParamAccess.item);
            pManager.AddTextParameter("Y Title", "", "Y-axis title", GH_ParamAccess.item);
            pManager.AddTextParameter("Chart Title", "", "Chart title", GH_ParamAccess.item);
            // The integer is interpreted by GetChartType. Values 0..27 select a specific series
            // type, and anything else falls back to Spline.
            pManager.AddIntegerParameter("Chart Type", "", "Chart type (Line, Bar, Scatter)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Width", "", "Width of the chart", GH_ParamAccess.item, 400);
            pManager.AddIntegerParameter("Height", "", "Height of the chart", GH_ParamAccess.item, 300);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Chart Image", "", "Chart Image", GH_ParamAccess.item);
        }

        /// <summary>
        /// Runs the whole pipeline on each solve. It reads and checks both lists, reads the
        /// optional items, builds a one-area chart, copies the 3D fields onto it, adds one series
        /// of points and outputs the rendered bitmap.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();
            string xTitle = "";
            string yTitle = "";
            string chartTitle = "";
            int chartType = 0;
            int width = 400;
            int height = 300;
            System.Drawing.Color gridColor = System.Drawing.Color.LightGray;

            // If either list can't be read, the method returns before any message or output.
            if (!DA.GetDataList(0, xValues)) return;
            if (!DA.GetDataList(1, yValues)) return;

            // Both lists need at least two values. For example, X with 3 values and Y with 2
            // passes this check but fails the equal-count check below.
            if (xValues.Count < 2 || yValues.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "X and Y value lists must contain at least 2 elements.");
                return;
            }

            if (xValues.Count != yValues.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "X and Y value lists must have the same number of elements.");
                return;
            }

            // These return values are ignored. When an item has no data, the local keeps its
            // initial value: width 400, height 300, chartType 0 (Column), and empty titles.
            DA.GetData(2, ref xTitle);
            DA.GetData(3, ref yTitle);
            DA.GetData(4, ref chartTitle);
            DA.GetData(5, ref chartType);
            DA.GetData(6, ref width);
            DA.GetData(7, ref height);

            // Create the chart object
            Chart chart = new Chart()
            {
                Size = new System.Drawing.Size(width, height)
            };

            // Add a chart area
            ChartArea chartArea = new ChartArea();
            // Only one area is added, so chartArea and ChartAreas[0] refer to the same object.
            chart.ChartAreas.Add(chartArea);

            // Add a title to the chart
            chart.Titles.Add(new Title(chartTitle ?? "Chart"));

            // Add axis titles
            chart.ChartAreas[0].AxisX.Title = xTitle;
            chart.ChartAreas[0].AxisY.Title = yTitle;

            // Set the grid line color
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            chartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;

            // Apply 3D settings based on the enable3d boolean
            chartArea.Area3DStyle.Enable3D = enable3d;
            // The 3D properties are copied even when Enable3D is false. They are stored on the
            // area but only change the drawing once 3D is on.
            chartArea.Area3DStyle.Rotation = rotation;
            chartArea.Area3DStyle.Inclination = inclination;
            chartArea.Area3DStyle.PointDepth = depth;
            // Relies on lighting being 0 or 1, as set by the combo box or by Read.
            chartArea.Area3DStyle.LightStyle = lightStyles[lighting];
            chartArea.Area3DStyle.Perspective = perspective;

            // Create a series and add data points
            Series series = new Series()
            {
                Name = "Data Series",
                ChartType = GetChartType((int)chartType)
            };

            // Points are paired by index, so point i is (xValues[i], yValues[i]). The earlier
            // count check keeps both indexes in range.
            for (int i = 0; i < xValues.Count; i++)
            {
                series.Points.AddXY(xValues[i], yValues[i]);
            }

            // Shows each point's value as a text label on the chart.
            series.IsValueShownAsLabel = true;

            // Add the series to the chart
            chart.Series.Add(series);

            // Convert the chart to a bitmap
            var bitmap = ConvertChartToBitmap(chart);

            // Shows the resolved type name under the component. For example, input 2 shows "Line",
            // and input 99 shows "Spline" from the fallback.
            Message = series.ChartType.ToString();

            // The bitmap goes out through the generic output parameter declared in
            // RegisterOutputParams.
            DA.SetData(0, bitmap);
        }

        /// <summary>
        /// Maps the Chart Type input to a series type, with no range check beyond the switch. Any
        /// value outside 0..27, including negatives, returns Spline.
        /// </summary>
        private SeriesChartType GetChartType(int chartType)
        {
            switch (chartType)
            {
                case 0: return SeriesChartType.Column;
                case 1: return SeriesChartType.Point;
                case 2: return SeriesChartType.Line;
                case 3: return SeriesChartType.Bubble;
                case 4: return SeriesChartType.StepLine;
                case 5: return SeriesChartType.Bar;
                case 6: return SeriesChartType.BoxPlot;
                case 7: return SeriesChartType.Candlestick;
                case 8: return SeriesChartType.Doughnut;
                case 9: return SeriesChartType.FastPoint;
                case 10: return SeriesChartType.FastLine;
                case 11: return SeriesChartType.Funnel;
                case 12: return SeriesChartType.Kagi;
                case 13: return SeriesChartType.Pie;
                case 14: return SeriesChartType.PointAndFigure;
                case 15: return SeriesChartType.Polar;
                case 16: return SeriesChartType.Pyramid;
                case 17: return SeriesChartType.RangeBar;
                case 18: return SeriesChartType.RangeColumn;
                case 19: return SeriesChartType.Radar;
                case 20: return SeriesChartType.Spline;
                case 21: return SeriesChartType.StackedColumn;
                case 22: return SeriesChartType.StackedBar;
                case 23: return SeriesChartType.StackedArea;
                case 24: return SeriesChartType.StackedColumn100;
                case 25: return SeriesChartType.StackedBar100;
                case 26: return SeriesChartType.StackedArea100;
                case 27: return SeriesChartType.Area;
                default: return SeriesChartType.Spline;
            }
        }


        /// <summary>
        /// Renders the chart without ever showing it. A new bitmap of the chart's own Width by
        /// Height is created, and DrawToBitmap paints the full client rectangle into it. The bitmap
        /// is returned to the caller, and the chart object is not kept.
        /// </summary>
        private System.Drawing.Bitmap ConvertChartToBitmap(Chart chart)
        {
            // Create a Bitmap object
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(chart.Width, chart.Height);
            // Draw the chart onto the bitmap
            chart.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height));

            return bitmap;
        }

        /// <summary>
        /// Each key written here must match the key Read looks for, or that setting falls back to
        /// its default on reopening. The base data is written after the custom keys.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("ChartRotation", rotation);
            writer.SetInt32("ChartIncl", inclination);
            writer.SetInt32("ChartDepth", depth);
            writer.SetInt32("ChartLight", lighting);
            writer.SetInt32("ChartPersp", perspective);
            writer.SetBoolean("Chart3D", enable3d);
            return base.Write(writer);
        }

        /// <summary>
        /// Every key is guarded with ItemExists, so a file without a key leaves that field at its
        /// current value instead of failing. Values are taken as stored, with no range clamping.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("Chart3D"))
                enable3d = reader.GetBoolean("Chart3D");
            if (reader.ItemExists("ChartRotation"))
                rotation = reader.GetInt32("ChartRotation");
            if (reader.ItemExists("ChartIncl"))
                inclination = reader.GetInt32("ChartIncl");
            if (reader.ItemExists("ChartDepth"))
                depth = reader.GetInt32("ChartDepth");
            if (reader.ItemExists("ChartLight"))
                lighting = reader.GetInt32("ChartLight");
            if (reader.ItemExists("ChartPersp"))
                perspective = reader.GetInt32("ChartPersp");
            return base.Read(reader);
        }


    }
}
