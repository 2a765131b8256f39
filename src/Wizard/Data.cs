/*
 * Defines the data types for IES photometry: an exception raised for broken IES files, a struct
 * holding header fields and the candela table, and a polar coordinate pair that has an invalid
 * marker.
 */
using System;
using System.Collections.Generic;

namespace Wizard
{
    public class BrokenIESFileException : Exception
    {
        public BrokenIESFileException(string message = "IES file is broken") : base(message) { }
    }

    public struct IESData
    {
        public string IESversion { get; set; }
        public string Manufac { get; set; }
        public string Lumcat { get; set; }
        public string Luminaire { get; set; }
        public string Lamp { get; set; }
        public List<double> VerticalAngles { get; set; }
        public List<double> HorizontalAngles { get; set; }
        /// <summary>
        /// Keyed by horizontal angle; the renderer reads entry j of each list as the value at the
        /// j-th vertical angle, so every list needs at least VerticalAngles.Count values.
        /// </summary>
        public Dictionary<double, List<double>> CandelaValues { get; set; }
        public double MaxValue { get; set; }
        public int NumLamps { get; set; }
        public double LumensPerLamp { get; set; }
        public double Multiplier { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
        public string Shape { get; set; }
    }

    public struct PolarCoordinates
    {
        public double R { get; set; }
        public double Theta { get; set; }

        public PolarCoordinates(double r, double theta)
        {
            R = r;
            Theta = theta;
        }

        /// <summary>
        /// Both fields are -1; a new value is built on each access.
        /// </summary>
        public static PolarCoordinates Invalid => new PolarCoordinates(-1, -1);
    }
}
