/*
 * Static helpers for geographic coordinates: choosing a UTM zone from a longitude, building a
 * ProjNet transform from WGS84 to a system given as WKT, and computing great-circle distance
 * (sphere of radius 6,371 km) and initial bearing. The methods are independent and share only the
 * radius constant. UtmZone wraps at the antimeridian: longitude -3 gives floor(177/6) = 29, hence
 * zone 30, while 180 gives 60 % 60 = 0, hence zone 1.
 */
#nullable disable
using Rhino.Geometry;
using System;
using System.Linq;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace NorriNex
{
    internal static class GeoUtils
    {
        private const double EarthRadiusMetres = 6_371_000.0;

        /// <summary>The UTM zone (1 to 60) whose 6-degree band holds a longitude.</summary>
        public static int UtmZone(double lonDeg) => (int)Math.Floor((lonDeg + 180.0) / 6.0) % 60 + 1;

        /// <summary>The transform from WGS84 longitude/latitude to the projected system a WKT text describes.</summary>
        public static MathTransform FromWgs84(string wkt) =>
            new CoordinateTransformationFactory().CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, new CoordinateSystemFactory().CreateFromWkt(wkt)).MathTransform;

        /// <summary>Haversine distance in metres between two lat/lon points.</summary>
        public static double Distance(
            double lat1Deg, double lon1Deg,
            double lat2Deg, double lon2Deg)
        {
            double lat1 = lat1Deg * Math.PI / 180.0;
            double lat2 = lat2Deg * Math.PI / 180.0;
            // The differences are converted straight from degrees; the two latitudes also need
            // radians for the cosine terms.
            double dlat = (lat2Deg - lat1Deg) * Math.PI / 180.0;
            double dlon = (lon2Deg - lon1Deg) * Math.PI / 180.0;

            double x = Math.Sin(dlat / 2) * Math.Sin(dlat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) *
                       Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            // x is the haversine of the central angle, and the atan2 form turns it into the angle
            // c in radians, which the radius converts to metres; one degree of latitude gives
            // about 111,195 m.
            double c = 2 * Math.Atan2(Math.Sqrt(x), Math.Sqrt(1 - x));

            return EarthRadiusMetres * c;
        }

        /// <summary>Initial bearing from point 1 to point 2, in degrees 0–360.</summary>
        public static double Bearing(
            double lat1Deg, double lon1Deg,
            double lat2Deg, double lon2Deg)
        {
            double lat1 = lat1Deg * Math.PI / 180.0;
            double lon1 = lon1Deg * Math.PI / 180.0;
            double lat2 = lat2Deg * Math.PI / 180.0;
            double lon2 = lon2Deg * Math.PI / 180.0;
            double dlon = lon2 - lon1;

            double y = Math.Sin(dlon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) -
                       Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dlon);
            double brng = Math.Atan2(y, x) * 180.0 / Math.PI;
            // Atan2 returns -180 to 180 degrees, and adding 360 before the remainder maps -90 to
            // 270 while 90 stays 90.
            return (brng + 360.0) % 360.0;
        }
    }
}
