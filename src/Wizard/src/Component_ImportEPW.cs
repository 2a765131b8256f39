/*
 * Reads an EnergyPlus weather file into hourly records, narrows them to a custom date range or a
 * season, and sends the station location plus one data tree per hourly field to the outputs.
 * SolveInstance reads the inputs and gets the parsed file from EPWeatherData.ParseFile. It filters
 * the hourly list, writes the location and a settings summary, and then calls PopulateTree once
 * for each hourly output. Every PopulateTree call gets the same filtered list and grouping mode,
 * so a given branch path covers the same hours in all fifteen trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Rhino.Geometry;
using EnergyPlusWeather;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace NorriNex
{
    /// <summary>
    /// Grasshopper component with five inputs and twenty-one outputs; it keeps no state between
    /// solutions.
    /// </summary>
    public class Component_ImportEPW : GH_Component
    {
        public Component_ImportEPW()
            : base("Import EPW", "ImportEPW",
                "Parses, filters, and structures EnergyPlus Weather (.epw) file data.",
                "Wizard", "F | Geos")
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to match saved component instances to this class, so changing
        /// it stops existing definitions from loading this component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("0005D1B6-76DE-46B5-91CD-79C9DD754C95"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.epw; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_FilePath(), "File Path", "FP", "The file path to the .epw weather file.", GH_ParamAccess.item);

            // The values 0 to 2 match PopulateTree's structureMode; any other integer gets the
            // Flatten layout and the "Flatten" label in the info text.
            pManager.AddIntegerParameter("Group Days", "GD", "The grouping structure for the days by day or month.", GH_ParamAccess.item, 0);
            // Season 0, or any value outside 1 to 4, leaves the hourly data unfiltered.
            pManager.AddIntegerParameter("Season", "SE", "Filter data by a predefined season (Northern Hemisphere). This is ignored if a date range is provided.", GH_ParamAccess.item, 0);
            pManager.AddTimeParameter("Start Date", "D1", "The start date for a custom analysis period.", GH_ParamAccess.item);
            pManager.AddTimeParameter("End Date", "D2", "The end date for a custom analysis period.", GH_ParamAccess.item);

            // pManager[1] and pManager[2] refer to inputs by registration order, so reordering the
            // AddParameter calls above breaks these lookups.
            var groupParam = pManager[1] as Grasshopper.Kernel.Parameters.Param_Integer;
            if (groupParam != null)
            {
                groupParam.AddNamedValue("Flatten", 0);
                groupParam.AddNamedValue("By Day", 1);
                groupParam.AddNamedValue("By Month", 2);
            }

            var seasonParam = pManager[2] as Grasshopper.Kernel.Parameters.Param_Integer;
            if (seasonParam != null)
            {
                seasonParam.AddNamedValue("All Year", 0);
                // These labels give exact dates, but the filter in SolveInstance keeps whole
                // calendar months, for example December to February for Winter.
                seasonParam.AddNamedValue("Winter (Dec 21 - Mar 19)", 1);
                seasonParam.AddNamedValue("Spring (Mar 20 - Jun 20)", 2);
                seasonParam.AddNamedValue("Summer (Jun 21 - Sep 21)", 3);
                seasonParam.AddNamedValue("Autumn (Sep 22 - Dec 20)", 4);
            }

            // Both dates are optional; SolveInstance uses them only when both are supplied.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output registration order sets the indices 0 to 20 used by SetData and PopulateTree
            // in SolveInstance, so inserting an output shifts all later ones.
            pManager.AddTextParameter("City Name", "City", "The city and country of the weather station.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Latitude", "Lat", "The latitude of the weather station in degrees.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Longitude", "Lon", "The longitude of the weather station in degrees.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Time Zone", "TZ", "The time zone offset from GMT in hours.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Elevation", "Elev", "The elevation of the weather station in meters.", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "I", "A summary of the current filter and grouping settings.", GH_ParamAccess.item);

            // The hourly outputs use tree access so PopulateTree can split them into branches by
            // day or by month.
            pManager.AddTextParameter("Timestamps", "TS", "The text timestamp for each entry (Y/M/D Hour:H).", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Dry Bulb Temperature", "DBT", "Hourly dry bulb temperature [C].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Dew Point Temperature", "DPT", "Hourly dew point temperature [C].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Relative Humidity", "RH", "Hourly relative humidity [%].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Atmospheric Pressure", "Pres", "Hourly atmospheric pressure [Pa].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Wind Speed", "WS", "Hourly wind speed [m/s].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Wind Direction", "WD", "Hourly wind direction [degrees from N].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Direct Normal Irradiance", "DNI", "Hourly direct normal solar radiation [Wh/m²].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Diffuse Horizontal Irradiance", "DHI", "Hourly diffuse horizontal solar radiation [Wh/m²].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Global Horizontal Irradiance", "GHI", "Hourly global horizontal solar radiation [Wh/m²].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Direct Normal Illuminance", "DNI lum", "Hourly direct normal illuminance [lux].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Diffuse Horizontal Illuminance", "DHI lum", "Hourly diffuse horizontal illuminance [lux].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Global Horizontal Illuminance", "GHI lum", "Hourly global horizontal illuminance [lux].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Total Sky Cover", "TSC", "Hourly total sky cover [tenths].", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Snow Depth", "Snow", "Hourly snow depth [cm].", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These defaults stay in place when an input yields no data.
            string filePath = string.Empty;
            int groupDays = 0;
            int season = 0;
            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MinValue;

            DA.GetData("File Path", ref filePath);
            DA.GetData("Group Days", ref groupDays);
            DA.GetData("Season", ref season);

            // GetData returns false when an optional input has no data, so these flags record
            // whether each date was actually supplied.
            bool hasStart = DA.GetData("Start Date", ref startDate);
            bool hasEnd = DA.GetData("End Date", ref endDate);

            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please provide a valid file path to an .epw file.");
                return;
            }

            // Any null result is caught by the next check.
            EPWeatherData result = EPWeatherData.ParseFile(filePath);

            // An empty hourly list counts as a failed parse, so no outputs are set.
            if (result == null || result.HourlyWeatherDataRawList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to parse the EPW file.");
                return;
            }

            var rawList = result.HourlyWeatherDataRawList;
            // Starts as the full list, so the data stays unfiltered when no branch below reassigns
            // it.
            IEnumerable<HourlyWeatherData> filteredData = rawList;

            // Both dates are needed; a single date is ignored, and the season filter applies
            // instead.
            if (hasStart && hasEnd)
            {
                // Only the day of the year is compared, so the years of the input dates and of the
                // records play no part.
                int startDay = startDate.DayOfYear;
                int endDay = endDate.DayOfYear;

                // When start comes after end, the range wraps past the year end. For example,
                // start Nov 1 (day 305) and end Feb 28 (day 59) keep days 305 and later or 59 and
                // earlier.
                if (startDay <= endDay)
                    filteredData = rawList.Where(h => new DateTime(h.Year, h.Month, h.Day).DayOfYear >= startDay && new DateTime(h.Year, h.Month, h.Day).DayOfYear <= endDay);
                else
                    filteredData = rawList.Where(h => new DateTime(h.Year, h.Month, h.Day).DayOfYear >= startDay || new DateTime(h.Year, h.Month, h.Day).DayOfYear <= endDay);
            }
            else
            {
                // Seasons filter by whole months; case 0 and unknown values fall through and leave
                // all records.
                switch (season)
                {
                    case 1: // Winter (Dec, Jan, Feb)
                        filteredData = rawList.Where(h => h.Month == 12 || h.Month == 1 || h.Month == 2);
                        break;
                    case 2: // Spring (Mar, Apr, May)
                        filteredData = rawList.Where(h => h.Month >= 3 && h.Month <= 5);
                        break;
                    case 3: // Summer (Jun, Jul, Aug)
                        filteredData = rawList.Where(h => h.Month >= 6 && h.Month <= 8);
                        break;
                    case 4: // Autumn (Sep, Oct, Nov)
                        filteredData = rawList.Where(h => h.Month >= 9 && h.Month <= 11);
                        break;
                }
            }

            // Materialising the lazy query once means the filter runs a single time, not once for
            // each of the fifteen PopulateTree calls below.
            var filteredList = filteredData.ToList();

            // Returning here sets no outputs at all, including the location ones.
            if (!filteredList.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The current filter settings resulted in no data.");
                return;
            }

            // Location values are cast to double for the number outputs.
            var loc = result.Location;
            DA.SetData(0, $"{loc.CityName}, {loc.Country}");
            DA.SetData(1, (double)loc.Latitude);
            DA.SetData(2, (double)loc.Longitude);
            DA.SetData(3, (double)loc.TimeZoneOffset);
            DA.SetData(4, (double)loc.Elevation);

            StringBuilder info = new StringBuilder();

            // Mirrors PopulateTree's switch: 1 and 2 are named, and everything else reads as
            // Flatten.
            string groupModeName = groupDays == 1 ? "By Day" : (groupDays == 2 ? "By Month" : "Flatten");
            string periodName;

            // Uses the same condition as the filter above, so the reported period matches the
            // filter that was applied.
            if (hasStart && hasEnd)
            {
                // ToShortDateString formats with the current culture, so the text varies between
                // machines.
                periodName = $"{startDate.ToShortDateString()} to {endDate.ToShortDateString()}";
            }
            else
            {
                switch (season)
                {
                    case 1: periodName = "Winter (Dec-Feb)"; break;
                    case 2: periodName = "Spring (Mar-May)"; break;
                    case 3: periodName = "Summer (Jun-Aug)"; break;
                    case 4: periodName = "Autumn (Sep-Nov)"; break;
                    default: periodName = "All Year"; break;
                }
            }

            info.AppendLine("--- EPW Settings ---");
            info.AppendLine($"Grouping: {groupModeName}");
            info.AppendLine($"Period: {periodName}");
            DA.SetData(5, info.ToString());

            // Month, day and hour are not zero-padded; a record with Year 2005, Month 1, Day 1,
            // Hour 1 gives "2005/1/1 Hour:1".
            PopulateTree<GH_String>(DA, 6, filteredList, h => new GH_String($"{h.Year}/{h.Month}/{h.Day} Hour:{h.Hour}"), groupDays);
            PopulateTree<GH_Number>(DA, 7, filteredList, h => new GH_Number(h.DB), groupDays);
            PopulateTree<GH_Number>(DA, 8, filteredList, h => new GH_Number(h.DewPoint), groupDays);
            PopulateTree<GH_Number>(DA, 9, filteredList, h => new GH_Number(h.RH), groupDays);
            PopulateTree<GH_Number>(DA, 10, filteredList, h => new GH_Number(h.Pressure), groupDays);
            PopulateTree<GH_Number>(DA, 11, filteredList, h => new GH_Number(h.WindSpeed), groupDays);
            PopulateTree<GH_Number>(DA, 12, filteredList, h => new GH_Number(h.WindDirection), groupDays);
            PopulateTree<GH_Number>(DA, 13, filteredList, h => new GH_Number(h.DirectNormalRadiation), groupDays);
            PopulateTree<GH_Number>(DA, 14, filteredList, h => new GH_Number(h.DiffuseHorizontalRadiation), groupDays);
            PopulateTree<GH_Number>(DA, 15, filteredList, h => new GH_Number(h.GHorRadiation), groupDays);
            PopulateTree<GH_Number>(DA, 16, filteredList, h => new GH_Number(h.DirectNormalIllumination), groupDays);
            PopulateTree<GH_Number>(DA, 17, filteredList, h => new GH_Number(h.DiffuseHorizontalIllumination), groupDays);
            PopulateTree<GH_Number>(DA, 18, filteredList, h => new GH_Number(h.GHorIllumination), groupDays);
            PopulateTree<GH_Number>(DA, 19, filteredList, h => new GH_Number(h.TotalSkyCover), groupDays);
            PopulateTree<GH_Number>(DA, 20, filteredList, h => new GH_Number(h.SnowDepth), groupDays);
        }

        /// <summary>
        /// Builds one tree from the selected field of each record and sets it on output paramIndex.
        /// Records keep their list order inside each branch.
        /// </summary>
        private void PopulateTree<T>(IGH_DataAccess DA, int paramIndex, List<HourlyWeatherData> data, Func<HourlyWeatherData, T> selector, int structureMode) where T : IGH_Goo
        {
            var tree = new GH_Structure<T>();

            switch (structureMode) {
                case 1: // By Day
                    // By Day puts each record on a path numbered by its day of year, so Feb 1 goes
                    // to {32}. Records from different years that share a day number land in one
                    // branch, and branches appear in the order GroupBy first meets each key.
                    var dayGroups = data.GroupBy(
                        h => new DateTime(h.Year, h.Month, h.Day).DayOfYear);
                    foreach (var group in dayGroups)
                    {
                        var path = new GH_Path(group.Key);
                        tree.AppendRange(group.Select(selector), path);
                    }
                    break;

                case 2: // By Month
                    // By Month uses the month number as the path, giving at most twelve branches
                    // {1} to {12}.
                    var monthGroups = data.GroupBy(h => h.Month);
                    foreach (var group in monthGroups)
                    {
                        var path = new GH_Path(group.Key);
                        tree.AppendRange(group.Select(selector), path);
                    }
                    break;

                // Any mode other than 1 or 2 puts all records in the single branch {0}.
                default: // Flatten (Mode 0)
                    GH_Path flatPath = new GH_Path(0);
                    tree.AppendRange(data.Select(selector), flatPath);
                    break;
            }

            DA.SetDataTree(paramIndex, tree);
        }
    }
}
