/*
 * Builds a Grasshopper component that renders numeric input as a ScottPlot chart, outputs it as a
 * bitmap, can write PNG and SVG copies to a folder, and also outputs box-plot statistics for each
 * input branch. SolveInstance reads the twelve inputs by index and turns every branch of the first
 * input tree into a list of doubles. It then uses the integer plot type to pick one of eight
 * builder methods, each of which returns a fresh Plot. Title and axis text come from addLabels.
 * The box statistics are computed with GetQuartile on sorted data, both for the drawn boxes and
 * for the second output, which is filled for every supported plot type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System.Linq;
using System.Drawing;
using ScottPlot;
using ScottPlot.Plottables;

namespace NorriNex
{
    /// <summary>
    /// Grasshopper calls RegisterInputParams and RegisterOutputParams once, then calls
    /// SolveInstance for each solution.
    /// </summary>
    public class ScottPlotComponent : GH_Component
    {
        /// <summary>
        /// The display names for the plot-type input, in the same order as the integer cases in
        /// SolveInstance's switch. Reordering this list changes which name maps to which chart. A
        /// local int in SolveInstance shadows this field.
        /// </summary>
        List<string> plottype = new List<string>() { "Start", "Frameless", "Bar", "Box", "PopBox", "PopValuesBox", "RadialGauge", "RadialGauge Normalized" };

        /// <summary>
        /// The arguments are the name, nickname, description, tab and panel shown in the
        /// Grasshopper ribbon.
        /// </summary>
        public ScottPlotComponent()
          : base("Scott Plot", "ScottPlot", "Generate various plots using ScottPlot", "Wizard", "B | Extra")
        {
        }

        public override Guid ComponentGuid
        {
            // Grasshopper stores this id in saved definitions to find the component again, so
            // changing it breaks existing files.
            get { return new Guid("F730D143-3188-4185-96BD-7AF416776F9E"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // A new Bitmap is decoded from the embedded resource bytes every time this
                // property is read.
                using (MemoryStream ms = new MemoryStream(Properties.Resources.w_scott))
                    return new Bitmap(ms);
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by position, so the registration order here fixes
            // the indices 0 to 11 it uses.
            pManager.AddNumberParameter("X Values", "", "X-axis values", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Y Values", "", "Y-axis values", GH_ParamAccess.list);
            pManager.AddTextParameter("Plot Title", "", "Title of the plot", GH_ParamAccess.item, "");
            pManager.AddTextParameter("X Label", "", "X-axis label", GH_ParamAccess.item, "X-Axis");
            pManager.AddTextParameter("Y Label", "", "Y-axis label", GH_ParamAccess.item, "Y-Axis");
            pManager.AddTextParameter("Legend", "", "Legend for BoxPlot", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Plot Type ", "Type", "Plot type", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Width", "", "Plot image width (pixels)", GH_ParamAccess.item, 600);
            pManager.AddIntegerParameter("Height", "", "Plot image height (pixels)", GH_ParamAccess.item, 400);
            pManager.AddNumberParameter("Space", "", "SpaceFraction for RadialGauge Plot", GH_ParamAccess.item, 0.0);
            pManager.AddTextParameter("Folder", "", "Folder where to save png and svg", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Save", "", "Save plot as png and svg", GH_ParamAccess.item, false);
            // Marking inputs 0 to 10 optional keeps the component from reporting missing data.
            // Input 11 is not marked, but it has a default value of false.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;

            // Attaches the plottype names to the values 0 to 7, so the input's context menu offers
            // named choices that match the switch cases.
            if (pManager[6] is Param_Integer intParam)
            {
                intParam.AddNamedValue(plottype[0], 0);
                intParam.AddNamedValue(plottype[1], 1);
                intParam.AddNamedValue(plottype[2], 2);
                intParam.AddNamedValue(plottype[3], 3);
                intParam.AddNamedValue(plottype[4], 4);
                intParam.AddNamedValue(plottype[5], 5);
                intParam.AddNamedValue(plottype[6], 6);
                intParam.AddNamedValue(plottype[7], 7);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Plot Image", "", "Rendered plot as an image", GH_ParamAccess.item);
            // One branch per input branch, each holding five numbers in the order Q1, Q3, median,
            // lower whisker, upper whisker.
            pManager.AddGenericParameter("BoxPlot Values", "", "BoxPlot Values: First quartile, Third quartile, Median, Minimum whisker, Maximum whisker", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Number> dataX = new GH_Structure<GH_Number>();
            List<double> dataYnoTree = new List<double>();
            string plotTitle = "";
            string xAxisLabel = "";
            string yAxisLabel = "";
            List<string> listItems = new List<string>();
            int plottype = 0;
            int widthPixel = 600;
            int heightPixel = 400;
            double space = 0.0;
            string folder = "";
            bool save = false;

            // Without a readable tree on input 0 the solution stops and neither output is set.
            // Input 1 is read without a check, so it may stay empty.
            if (!DA.GetDataTree(0, out dataX)) return;
            DA.GetDataList(1, dataYnoTree);

            // Despite its name, dataY holds the branches of the "X Values" tree, one list per
            // branch, with the branch order kept. Cases 0, 1, 2, 6 and 7 read only dataY[0], so
            // they need at least one branch.
            List<List<double>> dataY = new List<List<double>>();
            foreach (List<GH_Number> branch in dataX.Branches)
            {
                List<double> branchData = new List<double>();
                foreach (GH_Number num in branch)
                {
                    branchData.Add(num.Value);
                }
                dataY.Add(branchData);
            }

            DA.GetData(2, ref plotTitle);
            DA.GetData(3, ref xAxisLabel);
            DA.GetData(4, ref yAxisLabel);
            // If no legend is supplied, one default name is made per branch. For three branches
            // that gives "Series 1", "Series 2", "Series 3".
            if (!DA.GetDataList(5, listItems))
            {
                listItems = Enumerable.Range(0, dataY.Count).Select(i => $"Series {i + 1}").ToList();
            }
            DA.GetData(6, ref plottype);
            DA.GetData(7, ref widthPixel);
            DA.GetData(8, ref heightPixel);
            DA.GetData(9, ref space);
            DA.GetData(10, ref folder);
            DA.GetData(11, ref save);

            // The message under the component is cleared first, so an unsupported type leaves it
            // blank.
            Message = "";
            ScottPlot.Plot plot = new ScottPlot.Plot();
            List<string> labels = new List<string>() { plotTitle, xAxisLabel, yAxisLabel };

            // Choose representation
            switch (plottype)
            {
                // Cases 0 to 2 pass the first branch as the X data and the plain "Y Values" list
                // as the Y data.
                case 0:
                    plot = StartPlot(dataY[0], dataYnoTree, labels);
                    Message = "Start";
                    break;
                case 1:
                    plot = FramelessPlot(dataY[0], dataYnoTree, labels);
                    Message = "Frameless";
                    break;
                case 2:
                    plot = BarPlot(dataY[0], dataYnoTree, labels);
                    Message = "Bar";
                    break;
                case 3:
                    plot = BoxPlot(dataY, listItems, labels);
                    Message = "Box";
                    break;
                case 4:
                    plot = PopBoxPlot(dataY, labels);
                    Message = "PopBox";
                    break;
                case 5:
                    plot = PopValuesBoxPlot(dataY, labels);
                    Message = "PopValuesBox";
                    break;
                case 6:
                    // The gauge cases pass listItems as slice labels. Those are used only if their
                    // count equals the number of values in the first branch.
                    plot = RadialGaugePlot(dataY[0], space, plotTitle, listItems);
                    Message = "RadialGauge";
                    break;
                case 7:
                    plot = RadialGaugeNormalizedPlot(dataY[0], space, plotTitle, listItems);
                    Message = "RadialGauge Normalized";
                    break;
                // An unsupported type returns before any output is set, so the image and the box
                // statistics are not updated.
                default:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported chart type.");
                    Message = "";
                    return;
            }

            // Rendering happens at the requested pixel size, and the PNG bytes are then loaded
            // into a System.Drawing.Bitmap, because the image output carries a GDI+ bitmap.
            var plotImage = plot.GetImage(widthPixel, heightPixel);
            byte[] imageBytes = plotImage.GetImageBytes(ImageFormat.Png, 100);

            using (MemoryStream ms = new MemoryStream(imageBytes))
            {
                Bitmap bitmap = new Bitmap(ms);
                DA.SetData(0, bitmap);
            }

            // Save image and svg if true
            if (!string.IsNullOrEmpty(folder) && save == true)
            {
                // Saving needs both a non-empty folder and Save set to true. A missing folder is
                // created first, outside the try block below.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The file names are fixed, so each save overwrites the previous plot.png and
                // plot.svg in that folder.
                string imagePath = Path.Combine(folder, "plot.png");
                string svgPath = Path.Combine(folder, "plot.svg");

                // A failed write is turned into a warning on the component rather than stopping
                // the solution. The image output has already been set by this point.
                try
                {
                    plot.SavePng(imagePath, widthPixel, heightPixel);
                    plot.SaveSvg(svgPath, widthPixel, heightPixel);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error saving plots: " + ex.Message);
                }
            }

            // Box statistics are computed from every branch whatever chart type was drawn.
            DataTree<GH_Number> tree = BoxData(dataY);
            DA.SetDataTree(1, tree);
        }

        // returns out a DataTree
        private DataTree<GH_Number> BoxData(List<List<double>> data)
        {
            // Computes Tukey-style box statistics for each branch and stores them under the path
            // of that branch's index.
            DataTree<GH_Number> boxDataTree = new DataTree<GH_Number>();

            for (int branchIndex = 0; branchIndex < data.Count; branchIndex++)
            {
                List<double> boxData = data[branchIndex];
                // An empty branch still gets an empty path, so output branch indices stay aligned
                // with the input branches, and GetQuartile never sees an empty list.
                if (boxData.Count == 0)
                {
                    boxDataTree.EnsurePath(new GH_Path(branchIndex));
                    continue;
                }
                // Sorting is required because GetQuartile interpolates between neighbouring
                // positions in sorted order.
                List<double> sortedData = boxData.OrderBy(x => x).ToList();
                double q1 = GetQuartile(sortedData, 0.25);
                double median = GetQuartile(sortedData, 0.5);
                double q3 = GetQuartile(sortedData, 0.75);
                // The fences lie 1.5 IQR beyond the quartiles. For [1,2,3,4]: Q1=1.75, Q3=3.25,
                // IQR=1.5, fences -0.5 and 5.5, so the whiskers are 1 and 4.
                double iqr = q3 - q1;
                double lowerFence = q1 - 1.5 * iqr;
                double upperFence = q3 + 1.5 * iqr;
                // Each whisker is the most extreme actual value still inside its fence. Neither
                // filter can be empty, because some data value lies between Q1 and Q3.
                double whiskerLow = sortedData.Where(x => x >= lowerFence).Min();
                double whiskerHigh = sortedData.Where(x => x <= upperFence).Max();

                // The order here defines the meaning of each item in output 1 and must match that
                // output's description.
                List<GH_Number> newList = new List<GH_Number>
                {
                    new GH_Number(q1),
                    new GH_Number(q3),
                    new GH_Number(median),
                    new GH_Number(whiskerLow),
                    new GH_Number(whiskerHigh)
                };

                boxDataTree.AddRange(newList, new GH_Path(branchIndex));
            }

            return boxDataTree;
        }

        /// <summary>
        /// Builds a legend entry with one color used for the line, the marker fill and the marker
        /// outline.
        /// </summary>
        private LegendItem createLegend(string text, ScottPlot.Color color, float width)
        {
            var legendItem = new ScottPlot.LegendItem();
            legendItem.LineColor = color;
            legendItem.MarkerFillColor = color;
            legendItem.MarkerLineColor = color;
            legendItem.LineWidth = width;
            legendItem.LabelText = text;
            return legendItem;
        }

        /// <summary>
        /// Expects labels in the order title, X label, Y label, as built in SolveInstance. It
        /// changes the given plot and returns that same object.
        /// </summary>
        private ScottPlot.Plot addLabels(ScottPlot.Plot plot, List<string> labels)
        {
            plot.XLabel(labels[1]);
            plot.YLabel(labels[2]);
            plot.Title(labels[0]);
            return plot;
        }

        //Constructe and return Start plot as ScottPlot.Plot
        private ScottPlot.Plot StartPlot(List<double> dataX, List<double> dataY, List<string> labels)
        {
            // A scatter plot pairs dataX[i] with dataY[i], so both lists should describe the same
            // points.
            ScottPlot.Plot plot = new ScottPlot.Plot();
            plot.Add.Scatter(dataX, dataY);
            addLabels(plot, labels);
            return plot;
        }

        //Construct and return Frameless plot as ScottPlot.Plot
        private ScottPlot.Plot FramelessPlot(List<double> dataX, List<double> dataY, List<string> labels)
        {
            ScottPlot.Plot plot = new ScottPlot.Plot();

            // Each list becomes its own signal, drawn against its item index rather than against
            // the other list.
            var signalX = plot.Add.Signal(dataX);
            var signalY = plot.Add.Signal(dataY);

            // A fixed layout with explicit pixel padding replaces automatic layout, so the data
            // area keeps the same margins whatever the label sizes.
            var padding = new PixelPadding(100, 50, 100, 50);
            plot.Layout.Fixed(padding);

            plot.FigureBackground.Color = ScottPlot.Colors.LightBlue;
            plot.DataBackground.Color = ScottPlot.Colors.White;
            addLabels(plot, labels);

            return plot;
        }

        //Constructe and return BarPlot plot as ScottPlot.Plot
        private ScottPlot.Plot BarPlot(List<double> dataX, List<double> dataY, List<string> labels)
        {
            ScottPlot.Plot plot = new ScottPlot.Plot();
            // Only the values of the first branch are drawn, one bar per value at positions 0, 1,
            // 2 and so on. Each bar is labelled with its own value.
            BarPlot bps = plot.Add.Bars(dataX.ToArray());

            foreach (ScottPlot.Bar bar in bps.Bars)
            {
                bar.Label = bar.Value.ToString();
            }

            plot.ShowLegend(ScottPlot.Alignment.UpperLeft);
            // No margin below the data, so the bars rise from the axis. The 0.07 margin above
            // leaves room for the value labels.
            plot.Axes.Margins(0.05, 0.05, 0, 0.07);
            addLabels(plot, labels);

            return plot;
        }

        //Constructe and return BoxPlot plot as ScottPlot.Plot
        private ScottPlot.Plot BoxPlot(List<List<double>> data, List<string> legend, List<string> labels)
        {
            // Create a new ScottPlot
            ScottPlot.Plot plot = new ScottPlot.Plot();

            // Create a list to store the boxes
            List<ScottPlot.Box> boxes = new List<ScottPlot.Box>();

            // Each branch becomes a box at x equal to its index, with statistics from CreateBox.
            // An empty branch cannot be passed on, because GetQuartile needs at least one value.
            for (int i = 0; i < data.Count; i++)
            {
                // Create a new box and add it to the list
                ScottPlot.Box box = CreateBox(data[i], i);
                boxes.Add(box);
            }

            // Each box is added as its own plottable so it gets its own legend entry. The index is
            // appended to the text, so legend {"A"} with two branches gives "A 0" and "Series 2
            // 1".
            for (int i = 0; i < boxes.Count; i++)
            {
                // Create a new list for each box plot and add the matching box
                List<ScottPlot.Box> singleBox = new List<ScottPlot.Box>();
                singleBox.Add(boxes[i]);

                // Plot the single box
                BoxPlot boxPlot = plot.Add.Boxes(singleBox);
                // Set legend text for the box plot
                boxPlot.LegendText = (i < legend.Count ? legend[i] : $"Series {i + 1}") + " " + i;
            }

            // Show the legend
            plot.ShowLegend(ScottPlot.Alignment.UpperRight);
            addLabels(plot, labels);

            return plot;
        }

        //Constructe and return PopBox plot as ScottPlot.Plot
        private ScottPlot.Plot PopBoxPlot(List<List<double>> data, List<string> labels)
        {
            ScottPlot.Plot plot = new ScottPlot.Plot();

            // Do not add to plot bar which represents mean of data, only add box according to whisker
            for (int i = 0; i < data.Count; i++)
            {
                // One population symbol per branch, at x equal to the branch index.
                PopulationSymbol pop = plot.Add.Population(data[i].ToArray(), i);
                pop.Bar.IsVisible = false;
                pop.Box.IsVisible = true;
                pop.Box.LineWidth = 2;
                // The box fill reuses the marker's line color at half opacity, so each box matches
                // the color of its points.
                pop.Box.FillColor = pop.Marker.MarkerLineColor.WithAlpha(.5);
            }

            plot.HideGrid();
            addLabels(plot, labels);

            return plot;
        }

        //Constructe and return PopBox plot with box configurator for values as ScottPlot.Plot
        private ScottPlot.Plot PopValuesBoxPlot(List<List<double>> data, List<string> labels)
        {
            ScottPlot.Plot plot = new ScottPlot.Plot();

            for (int i = 0; i < data.Count; i++)
            {
                PopulationSymbol pop = plot.Add.Population(data[i].ToArray(), i);
                pop.Bar.IsVisible = false;
                pop.Box.IsVisible = true;
                pop.Box.FillColor = pop.Marker.MarkerLineColor.WithAlpha(.5);

                // Replaces the default box statistics with the library's configurator based on
                // mean, standard error and standard deviation, instead of quartiles.
                pop.BoxValueConfig = PopulationSymbol.BoxValueConfigurator_MeanStdErrStDev;
            }

            plot.HideGrid();
            addLabels(plot, labels);
            return plot;
        }

        //Constructe and return RadialGauge plot as ScottPlot.Plot
        private ScottPlot.Plot RadialGaugePlot(List<double> data, double space, string title, List<string> labels)
        {
            ScottPlot.Plot plot = new ScottPlot.Plot();
            // Each value of the first branch becomes one gauge.
            RadialGaugePlot gauge = plot.Add.RadialGaugePlot(data.ToArray());
            gauge.SpaceFraction = space;
            // Supplied labels are used only on an exact count match. Otherwise the gauges are
            // named "Data 1", "Data 2" and so on.
            if (labels != null && labels.Count == data.Count)
                gauge.Labels = labels.ToArray();
            else
                gauge.Labels = data.Select((value, index) => $"Data {index + 1}").ToArray();
            plot.ShowLegend();
            plot.Title(title);
            return plot;
        }

        //Constructe and return RadialGauge plot (180) as ScottPlot.Plot
        private ScottPlot.Plot RadialGaugeNormalizedPlot(List<double> data, double space, string title, List<string> labels)
        {
            ScottPlot.Plot plot = new ScottPlot.Plot();
            RadialGaugePlot gauge = plot.Add.RadialGaugePlot(data.ToArray());
            // Turning off the full background ring and limiting the sweep to 180 degrees from a
            // start angle of 180 draws the gauges as a half circle.
            gauge.CircularBackground = false;
            gauge.MaximumAngle = 180;
            gauge.StartingAngle = 180;
            gauge.SpaceFraction = space;
            if (labels != null && labels.Count == data.Count)
                gauge.Labels = labels.ToArray();
            else
                gauge.Labels = data.Select((value, index) => $"Data {index + 1}").ToArray();
            plot.ShowLegend();
            plot.Title(title);
            return plot;
        }

        // Helper method to create and configure a box for BoxPlot
        public static Box CreateBox(List<double> data, int position)
        {
            // Computes the same quartiles, fences and whiskers as BoxData, but returns them as a
            // ScottPlot Box placed at the given x position. The list must not be empty.
            List<double> sortedData = data.OrderBy(x => x).ToList();
            double q1 = GetQuartile(sortedData, 0.25);
            double median = GetQuartile(sortedData, 0.5);
            double q3 = GetQuartile(sortedData, 0.75);
            double iqr = q3 - q1;
            double lowerFence = q1 - 1.5 * iqr;
            double upperFence = q3 + 1.5 * iqr;
            double whiskerLow = sortedData.Where(x => x >= lowerFence).Min();
            double whiskerHigh = sortedData.Where(x => x <= upperFence).Max();

            // Populate the Box object
            ScottPlot.Box box = new ScottPlot.Box
            {
                Position = position,
                BoxMin = q1,
                BoxMax = q3,
                WhiskerMin = whiskerLow,
                WhiskerMax = whiskerHigh,
                BoxMiddle = median
            };

            return box;
        }

        //Calculate quartile for BoxPlot
        private static double GetQuartile(List<double> sortedData, double percentile)
        {
            // Uses linear interpolation at position p*(n-1) in the sorted list. For [1,2,3,4] with
            // p=0.25 the index is 0.75, which gives 0.25*1 + 0.75*2 = 1.75.
            int count = sortedData.Count;
            double index = percentile * (count - 1);
            int lowerIndex = (int)Math.Floor(index);
            int upperIndex = (int)Math.Ceiling(index);

            // A whole-number index lands exactly on an element, which covers a single-value list,
            // where every percentile returns that value.
            if (lowerIndex == upperIndex)
                return sortedData[lowerIndex];
            else
            {
                // The fraction weights the upper neighbour. For the median of [1,2,3,4] the index
                // is 1.5, which gives 0.5*2 + 0.5*3 = 2.5.
                double fraction = index - lowerIndex;
                return (1 - fraction) * sortedData[lowerIndex] + fraction * sortedData[upperIndex];
            }
        }
    }
}
