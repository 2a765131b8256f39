/*
 * Runs the EPW import on a small weather file and checks the location fields. It also checks how
 * the GD input groups hourly values into branches by day or by month. Other tests cover filtering
 * by the SE input or by a D1 to D2 range that wraps past the year end, and warnings or errors for
 * a missing file or a file with only a header line.
 */
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace NorriNex.Tests
{
    public class WeatherTests
    {
        /// <summary>
        /// Branch paths as text such as '{1}' let the branch layout be compared apart from the
        /// values.
        /// </summary>
        private static string[] Paths(NorriNex.Example.Host host, string output)
        {
            var tree = host.Output(output).VolatileData;
            return tree.Paths.Select(p => p.ToString()).ToArray();
        }

        [Fact]
        public void ImportEpwReadsLocationAndGroupsByDayOrMonth()
        {
            var host = TestHost.Start("Import EPW", "FP=" + TestData.Path("small.epw"), "GD=1");
            Assert.Equal("Testville, NOR", host.Values("City")[0]);
            Assert.Equal(59.91, host.Values("Lat")[0]);
            Assert.Equal(1.0, host.Values("TZ")[0]);
            // With GD=1 the five hours fall on days 1, 2, 182 and 359, and day 1 holds two of
            // them, -3 and -4.
            Assert.Equal(new[] { "{1}", "{2}", "{182}", "{359}" }, Paths(host, "DBT"));
            Assert.Equal(new object[] { -3.0, -4.0, -5.0, 21.5, -8.0 }, host.Values("DBT"));
            Assert.Equal(new object[] { 21.0, 22.0, 21.0, 21.0, 21.0 }, host.Values("DNI"));
            Assert.Equal(12.0, host.Values("Snow")[0]);
            host.SetInput("GD", "2");
            host.Solve();
            // GD=2 groups by month: days 1 and 2 are in January, day 182 is in July and day 359 is
            // in December, which gives paths 1, 7 and 12.
            Assert.Equal(new[] { "{1}", "{7}", "{12}" }, Paths(host, "Timestamps"));
            Assert.Equal("2001/1/1 Hour:2", host.Values("Timestamps")[1]);
        }

        [Fact]
        public void ImportEpwFiltersBySeasonOrAWrappingDateRange()
        {
            // SE=3 keeps only the July hour, 21.5, while SE=2 keeps nothing and warns 'no data'.
            var host = TestHost.Start("Import EPW", "FP=" + TestData.Path("small.epw"), "SE=3");
            Assert.Equal(new object[] { 21.5 }, host.Values("DBT"));
            host.SetInput("SE", "2");
            host.Solve();
            Assert.Empty(host.Values("DBT"));
            Assert.Contains(((GH_Component)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("no data"));
            // With D1 after D2 the range wraps the year end: 20 December to 1 January keeps both 1
            // January hours and day 359, but not day 2, and this applies while SE is still 2.
            host.SetInput("D1", "2001-12-20");
            host.SetInput("D2", "2001-01-01");
            host.Solve();
            Assert.Equal(new object[] { -3.0, -4.0, -8.0 }, host.Values("DBT"));
        }

        [Fact]
        public void ImportEpwWarnsOnMissingFileAndFailsOnAFileWithoutHours()
        {
            var host = TestHost.Start("Import EPW", "FP=" + TestData.Path("missing.epw"));
            var component = (GH_Component)host.Object;
            Assert.NotEmpty(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            var empty = System.IO.Path.Combine(TestData.NewFolder(), "empty.epw");
            // The new file keeps only the first line of small.epw, a header with no hourly rows,
            // and this must raise an error rather than a warning.
            System.IO.File.WriteAllText(empty, System.IO.File.ReadAllLines(TestData.Path("small.epw")).First());
            host.SetInput("FP", empty);
            host.Solve();
            Assert.NotEmpty(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }
    }
}
