using System.Collections.Generic;
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    /// <summary>
    /// A route as points on the earth. An aircraft is taken to cover it at an even pace, so a share
    /// of the flight time is the same share of the route's distance.
    /// </summary>
    public class Route_LANVORA
    {
        public Route_LANVORA()
        {
        }

        public Route_LANVORA(LANVORARouteFile file)
        {
            this.Altitide = file.CruiseAlt;
            foreach (LANVORARoute_Waypoint waypoint in file.Waypoints)
            {
                GeoPoint location = new GeoPoint(waypoint.Latitude, waypoint.Longitude);
                location.setELEV(waypoint.Altitude);
                this.Waypoints.Add(new ATC_WAYPOINT()
                {
                    ID = waypoint.ID,
                    Location = location,
                    Altitude = waypoint.Altitude,
                    Type = this.Waypoints.Count == 0 ? ATC_WAYPOINT_TYPE.DEPARTURE_AIRPORT : ATC_WAYPOINT_TYPE.WAYPOINT
                });
            }
        }

        public List<ATC_WAYPOINT> Waypoints { get; } = new List<ATC_WAYPOINT>();

        /// <summary>
        /// The cruise altitude in feet.
        /// </summary>
        public int Altitide { get; }

        /// <summary>
        /// The length in nautical miles.
        /// </summary>
        public float getDistance()
        {
            double distance = 0;
            for (int i = 1; i < this.Waypoints.Count; i++)
            {
                distance += this.Waypoints[i - 1].Location.distance(this.Waypoints[i].Location);
            }
            return (float)distance;
        }

        /// <summary>
        /// Where the aircraft is after the given share of its flight time: the index of the last
        /// waypoint passed plus the share of the way to the next one, so 2.4 is 40% from waypoint 2
        /// to 3. Negative before departure, NaN after arrival.
        /// </summary>
        public double PositionInFlightPlan(double fractionOfFlightTime)
        {
            if (fractionOfFlightTime < 0)
            {
                return -1;
            }
            if (fractionOfFlightTime > 1 || double.IsNaN(fractionOfFlightTime))
            {
                return double.NaN;
            }
            double remaining = fractionOfFlightTime * this.getDistance();
            for (int i = 1; i < this.Waypoints.Count; i++)
            {
                double segment = this.Waypoints[i - 1].Location.distance(this.Waypoints[i].Location);
                if (remaining < segment)
                {
                    return i - 1 + remaining / segment;
                }
                remaining -= segment;
            }
            return this.Waypoints.Count - 1;
        }
    }
}
