// Stands in for System.Device.Location.GeoCoordinate (System.Device.dll, not in Mono): a latitude/longitude pair
// with the great-circle distance between two of them.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            if (latitude < -90 || latitude > 90) throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180 || longitude > 180) throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>Great-circle distance in metres (haversine on the sphere of radius 6376500 m, as System.Device has it).</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double rad = Math.PI / 180.0;
            double lat1 = Latitude * rad, lat2 = other.Latitude * rad, dLon = (other.Longitude - Longitude) * rad;
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2.0), 2.0) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2.0), 2.0);
            return 6376500.0 * (2.0 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1.0 - h)));
        }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }
}
