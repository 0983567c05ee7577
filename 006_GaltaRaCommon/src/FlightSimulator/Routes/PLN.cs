/*
 * Builds an AceXML .pln flight plan from a route file and writes it to disk. The constructor
 * converts each route waypoint to sexagesimal latitude and longitude and picks the route type and
 * flight rule. Save then writes a header drawn from the first and last waypoints, and one
 * ATCWaypoint element per waypoint, to the file named by Directory and Name. Directory and Name
 * must be set, and Waypoints must hold at least one point, before Save is called, since First()
 * throws on an empty list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.Flightplans.Enum;
using GaltaRa.Utilities.Converter;
using GaltaRa.Utilities.FlightSimulator;

namespace GaltaRa.Common.FlightSimulator.Routes
{
    /// <summary>
    /// A simulator flight plan, saved as a .pln file (AceXML) that SimConnect hands to AI aircraft.
    /// </summary>
    public class PLN
    {
        /// <summary>
        /// Below this cruise altitude in feet a route is flown on low airways.
        /// </summary>
        private const int HighAltitude = 18000;

        public PLN()
        {
        }

        /// <summary>
        /// The route's waypoints at their altitudes: the ends as User points, the rest as Intersections.
        /// </summary>
        public PLN(LANVORARouteFile route)
        {
            this.CruisingAlt = route.CruiseAlt;
            // For example, a cruise of 17000 ft gives LowAlt and 18000 gives HighAlt; Direct is
            // never chosen here.
            this.RouteType = route.CruiseAlt < HighAltitude ? RouteType.LowAlt : RouteType.HighAlt;
            // Any rule text other than exactly "VFR" becomes IFR, including null or "vfr".
            this.FPType = route.FlightRule == "VFR" ? FlightRule.VFR : FlightRule.IFR;
            for (int i = 0; i < route.Waypoints.Count; i++)
            {
                LANVORARoute_Waypoint waypoint = route.Waypoints[i];
                this.Waypoints.Add(new ATCWaypoint()
                {
                    ID = waypoint.ID,
                    Type = i == 0 || i == route.Waypoints.Count - 1 ? ATCWaypointType.User : ATCWaypointType.Intersection,
                    WorldPosition = new ATCWaypoint_Position()
                    {
                        Lat = GeoConverter.LatitudeFromDecimalToSexagesimal(waypoint.Latitude),
                        Lon = GeoConverter.LongitudeFromDecimalToSexagesimal(waypoint.Longitude),
                        Elev = waypoint.Altitude
                    }
                });
            }
        }

        /// <summary>
        /// In feet.
        /// </summary>
        public int CruisingAlt { get; set; }
        public RouteType RouteType { get; set; }
        public FlightRule FPType { get; set; }
        /// <summary>
        /// Folder the file goes in; GetPath joins it with Name plus ".pln".
        /// </summary>
        public string Directory { get; set; }
        /// <summary>
        /// The file name without ".pln".
        /// </summary>
        public string Name { get; set; }
        public List<ATCWaypoint> Waypoints { get; } = new List<ATCWaypoint>();

        public string GetPath()
        {
            return Path.Combine(this.Directory, this.Name + ".pln");
        }

        /// <summary>
        /// Writes the plan to GetPath() in the format of the simulator.
        /// </summary>
        public void Save(FSType fsType)
        {
            ATCWaypoint departure = this.Waypoints.First();
            ATCWaypoint destination = this.Waypoints.Last();
            bool msfs = fsType == FSType.MSFS2020;
            // UTF-8 without a byte-order mark, indented; a file already at the path is
            // overwritten, and disposing the writer flushes and closes it.
            using (XmlWriter writer = XmlWriter.Create(this.GetPath(), new XmlWriterSettings() { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                writer.WriteStartElement("SimBase.Document");
                writer.WriteAttributeString("Type", "AceXML");
                writer.WriteAttributeString("version", "1,0");
                writer.WriteElementString("Descr", "AceXML Document");
                writer.WriteStartElement("FlightPlan.FlightPlan");
                // Title and Descr come from the end waypoint IDs, e.g. "A to B" and "A, B".
                writer.WriteElementString("Title", departure.ID + " to " + destination.ID);
                writer.WriteElementString("FPType", this.FPType.ToString());
                writer.WriteElementString("RouteType", this.RouteType.ToString());
                writer.WriteElementString("CruisingAlt", this.CruisingAlt.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("DepartureID", departure.ID);
                writer.WriteElementString("DepartureLLA", Position(departure));
                writer.WriteElementString("DestinationID", destination.ID);
                writer.WriteElementString("DestinationLLA", Position(destination));
                writer.WriteElementString("Descr", departure.ID + ", " + destination.ID);
                writer.WriteStartElement("AppVersion");
                // Only these two values depend on fsType; every other element is the same for both
                // simulators.
                writer.WriteElementString("AppVersionMajor", msfs ? "11" : "10");
                writer.WriteElementString("AppVersionBuild", msfs ? "282174" : "61472");
                writer.WriteEndElement();
                // Waypoints are written in list order, each with its ID as the id attribute.
                foreach (ATCWaypoint waypoint in this.Waypoints)
                {
                    writer.WriteStartElement("ATCWaypoint");
                    writer.WriteAttributeString("id", waypoint.ID);
                    writer.WriteElementString("ATCWaypointType", waypoint.Type.ToString());
                    writer.WriteElementString("WorldPosition", Position(waypoint));
                    writer.WriteEndElement();
                }
                // Closes FlightPlan.FlightPlan, then SimBase.Document.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static string Position(ATCWaypoint waypoint)
        {
            // Joins latitude, longitude and elevation with commas; elevation is signed with six
            // integer digits and two decimals in invariant culture, so 350.5 ft gives "+000350.50"
            // and -12 gives "-000012.00".
            return waypoint.WorldPosition.Lat + "," + waypoint.WorldPosition.Lon + "," + waypoint.WorldPosition.Elev.ToString("+000000.00;-000000.00", CultureInfo.InvariantCulture);
        }
    }
}
