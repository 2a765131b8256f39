// Stand-in for Accord.NET's core types (Accord.Core): integer ranges and points.
using System;

namespace Accord
{
    public struct IntRange
    {
        public IntRange(int min, int max) { Min = min; Max = max; }

        public int Min { get; set; }
        public int Max { get; set; }
        public bool IsInside(int x) => x >= Min && x <= Max;
    }

    public struct Point
    {
        public Point(float x, float y) { X = x; Y = y; }

        public float X { get; set; }
        public float Y { get; set; }
        public float DistanceTo(Point another) => (float)System.Math.Sqrt((X - another.X) * (X - another.X) + (Y - another.Y) * (Y - another.Y));
    }

    public struct IntPoint
    {
        public IntPoint(int x, int y) { X = x; Y = y; }

        public int X { get; set; }
        public int Y { get; set; }
        public float DistanceTo(IntPoint another) => (float)System.Math.Sqrt((double)(X - another.X) * (X - another.X) + (double)(Y - another.Y) * (Y - another.Y));
        public override string ToString() => $"{X}, {Y}";
    }
}
