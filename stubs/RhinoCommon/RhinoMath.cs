// Stands in for RhinoCommon's Rhino.RhinoMath: angle conversion and the zero tolerance.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double ZeroTolerance = 1.0e-12;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
