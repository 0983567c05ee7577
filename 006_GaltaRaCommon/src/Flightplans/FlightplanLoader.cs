/*
 * Rebuilds a flight plan from a pack archive. It reads Flightplan.xml from the zip and builds
 * every Airport and Route before walking Variations and Registrations, because those refer to
 * airports by ID and to routes by index. The plan's Type decides how each registration is read: as
 * a dynamic registration with a home base and candidates, or as a schedule whose legs are created
 * in stored order and then chained into a ring. A null airport or combined database leaves the
 * entries without database data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using GaltaRa.Common.Aviation.Aircraft;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Aviation.Airlines;
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Databases.Airports;
using GaltaRa.Databases.Combined;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.Flightplans
{
    public static class FlightplanLoader
    {
        /// <summary>
        /// Reads a pack archive written by ALRAZOSource.Save (layout: FlightplanExporter). Each
        /// airport and variation gets its database entry, if the database has one (for the airport's
        /// time zone, the model's data). A registration's legs are
        /// linked in the order they are stored, the last to the first, as its rotation repeats.
        /// </summary>
        public static Flightplan LoadFromALRAZO(CombinedDB combinedDB, AirportDB airportDB, string file)
        {
            XElement root;
            // The archive and entry stream are closed once the root is loaded; without
            // Flightplan.xml, GetEntry returns null and the Open call throws.
            using (ZipArchive archive = ZipFile.OpenRead(file))
            using (System.IO.Stream stream = archive.GetEntry(ALRAZOSource.EntryName).Open())
            {
                root = XElement.Load(stream);
            }

            // Type is parsed by enum name, matching how the exporter writes it.
            Flightplan_Installed flightplan = new Flightplan_Installed() { FPType = Parse<FlighplanType>(root.Attribute("Type")) };
            // Keyed by ID: a duplicate ID makes ToDictionary throw, and a reference to an unlisted
            // airport throws KeyNotFoundException at lookup.
            Dictionary<string, Airport> airports = root.Elements("Airport").ToDictionary(n => (string)n.Attribute("ID"), n =>
            {
                GeoPoint location = new GeoPoint((double)n.Attribute("Lat"), (double)n.Attribute("Lon"));
                location.setELEV((double)n.Attribute("Elev"));
                // The first database match for the ID, or null when nothing matches or no database
                // was passed, since ?. skips the whole chain.
                return new Airport() { ID = (string)n.Attribute("ID"), Location = location, DBEntry = airportDB?[(string)n.Attribute("ID")].FirstOrDefault() };
            });
            // Kept in document order, because legs and candidates name routes by that index.
            List<LANVORARouteFile> routes = root.Elements("Route").Select(ReadRoute).ToList();

            foreach (XElement v in root.Elements("Variation"))
            {
                string title = (string)v.Attribute("Title");
                // The variation's database entry is looked up by its title and is null without a
                // database.
                Variation_Installed variation = new Variation_Installed(title, combinedDB?[title], (string)v.Attribute("Fltsim"), flightplan.Schedule)
                {
                    Category = Parse<AircraftCategory>(v.Attribute("Category"))
                };
                foreach (XElement r in v.Elements("Registration"))
                {
                    // A FLIGHTPHASE registration reads only candidates; continue skips the Leg
                    // elements and the chaining below.
                    if (flightplan.FPType == FlighplanType.FLIGHTPHASE)
                    {
                        // The stored Rotation replaces the 10080 set by the constructor.
                        Registration_DynamicFP registration = new Registration_DynamicFP((string)r.Attribute("ID"), variation)
                        {
                            Rotation = (int)r.Attribute("Rotation"),
                            Homebase = airports[(string)r.Attribute("Homebase")],
                            Flightnumber = (string)r.Attribute("Flightnumber")
                        };
                        registration.POIFlights.AddRange(r.Elements("POIFlight").Select(n => Candidate(new POIFlight_DynamicFP()
                        {
                            POI = new POI() { ID = (string)n.Attribute("ID"), Latitude = (double)n.Attribute("Lat"), Longitude = (double)n.Attribute("Lon"), OverflyAltitude = (int)n.Attribute("OverflyAltitude") }
                        }, n)));
                        registration.AirportFlights.AddRange(r.Elements("AirportFlight").Select(n => Candidate(new AirportFlight_DynamicFP() { Airport = airports[(string)n.Attribute("Airport")] }, n)));
                        registration.RouteFlights.AddRange(r.Elements("RouteFlight").Select(n => Candidate(new RouteFlight_DynamicFP()
                        {
                            LANVORARoute = routes[(int)n.Attribute("Route")],
                            ArrivalAirport = airports[(string)n.Attribute("Arrival")]
                        }, n)));
                        continue;
                    }

                    Registration_Schedule schedule = new Registration_Schedule((string)r.Attribute("ID"), variation)
                    {
                        Rotation = (int)r.Attribute("Rotation"),
                        Category = variation.Category
                    };
                    foreach (XElement l in r.Elements("Leg"))
                    {
                        // STD and STA become FSTime from the stored minutes and this
                        // registration's rotation, which is why Rotation is set in the initializer
                        // above before any leg is built.
                        new Leg(schedule)
                        {
                            STD = new FSTime((int)l.Attribute("STD"), schedule.Rotation),
                            STA = new FSTime((int)l.Attribute("STA"), schedule.Rotation),
                            DepartureAirport = airports[(string)l.Attribute("Departure")],
                            ArrivalAirport = airports[(string)l.Attribute("Arrival")],
                            LANVORARoute = routes[(int)l.Attribute("Route")],
                            FlightLevel = (int)l.Attribute("FlightLevel"),
                            Flightnumber = (string)l.Attribute("Flightnumber"),
                            Flightnumber_AlphaNumeric = (string)l.Attribute("Flightnumber_AlphaNumeric"),
                            CallsignType = Parse<CALLSIGN_TYPE>(l.Attribute("CallsignType")),
                            TNG = (bool)l.Attribute("TNG")
                        };
                    }
                    // Links each leg to the next in stored order and the last back to the first.
                    // With three legs, i = 2 gives (2 + 1) % 3 = 0, so leg 2 is followed by leg 0
                    // and leg 0's previous leg is 2. A single leg becomes its own neighbour, and
                    // with no legs nothing happens.
                    for (int i = 0; i < schedule.Flights.Count; i++)
                    {
                        schedule.Flights[i].Flight_Following = schedule.Flights[(i + 1) % schedule.Flights.Count];
                        schedule.Flights[(i + 1) % schedule.Flights.Count].Flight_Prevoius = schedule.Flights[i];
                    }
                }
            }
            return flightplan;
        }

        /// <summary>
        /// Builds one route with its waypoints in document order, so DepartureID and DestinationID
        /// come from the first and last Waypoint. Missing string attributes come back null; a
        /// missing numeric one makes its cast throw.
        /// </summary>
        private static LANVORARouteFile ReadRoute(XElement r)
        {
            LANVORARouteFile route = new LANVORARouteFile()
            {
                Name = (string)r.Attribute("Name"),
                FlightRule = (string)r.Attribute("FlightRule"),
                CruiseAlt = (int)r.Attribute("CruiseAlt"),
                Altitude_Min = (int)r.Attribute("Altitude_Min"),
                Altitude_Max = (int)r.Attribute("Altitude_Max"),
                AIRACCycle = (string)r.Attribute("AIRACCycle"),
                LANVORA_FIR_DB = (string)r.Attribute("LANVORA_FIR_DB")
            };
            route.Waypoints.AddRange(r.Elements("Waypoint").Select(w => new LANVORARoute_Waypoint()
            {
                ID = (string)w.Attribute("ID"),
                Latitude = (double)w.Attribute("Lat"),
                Longitude = (double)w.Attribute("Lon"),
                Altitude = (int)w.Attribute("Alt"),
                WaypointOption = new LANVORARoute_Waypoint_Option()
                {
                    Operation = Parse<LANVORARoute_Waypoint_Operation>(w.Attribute("Operation")),
                    TotalSeconds = (int)w.Attribute("TotalSeconds")
                }
            }));
            return route;
        }

        /// <summary>
        /// Fills the fields every candidate kind shares and returns the same object, for use inside
        /// Select. Days "0 2 4" becomes 0, 2 and 4; RemoveEmptyEntries makes an empty string give
        /// no days and extra spaces harmless.
        /// </summary>
        private static T Candidate<T>(T flight, XElement element) where T : Flight_DynamicFP
        {
            flight.DaysOfOperation = new ObservableCollection<int>(((string)element.Attribute("Days")).Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
            flight.Possibility = (double)element.Attribute("Possibility");
            flight.Flighttype = Parse<ALRAZO_FLIGHTTYPE>(element.Attribute("Flighttype"));
            flight.Flightnumber = (string)element.Attribute("Flightnumber");
            return flight;
        }

        /// <summary>
        /// Reads an enum by name, as the exporter writes it; a missing attribute gives null, which
        /// Enum.Parse rejects by throwing.
        /// </summary>
        private static T Parse<T>(XAttribute attribute)
        {
            return (T)System.Enum.Parse(typeof(T), (string)attribute);
        }
    }
}
