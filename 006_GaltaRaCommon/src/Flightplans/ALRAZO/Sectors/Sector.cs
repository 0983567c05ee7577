using System;
using System.Collections.Generic;
using System.Linq;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Databases.Airports;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.Flightplans.ALRAZO.Sectors
{
    /// <summary>
    /// A one-degree cell of the earth. Traffic is placed by the sectors its legs cross.
    /// </summary>
    public class Sector
    {
        /// <summary>
        /// Distance in nautical miles between the route points tested for a change of sector.
        /// </summary>
        private const double Step = 2;

        public Sector(int latitudeID, int longitudeID)
        {
            this.LatitudeID = latitudeID;
            this.LongitudeID = longitudeID;
        }

        public int LatitudeID { get; }
        public int LongitudeID { get; }
        public SectorCrossing[] Crossings { get; set; }

        public void AddCrossing(SectorCrossing crossing)
        {
            SectorCrossing[] crossings = this.Crossings;
            Array.Resize(ref crossings, crossings.Length + 1);
            crossings[crossings.Length - 1] = crossing;
            this.Crossings = crossings;
        }

        /// <summary>
        /// 0 to 179, from the south pole.
        /// </summary>
        public static int CalculateLatID(double lat)
        {
            return System.Math.Min(179, System.Math.Max(0, (int)System.Math.Floor(lat + 90)));
        }

        /// <summary>
        /// 0 to 359, from 180° west.
        /// </summary>
        public static int CalculateLonID(double lon)
        {
            return Utilities.General.Math.Mod((int)System.Math.Floor(lon + 180), 360);
        }

        /// <summary>
        /// The sectors along the leg's route in the order flown, with the minutes the aircraft is in
        /// each. The first starts at the previous leg's arrival, as the aircraft waits at the
        /// departure airport from then; the last ends at the leg's arrival.
        /// </summary>
        public static IEnumerable<SectorCrossing> BuildSectorCrossings(Leg leg)
        {
            int rotation = leg.Aircraft.Rotation;
            int std = leg.STD.MinutesTotal;
            int flighttime = leg.Flighttime_Total_Minutes;
            double distance = leg.Route.getDistance();
            List<SectorCrossing> crossings = new List<SectorCrossing>();
            SectorCrossing current = null;
            foreach (Tuple<GeoPoint, double> sample in Samples(leg.Route.Waypoints.Select(n => n.Location).ToList()))
            {
                int latID = CalculateLatID(sample.Item1.getLAT());
                int lonID = CalculateLonID(sample.Item1.getLON());
                if (current == null)
                {
                    current = new SectorCrossing(leg, latID, lonID, Utilities.General.Math.Mod(std - leg.Groundtime_Previous, rotation));
                }
                else if (current.LatID != latID || current.LonID != lonID)
                {
                    int minute = Utilities.General.Math.Mod(std + (int)System.Math.Round(sample.Item2 / distance * flighttime), rotation);
                    current.Outbound = minute;
                    crossings.Add(current);
                    current = new SectorCrossing(leg, latID, lonID, minute);
                }
            }
            current.Outbound = Utilities.General.Math.Mod(std + flighttime, rotation);
            crossings.Add(current);
            return crossings;
        }

        /// <summary>
        /// The points where the leg's route, from the given waypoint on, enters another sector.
        /// </summary>
        public static IEnumerable<Location> BuildSectorCrossingPoints(Leg leg, int fromWaypoint)
        {
            List<Location> crossingPoints = new List<Location>();
            int latID = -1;
            int lonID = -1;
            foreach (Tuple<GeoPoint, double> sample in Samples(leg.Route.Waypoints.Skip(fromWaypoint).Select(n => n.Location).ToList()))
            {
                GeoPoint point = sample.Item1;
                if (latID != -1 && (latID != CalculateLatID(point.getLAT()) || lonID != CalculateLonID(point.getLON())))
                {
                    crossingPoints.Add(new Location(point.getLAT(), point.getLON()));
                }
                latID = CalculateLatID(point.getLAT());
                lonID = CalculateLonID(point.getLON());
            }
            return crossingPoints;
        }

        /// <summary>
        /// Points every Step nautical miles along the route, each with its distance from the start,
        /// ending with the last waypoint.
        /// </summary>
        private static IEnumerable<Tuple<GeoPoint, double>> Samples(List<GeoPoint> points)
        {
            double distance = 0;
            for (int i = 1; i < points.Count; i++)
            {
                double segment = points[i - 1].distance(points[i]);
                double heading = points[i - 1].heading(points[i]);
                for (double d = 0; d < segment; d += Step)
                {
                    yield return Tuple.Create(new GeoPoint(points[i - 1], heading, d), distance + d);
                }
                distance += segment;
            }
            yield return Tuple.Create(points.Last(), distance);
        }
    }
}
