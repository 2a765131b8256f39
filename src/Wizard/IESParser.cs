using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Wizard
{
    // reads an IES LM-63 photometric file (1986, 1991, 1995, 2002) into IESData
    public class IESParser
    {
        /// <summary>
        /// International foot. Units code 1 means feet, so 2 ft becomes 0.6096 m.
        /// </summary>
        private const double FEET_TO_METERS = 0.3048;

        public IESData IesData { get; }

        /// <summary>
        /// Parse problems surface from the constructor as BrokenIESFileException, so a constructed
        /// parser always holds complete data.
        /// </summary>
        public IESParser(string path)
        {
            IesData = Parse(File.ReadAllLines(path));
        }

        /// <summary>
        /// The first loop stops at TILT. All numbers after it come from one queue in file order, so
        /// the order of Next calls below must follow the LM-63 layout.
        /// </summary>
        private static IESData Parse(string[] lines)
        {
            var data = new IESData();
            var keywords = new Dictionary<string, string>();
            string lastKeyword = null;
            int tiltLine = -1;

            // header: version line, [KEYWORD] lines and the TILT line
            data.IESversion = "LM-63-1986";
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // Only the first line can be a version line. Files without one keep the 1986
                // default.
                if (i == 0 && line.StartsWith("IESNA", StringComparison.OrdinalIgnoreCase))
                {
                    // Takes the text after the first colon, e.g. "IESNA:LM-63-2002" gives
                    // "LM-63-2002". Without a colon IndexOf gives -1 and the whole line is kept.
                    data.IESversion = line.Substring(line.IndexOf(':') + 1).Trim();
                }
                else if (line.StartsWith("TILT", StringComparison.OrdinalIgnoreCase))
                {
                    tiltLine = i;
                    break;
                }
                else if (line.StartsWith("[") && line.Contains("]"))
                {
                    // Keywords are upper-cased so "[lumcat]" and "[LUMCAT]" match. A repeated
                    // keyword overwrites the earlier value.
                    string keyword = line.Substring(1, line.IndexOf(']') - 1).Trim().ToUpperInvariant();
                    string value = line.Substring(line.IndexOf(']') + 1).Trim();
                    // [MORE] continues the previous keyword with a space between. A MORE before
                    // any keyword is stored under "MORE" itself.
                    if (keyword == "MORE" && lastKeyword != null)
                    {
                        keywords[lastKeyword] += " " + value;
                    }
                    else
                    {
                        keywords[keyword] = value;
                        lastKeyword = keyword;
                    }
                }
            }
            // Without TILT there is no known start for the numeric block.
            if (tiltLine < 0) throw new BrokenIESFileException("IES file has no TILT line");

            // Missing keywords become empty strings, never null.
            data.Manufac = Keyword(keywords, "MANUFAC");
            data.Lumcat = Keyword(keywords, "LUMCAT");
            data.Luminaire = Keyword(keywords, "LUMINAIRE");
            data.Lamp = Keyword(keywords, "LAMP");

            // everything after TILT is a stream of numbers
            var numbers = new Queue<string>(lines
                .Skip(tiltLine + 1)
                .SelectMany(l => l.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries)));

            // Text after '=' is NONE, INCLUDE or a file name, and only INCLUDE embeds numbers
            // here. Without '=' the whole line is compared.
            string tilt = lines[tiltLine].Substring(lines[tiltLine].IndexOf('=') + 1).Trim();
            if (tilt.Equals("INCLUDE", StringComparison.OrdinalIgnoreCase))
            {
                Next(numbers); // lamp-to-luminaire geometry
                int tiltAngles = (int)Next(numbers);
                // Each tilt angle has a matching multiplying factor, so 2 × count values are
                // skipped, e.g. 3 angles skip 6 numbers.
                for (int i = 0; i < 2 * tiltAngles; i++) Next(numbers);
            }

            data.NumLamps = (int)Next(numbers);
            data.LumensPerLamp = Next(numbers);
            data.Multiplier = Next(numbers);
            int numVertical = (int)Next(numbers);
            int numHorizontal = (int)Next(numbers);
            Next(numbers); // photometric type
            int units = (int)Next(numbers);
            // Any units code other than 1 is taken as meters.
            double unitScale = units == 1 ? FEET_TO_METERS : 1.0;
            data.Width = Next(numbers) * unitScale;
            data.Length = Next(numbers) * unitScale;
            data.Height = Next(numbers) * unitScale;
            Next(numbers); // ballast factor
            Next(numbers); // ballast-lamp photometric factor (future use)
            Next(numbers); // input watts

            // Checked before the lists are read, so Max below and the renderers always see at
            // least one angle each way.
            if (numVertical < 1 || numHorizontal < 1)
                throw new BrokenIESFileException("IES file has no angles");

            // Vertical angles come before horizontal ones in the file; swapping these two reads
            // would misassign every value.
            data.VerticalAngles = Enumerable.Range(0, numVertical).Select(_ => Next(numbers)).ToList();
            data.HorizontalAngles = Enumerable.Range(0, numHorizontal).Select(_ => Next(numbers)).ToList();
            // Strictly ascending is required because the renderers binary-search these lists and
            // horizontal angles become dictionary keys.
            if (!Ascending(data.VerticalAngles) || !Ascending(data.HorizontalAngles))
                throw new BrokenIESFileException("IES file angles are not in ascending order");

            data.CandelaValues = new Dictionary<double, List<double>>();
            foreach (double horizontalAngle in data.HorizontalAngles)
            {
                // One row per horizontal angle, each holding numVertical values in vertical-angle
                // order, scaled by the multiplier.
                data.CandelaValues[horizontalAngle] = Enumerable.Range(0, numVertical)
                    .Select(_ => Next(numbers) * data.Multiplier)
                    .ToList();
            }
            // Never empty here, since both angle counts are at least 1.
            data.MaxValue = data.CandelaValues.Values.SelectMany(v => v).Max();
            data.Shape = Shape(data.Width, data.Length, data.Height);

            return data;
        }

        private static string Keyword(Dictionary<string, string> keywords, string name)
        {
            return keywords.TryGetValue(name, out string value) ? value : string.Empty;
        }

        /// <summary>
        /// InvariantCulture keeps '.' as the decimal mark on any machine locale, and Float accepts
        /// exponents such as 1.2E+03.
        /// </summary>
        private static double Next(Queue<string> numbers)
        {
            if (numbers.Count == 0) throw new BrokenIESFileException("IES file ends too early");
            string token = numbers.Dequeue();
            if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new BrokenIESFileException("IES file holds a value that is not a number: " + token);
            return value;
        }

        /// <summary>
        /// Equal neighbours count as not ascending.
        /// </summary>
        private static bool Ascending(List<double> angles)
        {
            for (int i = 1; i < angles.Count; i++)
            {
                if (angles[i] <= angles[i - 1]) return false;
            }
            return true;
        }

        // shape of the luminous opening (LM-63-2002, table 1)
        private static string Shape(double width, double length, double height)
        {
            // Only the signs pick the category: zero means no extent, negative a round dimension,
            // positive a rectangular one. Equal values then pick circle over ellipse, and unlisted
            // sign mixes give "unknown".
            int w = Math.Sign(width), l = Math.Sign(length), h = Math.Sign(height);

            if (w == 0 && l == 0 && h == 0) return "point";
            if (w > 0 && l > 0 && h == 0) return "rectangular";
            if (w > 0 && l > 0 && h > 0) return "rectangular with luminous sides";
            // Compares the negative values directly, so -0.3 and -0.3 give "circular".
            if (w < 0 && l < 0 && h == 0) return width == length ? "circular" : "ellipse";
            if (w < 0 && l < 0 && h > 0) return width == length ? "vertical cylinder" : "vertical ellipsoidal cylinder";
            if (w < 0 && l < 0 && h < 0) return width == length && length == height ? "sphere" : "ellipsoidal spheroid";
            if (w < 0 && l > 0 && h < 0) return width == height ? "horizontal cylinder along photometric horizontal" : "horizontal ellipsoidal cylinder along photometric horizontal";
            if (w > 0 && l < 0 && h < 0) return length == height ? "horizontal cylinder perpendicular to photometric horizontal" : "horizontal ellipsoidal cylinder perpendicular to photometric horizontal";
            if (w < 0 && l == 0 && h < 0) return width == height ? "vertical circle facing photometric horizontal" : "vertical ellipse facing photometric horizontal";
            if (w == 0 && l < 0 && h < 0) return length == height ? "vertical circle facing photometric 90 degrees" : "vertical ellipse facing photometric 90 degrees";
            return "unknown";
        }
    }
}
