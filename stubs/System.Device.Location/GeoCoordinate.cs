// Stand-in for the part of .NET Framework's System.Device that the client uses: Mono ships no
// System.Device, so GeoCoordinate is written here with the range checks and value equality the
// parsers and comparisons rely on.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        private double course = double.NaN;

        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN)
        {
        }

        public GeoCoordinate(double latitude, double longitude, double altitude)
        {
            // NaN is refused here, unlike the .NET Framework class, whose constructor accepts NaN
            // because GeoCoordinate.Unknown is built from NaN values.
            if (double.IsNaN(latitude) || latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException(nameof(latitude));
            if (double.IsNaN(longitude) || longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double Altitude { get; }

        public double Course
        {
            get { return course; }
            set
            {
                if (value < 0 || value > 360)
                    throw new ArgumentOutOfRangeException(nameof(value));
                course = value;
            }
        }

        /// <summary>
        /// Altitude and Course are compared as well, unlike the .NET Framework class, which bases
        /// equality on latitude and longitude only.
        /// </summary>
        public bool Equals(GeoCoordinate other)
        {
            return !ReferenceEquals(other, null) && Latitude.Equals(other.Latitude)
                && Longitude.Equals(other.Longitude) && Altitude.Equals(other.Altitude) && Course.Equals(other.Course);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeoCoordinate);
        }

        public override int GetHashCode()
        {
            return Latitude.GetHashCode() ^ Longitude.GetHashCode() ^ Altitude.GetHashCode() ^ Course.GetHashCode();
        }

        public static bool operator ==(GeoCoordinate left, GeoCoordinate right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(GeoCoordinate left, GeoCoordinate right)
        {
            return !(left == right);
        }
    }
}
