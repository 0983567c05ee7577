/*
 * Stores a fixed pair of degrees; GetLocation builds a new GeoPoint on each call, so changes to a
 * returned point never reach this Location.
 */
using GaltaRa.Utilities.General;

namespace GaltaRa.Databases.Airports
{
    /// <summary>
    /// A position in degrees.
    /// </summary>
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public GeoPoint GetLocation()
        {
            return new GeoPoint(this.Latitude, this.Longitude);
        }
    }
}
