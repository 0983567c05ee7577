/*
 * Turns a flight plan into one XML document wrapped in an ALRAZOSource. Variations and their
 * registrations are built first, and while they are built the local helpers airport and route
 * collect each airport and route that a leg or candidate refers to. The collected Airport and
 * Route elements are added to the root only afterwards, ahead of the Variation elements, so the
 * document lists just the airports and routes in use. Routes are referred to by index, so each
 * route's index in the collected list must match its position among the Route elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;

namespace GaltaRa.Common.Flightplans
{
    /// <summary>
    /// Writes a flight plan in the pack layout that FlightplanLoader reads:
    /// ALRAZO (Type) holds the Airports (ID, Lat, Lon, Elev), the Routes (their waypoints and
    /// options) and the Variations (Title, Category, Fltsim) with their Registrations. A
    /// registration holds its Legs; in a FLIGHTPHASE plan it holds its home base and candidate
    /// POIFlights, AirportFlights and RouteFlights instead. Airports are named by ID, routes by their
    /// place in the list, so legs that share a route share it again when loaded.
    /// </summary>
    public static class FlightplanExporter
    {
        public static ALRAZOSource ExportToALRAZO(Flightplan flightplan)
        {
            // Both lists keep first-use order, so a Route element's position equals the index that
            // route hands out.
            List<Airport> airports = new List<Airport>();
            List<LANVORARouteFile> routes = new List<LANVORARouteFile>();
            XElement root = new XElement("ALRAZO", new XAttribute("Type", flightplan.FPType));

            // Registers an airport on its first reference and returns its ID, which stands for it
            // in every attribute; duplicates are judged by List.Contains, that is by the Airport
            // type's Equals.
            string airport(Airport a)
            {
                if (!airports.Contains(a))
                {
                    airports.Add(a);
                }
                return a.ID;
            }

            // Returns the route's zero-based place in the list, adding it first if it is new; legs
            // A and B on route X and leg C on route Y get 0, 0 and 1, so A and B point at the same
            // Route element.
            int route(LANVORARouteFile r)
            {
                if (!routes.Contains(r))
                {
                    routes.Add(r);
                }
                return routes.IndexOf(r);
            }

            List<XElement> variations = new List<XElement>();
            foreach (Variation variation in flightplan.Schedule.Variations)
            {
                XElement v = new XElement("Variation", new XAttribute("Title", variation.Title), new XAttribute("Category", variation.Category));
                // Fltsim is written only for installed variations that have one; the loader reads
                // a missing attribute as null.
                if (variation is Variation_Installed installed && installed.Fltsim != null)
                {
                    v.Add(new XAttribute("Fltsim", installed.Fltsim));
                }
                foreach (Registration registration in variation.Registrations)
                {
                    XElement r = new XElement("Registration", new XAttribute("ID", registration.Registration), new XAttribute("Rotation", registration.Rotation));
                    // A dynamic registration gets its home base and candidates here, and its
                    // Flights are still written as Leg elements below.
                    if (registration is Registration_DynamicFP dynamic)
                    {
                        r.Add(new XAttribute("Homebase", airport(dynamic.Homebase)), new XAttribute("Flightnumber", dynamic.Flightnumber));
                        // Each POI is written in full inside its candidate rather than collected
                        // like airports and routes, so a POI used by two candidates is stored
                        // twice.
                        r.Add(dynamic.POIFlights.Select(n => Candidate("POIFlight", n,
                            new XAttribute("ID", n.POI.ID), new XAttribute("Lat", n.POI.Latitude), new XAttribute("Lon", n.POI.Longitude), new XAttribute("OverflyAltitude", n.POI.OverflyAltitude))));
                        r.Add(dynamic.AirportFlights.Select(n => Candidate("AirportFlight", n, new XAttribute("Airport", airport(n.Airport)))));
                        r.Add(dynamic.RouteFlights.Select(n => Candidate("RouteFlight", n, new XAttribute("Route", route(n.LANVORARoute)), new XAttribute("Arrival", airport(n.ArrivalAirport)))));
                    }
                    foreach (Leg leg in registration.Flights)
                    {
                        // STD and STA are written as total minutes, which the loader turns back
                        // into times using the registration's rotation.
                        r.Add(new XElement("Leg",
                            new XAttribute("STD", leg.STD.MinutesTotal),
                            new XAttribute("STA", leg.STA.MinutesTotal),
                            new XAttribute("Departure", airport(leg.DepartureAirport)),
                            new XAttribute("Arrival", airport(leg.ArrivalAirport)),
                            new XAttribute("Route", route(leg.LANVORARoute)),
                            new XAttribute("FlightLevel", leg.FlightLevel),
                            new XAttribute("Flightnumber", leg.Flightnumber),
                            new XAttribute("Flightnumber_AlphaNumeric", leg.Flightnumber_AlphaNumeric),
                            new XAttribute("CallsignType", leg.CallsignType),
                            new XAttribute("TNG", leg.TNG)));
                    }
                    v.Add(r);
                }
                variations.Add(v);
            }

            // Written only now, after every variation has been walked, so the collected lists are
            // complete.
            root.Add(airports.Select(n => new XElement("Airport", new XAttribute("ID", n.ID),
                new XAttribute("Lat", n.Location.getLAT()), new XAttribute("Lon", n.Location.getLON()), new XAttribute("Elev", n.Location.getELEV()))));
            // Null names, rules and cycle strings become empty strings, so the loader reads them
            // back as empty, not null.
            root.Add(routes.Select(n => new XElement("Route",
                new XAttribute("Name", n.Name ?? ""),
                new XAttribute("FlightRule", n.FlightRule ?? ""),
                new XAttribute("CruiseAlt", n.CruiseAlt),
                new XAttribute("Altitude_Min", n.Altitude_Min),
                new XAttribute("Altitude_Max", n.Altitude_Max),
                new XAttribute("AIRACCycle", n.AIRACCycle ?? ""),
                new XAttribute("LANVORA_FIR_DB", n.LANVORA_FIR_DB ?? ""),
                n.Waypoints.Select(w => new XElement("Waypoint",
                    new XAttribute("ID", w.ID),
                    new XAttribute("Lat", w.Latitude),
                    new XAttribute("Lon", w.Longitude),
                    new XAttribute("Alt", w.Altitude),
                    new XAttribute("Operation", w.WaypointOption.Operation),
                    new XAttribute("TotalSeconds", w.WaypointOption.TotalSeconds))))));
            root.Add(variations);
            return new ALRAZOSource(new XDocument(root));
        }

        /// <summary>
        /// Writes what every candidate kind shares: the days joined by spaces (0, 2 and 4 become "0
        /// 2 4"), the possibility, and the flight type by name, then that kind's own attributes.
        /// Flightnumber is written only when it is set, so an unset one comes back null.
        /// </summary>
        private static XElement Candidate(string name, Flight_DynamicFP flight, params XAttribute[] attributes)
        {
            XElement candidate = new XElement(name,
                new XAttribute("Days", string.Join(" ", flight.DaysOfOperation)),
                new XAttribute("Possibility", flight.Possibility),
                new XAttribute("Flighttype", flight.Flighttype),
                attributes);
            if (flight.Flightnumber != null)
            {
                candidate.Add(new XAttribute("Flightnumber", flight.Flightnumber));
            }
            return candidate;
        }
    }
}
