/*
 * Builds PLN flight-plan objects for a single leg and saves each one with PLN.Save into a "PLN"
 * subfolder of the given directory, creating that folder if it is absent. The first overload uses
 * just the route's first and last waypoints. The MSFS workaround adds a computed midpoint at
 * cruise altitude, then drops interior points that lie near the destination. The third overload
 * starts from a LANVORA route file and may lift its non-User waypoints to the leg's flight level.
 * Each method deletes any existing file at the path its name maps to before saving, and returns
 * the PLN.
 */
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.FlightSimulator.Routes;
using GaltaRa.Utilities.Converter;
using GaltaRa.Utilities.FlightSimulator;
using GaltaRa.Utilities.General;
using System.IO;
using System.Linq;

namespace GaltaRa.TrafficController.Classes.Util.Files
{
    class PLNGenerator
    {
        /// <summary>
        /// Cruising altitude is the flight level times 100, so FlightLevel 350 gives 35000. The
        /// file name joins the registration, both airport IDs, the flight rule and that altitude,
        /// so a rerun for the same leg first deletes the earlier file at that path.
        /// </summary>
        internal static PLN GeneratePLNFile(GaltaRa.Common.FlightSimulator.Flightplans.Leg leg, string directory, FSType fSType)
        {
            string Dir = Path.Combine(directory, "PLN");

            if (!Directory.Exists(Dir)) { Directory.CreateDirectory(Dir); }

            PLN tmp_PLN = new PLN
            {
                CruisingAlt = leg.FlightLevel * 100
            };


            // Only the route's first and last waypoints are used. A route with no waypoints makes
            // First() throw, and a single-waypoint route gives the same start and end point.
            GaltaRa.Utilities.General.GeoPoint byDepartureStartPoint = new GaltaRa.Utilities.General.GeoPoint(
                                    leg.Route.Waypoints.First().Location.getLAT(),
                                    leg.Route.Waypoints.First().Location.getLON());

            GaltaRa.Utilities.General.GeoPoint byDepartureEndPoint = new GaltaRa.Utilities.General.GeoPoint(
                leg.Route.Waypoints.Last().Location.getLAT(),
                leg.Route.Waypoints.Last().Location.getLON()
                );

            // Decimal degrees are converted to the sexagesimal strings the waypoint stores.
            // Elevation comes from the GeoPoint, which was built from latitude and longitude only.
            tmp_PLN.Waypoints.Add(new ATCWaypoint()
            {
                ID = leg.Route.Waypoints.First().ID,
                Type = ATCWaypointType.User,
                WorldPosition = new ATCWaypoint_Position()
                {
                    Lat = GeoConverter.LatitudeFromDecimalToSexagesimal(byDepartureStartPoint.getLAT()),
                    Lon = GeoConverter.LongitudeFromDecimalToSexagesimal(byDepartureStartPoint.getLON()),
                    Elev = byDepartureStartPoint.getELEV()
                }
            });

            tmp_PLN.Waypoints.Add(new ATCWaypoint()
            {
                ID = leg.Route.Waypoints.Last().ID,
                Type = ATCWaypointType.User,
                WorldPosition = new ATCWaypoint_Position()
                {
                    Lat = GeoConverter.LatitudeFromDecimalToSexagesimal(byDepartureEndPoint.getLAT()),
                    Lon = GeoConverter.LongitudeFromDecimalToSexagesimal(byDepartureEndPoint.getLON()),
                    Elev = byDepartureEndPoint.getELEV()
                }
            });


            tmp_PLN.Directory = Dir;

            string FileName = $"{leg.Aircraft.Registration}_{leg.DepartureAirport.ID}-{leg.ArrivalAirport.ID}_{leg.FlightRule.ToString()}_{tmp_PLN.CruisingAlt.ToString()}";

            string path = Path.Combine(Dir, FileName) + ".pln";

            tmp_PLN.Name = FileName;

            if (File.Exists(path)) { File.Delete(path); }

            // VFR maps to VFR; IFR and any other rule value fall through to IFR.
            switch (leg.FlightRule)
            {
                case Common.Aviation.ATC.FLIGHT_RULE.VFR:
                    tmp_PLN.FPType = Common.Flightplans.Enum.FlightRule.VFR;
                    break;
                case Common.Aviation.ATC.FLIGHT_RULE.IFR:
                    tmp_PLN.FPType = Common.Flightplans.Enum.FlightRule.IFR;
                    break;
                default:
                    tmp_PLN.FPType = Common.Flightplans.Enum.FlightRule.IFR;
                    break;
            }

            tmp_PLN.Save(fSType);

            return tmp_PLN;
        }
        /// <summary>
        /// Uses the same start and end as GeneratePLNFile, with a third "USR" intersection waypoint
        /// placed between them at cruise altitude.
        /// </summary>
        internal static PLN GeneratePLNFile_WorkaroundForMSFS(Common.FlightSimulator.Flightplans.Leg leg, string directory, FSType fSType)
        {
            string Dir = Path.Combine(directory, "PLN");

            if (!Directory.Exists(Dir)) { Directory.CreateDirectory(Dir); }

            PLN tmp_PLN = new PLN
            {
                CruisingAlt = leg.FlightLevel * 100
            };


            GaltaRa.Utilities.General.GeoPoint byDepartureStartPoint = new GaltaRa.Utilities.General.GeoPoint(
                                    leg.Route.Waypoints.First().Location.getLAT(),
                                    leg.Route.Waypoints.First().Location.getLON());

            GaltaRa.Utilities.General.GeoPoint byDepartureEndPoint = new GaltaRa.Utilities.General.GeoPoint(
                leg.Route.Waypoints.Last().Location.getLAT(),
                leg.Route.Waypoints.Last().Location.getLON()
                );

            // The midpoint is found by travelling half the start-to-end distance along the initial
            // heading from the start point. It then gets the cruise altitude as its elevation, so
            // FlightLevel 350 gives 35000.
            double bearing = byDepartureStartPoint.heading(byDepartureEndPoint);

            double distance = byDepartureStartPoint.distance(byDepartureEndPoint);

            GaltaRa.Utilities.General.GeoPoint byDepartureCenterPoint = new GaltaRa.Utilities.General.GeoPoint(byDepartureStartPoint, bearing, distance / 2);
            byDepartureCenterPoint.setELEV(leg.FlightLevel * 100);

            tmp_PLN.Waypoints.Add(new ATCWaypoint()
            {
                ID = leg.Route.Waypoints.First().ID,
                Type = ATCWaypointType.User,
                WorldPosition = new ATCWaypoint_Position()
                {
                    Lat = GeoConverter.LatitudeFromDecimalToSexagesimal(byDepartureStartPoint.getLAT()),
                    Lon = GeoConverter.LongitudeFromDecimalToSexagesimal(byDepartureStartPoint.getLON()),
                    Elev = byDepartureStartPoint.getELEV()
                }
            });

            tmp_PLN.Waypoints.Add(new ATCWaypoint()
            {
                ID = "USR",
                Type = ATCWaypointType.Intersection,
                WorldPosition = new ATCWaypoint_Position()
                {
                    Lat = GeoConverter.LatitudeFromDecimalToSexagesimal(byDepartureCenterPoint.getLAT()),
                    Lon = GeoConverter.LongitudeFromDecimalToSexagesimal(byDepartureCenterPoint.getLON()),
                    Elev = byDepartureCenterPoint.getELEV()
                }
            });

            tmp_PLN.Waypoints.Add(new ATCWaypoint()
            {
                ID = leg.Route.Waypoints.Last().ID,
                Type = ATCWaypointType.User,
                WorldPosition = new ATCWaypoint_Position()
                {
                    Lat = GeoConverter.LatitudeFromDecimalToSexagesimal(byDepartureEndPoint.getLAT()),
                    Lon = GeoConverter.LongitudeFromDecimalToSexagesimal(byDepartureEndPoint.getLON()),
                    Elev = byDepartureEndPoint.getELEV()
                }
            });

            //1st we check the lat and lon values of the waypoints that are not the departure and arrival airport
            System.Collections.Generic.List<ATCWaypoint> tmp_RemoveWaypointsList = new System.Collections.Generic.List<ATCWaypoint>();
            // Only entries strictly between the first and last are checked, which with the three
            // waypoints added above means just the "USR" midpoint.
            foreach (ATCWaypoint atcWaypoint in tmp_PLN.Waypoints)
            {

                int index = tmp_PLN.Waypoints.IndexOf(atcWaypoint);
                if (index > 0 && index != tmp_PLN.Waypoints.Count - 1)
                {
                    //Lon W073° 45' 03.07" 
                    char lon_dir = atcWaypoint.WorldPosition.Lon.First();
                    // The string is split on the degree sign, the minute mark and the quote. For
                    // W073° 45' 03.07" this gives 73, 45 and 3.07, so the decimal is 73 + 45/60 +
                    // 3.07/3600 ≈ 73.750853, and the W prefix turns it into about -73.750853; any
                    // other prefix is taken as east.
                    int lon_deg = int.Parse(atcWaypoint.WorldPosition.Lon.Split('°').First().Substring(1).Trim());
                    int lon_min = int.Parse(atcWaypoint.WorldPosition.Lon.Split('°').Last().Split('\'').First().Trim());
                    double lon_sec = double.Parse(atcWaypoint.WorldPosition.Lon.Split('\'').Last().Replace("\"", "").Trim(), System.Globalization.CultureInfo.InvariantCulture);

                    double lon_dec = lon_deg + lon_min / 60.0 + lon_sec / 3600;

                    if (lon_dir == 'W')
                    {
                        lon_dec = ((lon_deg * -1) - (lon_min / 60.0) - (lon_sec / 3600));
                    }
                    double lat_dec;


                    //Lat N037° 15' 23.24"
                    char lat_dir = atcWaypoint.WorldPosition.Lat.First();
                    // Latitude is parsed the same way: an S prefix gives a negative value and any
                    // other prefix is taken as north.
                    int lat_deg = int.Parse(atcWaypoint.WorldPosition.Lat.Split('°').First().Substring(1).Trim());
                    int lat_min = int.Parse(atcWaypoint.WorldPosition.Lat.Split('°').Last().Split('\'').First().Trim());
                    double lat_sec = double.Parse(atcWaypoint.WorldPosition.Lat.Split('\'').Last().Replace("\"", "").Trim(), System.Globalization.CultureInfo.InvariantCulture);


                    lat_dec = (lat_deg + (lat_min / 60.0) + (lat_sec / 3600));

                    if (lat_dir == 'S')
                    {
                        lat_dec = ((lat_deg * -1) - (lat_min / 60.0) - (lat_sec / 3600));
                    }

                    GaltaRa.Utilities.General.GeoPoint tmp_GeoPoint = new GaltaRa.Utilities.General.GeoPoint(lat_dec, lon_dec);


                    // filter out close waypoints
                    if (byDepartureEndPoint.distance(tmp_GeoPoint) < 150)
                    {
                        // A point closer than 150 to the destination, in the units
                        // GeoPoint.distance returns, is dropped. The midpoint sits about half the
                        // route length from the end, so routes shorter than about 300 lose it: a
                        // start-to-end distance of 200 leaves the midpoint about 100 away, and it
                        // is removed, leaving only the two endpoints.
                        tmp_RemoveWaypointsList.Add(atcWaypoint);
                    }
                }
            }

            // Removal runs in a separate loop so the waypoint collection is not changed while the
            // loop above is enumerating it.
            foreach (ATCWaypoint wp in tmp_RemoveWaypointsList)
            {
                tmp_PLN.Waypoints.Remove(wp);
            }

            // This name omits the registration, so two legs between the same airports with the
            // same route type and altitude map to the same path. The later call deletes the
            // earlier file.
            string FileName = $"{leg.DepartureAirport.ID}-{leg.ArrivalAirport.ID}_{tmp_PLN.RouteType.ToString()}_{tmp_PLN.CruisingAlt.ToString()}";

            string path = Path.Combine(Dir, FileName) + ".pln";

            if (File.Exists(path)) { File.Delete(path); }

            tmp_PLN.Directory = Dir;
            tmp_PLN.Name = FileName;

            switch (leg.FlightRule)
            {
                case Common.Aviation.ATC.FLIGHT_RULE.VFR:
                    tmp_PLN.FPType = Common.Flightplans.Enum.FlightRule.VFR;
                    break;
                case Common.Aviation.ATC.FLIGHT_RULE.IFR:
                    tmp_PLN.FPType = Common.Flightplans.Enum.FlightRule.IFR;
                    break;
                default:
                    tmp_PLN.FPType = Common.Flightplans.Enum.FlightRule.IFR;
                    break;
            }

            tmp_PLN.Save(fSType);

            return tmp_PLN;
        }
        /// <summary>
        /// Waypoints and the other values come from the LANVORA route through the PLN constructor;
        /// the leg only supplies the flight level used for the elevation override.
        /// </summary>
        internal static PLN GeneratePLNFile(GaltaRa.Common.FlightSimulator.Flightplans.Leg leg, Common.Flightplans.ALRAZO.LANVORARoute.LANVORARouteFile lanvora_route, string directory, FSType fSType)
        {
            string Dir = Path.Combine(directory, "PLN");

            if (!Directory.Exists(Dir)) { Directory.CreateDirectory(Dir); }

            PLN tmp_PLN = new PLN(lanvora_route);

            // Elevations are overridden only when the route has an altitude range and its cruise
            // altitude is not the maximum. For example, minimum 5000, maximum 12000, cruise 8000
            // and FlightLevel 100 set every non-User waypoint to 10000, while User waypoints keep
            // the elevation from the route.
            if (lanvora_route.Altitude_Max != lanvora_route.Altitude_Min)
            {
                if (lanvora_route.CruiseAlt != lanvora_route.Altitude_Max)
                {
                    foreach (ATCWaypoint atcWp in tmp_PLN.Waypoints)
                    {
                        if (atcWp.Type != ATCWaypointType.User)
                        {
                            atcWp.WorldPosition.Elev = leg.FlightLevel * 100;
                        }
                    }
                }
            }

            // The name is built from the route name plus the PLN's route type and cruising
            // altitude, so calls for the same route and altitude share one path.
            string FileName = $"{lanvora_route.Name}_{tmp_PLN.RouteType.ToString()}_{tmp_PLN.CruisingAlt.ToString()}";

            string path = Path.Combine(Dir, FileName) + ".pln";

            if (File.Exists(path)) { File.Delete(path); }

            tmp_PLN.Directory = Dir;
            tmp_PLN.Name = FileName;

            tmp_PLN.Save(fSType);

            return tmp_PLN;
        }
    }
}
