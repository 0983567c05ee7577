/*
 * Loads one installed flightplan package and adds it to the owning controller, then advances the
 * startup progress bar. The package's database entry is found by matching the file's name. If the
 * loaded plan is of the FLIGHTPHASE type, a new week-long schedule is generated for each
 * registration: candidate flights are drawn at random day by day, timed with weighted time-of-day
 * bands, and the resulting legs are chained into a closed loop. Unless navigation is set to update
 * on startup, sector crossings are then built for the legs of the kept variations. Any failure
 * during the load is logged, and the package is not added.
 */
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Properties;
using GaltaRa.TrafficTools.Aviation.FlightSimulator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.Common.Aviation.Airlines;
using GaltaRa.Common.Flightplans;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Common.Flightplans.ALRAZO;

namespace GaltaRa.TrafficController.Controller
{
    partial class TCController
    {
        /// <summary>
        /// The package reference supplies the airline database, the directory, the owning
        /// controller with its combined and airport databases, and the progress step. All of these
        /// are read from context, so it must be fully set before the call.
        /// </summary>
        private static void LoadFlightplanPackage(string file, Package context)
        {
            
            // This outer try covers the whole load. An exception anywhere skips both adding the
            // package and advancing the progress bar, and only the log entries at the end remain.
            try
            {
                string installedpackname = file.Split('\\').Last();
                // If no entry matches, the package is still built, with a null database entry.
                ALRAZOPack package = null;

                // Single throws when no entry matches, when more than one matches, or when an
                // entry is not the expected local entry type. Every such case falls to the catch,
                // which builds the package without an entry. The file name comparison ignores
                // case.
                try
                {
                    package = new ALRAZOPack(context.db.Airlines.Where(n => ((LANVORAFlightplanDatabaseLocalEntry)n).Filename.ToLower().Equals(installedpackname.ToLower())).Single(), context.directory);
                } catch
                {
                    package = new ALRAZOPack(null, context.directory);
                }

                
                package.Flightplan = FlightplanLoader.LoadFromALRAZO(context.owner.combinedDB, context.owner.airportDB, (@file));

                // If the loader returned something other than Flightplan_Installed, the as-cast
                // yields null and the assignment throws. The empty catch swallows that, so the
                // plan simply keeps no database entry.
                try
                {
                    (package.Flightplan as Flightplan_Installed).DBEntry = package.DBEntry;
                }
                catch
                {

                }

                // One generator serves every draw for this package. Candidate filtering, picks,
                // altitudes and departure times all come from the same sequence.
                Random r = new Random();

                // Only dynamic plans get a generated schedule, which then replaces the loaded
                // flightplan and stays marked dynamic. Other plans keep their loaded legs.
                if (package.Flightplan.FPType == FlighplanType.FLIGHTPHASE)
                {
                    
                    // This plan collects every generated registration. It replaces the loaded plan
                    // only after all variations are done.
                    Flightplan_Installed flightplan = new Flightplan_Installed() { DBEntry = package.DBEntry, FPType = FlighplanType.FLIGHTPHASE };
                    
                    // Variations whose title contains NO PAINT or NO MODEL are skipped. The cast
                    // to Variation_Installed throws on any other type and would end the whole
                    // load.
                    foreach (Variation_Installed variation in package.Flightplan.Schedule.Variations.Where(n => !((AircraftVariation)n).Title.Contains("NO PAINT") && !((AircraftVariation)n).Title.Contains("NO MODEL")).Cast<Variation_Installed>())
                    {
                        // Each generated variation belongs to the new plan's schedule and keeps
                        // the source title, entry, fltsim and category.
                        Variation_Installed variation_ni = new Variation_Installed(variation.Title, variation.DBEntry, variation.Fltsim, flightplan.Schedule) { Category = variation.Category };
                        // This is the search radius around the current airport. Airport flights
                        // must lie within 200 of it, and POI flights within half of that, 100.
                        int rangeNM = 200;

                        // Each source registration becomes one schedule registration. Its legs
                        // form a 7-day rotation.
                        foreach (Registration_DynamicFP reg in variation.Registrations.Cast<Registration_DynamicFP>())
                        {
                            // A rotation of 10080 is the number of minutes in a week (7 × 24 ×
                            // 60). Every time below is counted in minutes from the start of the
                            // week.
                            Registration_Schedule reg_ni = new Registration_Schedule(reg.Registration, variation_ni) { Rotation = 10080, Category = variation.Category };

                            // depApt is where the next leg departs. It starts at the home base and
                            // moves to each accepted leg's arrival airport.
                            Airport depApt = reg.Homebase;
                            // currApt holds the arrival airport of the candidate being built.
                            Airport currApt = null;

                            // This is the minute of the week when the last accepted leg ends,
                            // wrapped by Mod against 10080. Its start value of 0 means the first
                            // leg needs a departure after minute 0.
                            int lastFinishedLeg = 0;
                            // This is true while the aircraft is at its home base. It is reset
                            // after each pick, depending on whether the arrival airport is
                            // reg.Homebase, and set back when the pick is rejected.
                            bool sendHome = true;
                            // flight holds the last accepted candidate, and its Flighttype steers
                            // the next pick. It stays null until a leg has been accepted.
                            Flight_DynamicFP flight = null;
                            
                            // Days run from 0 to 6. Days 0 to 4 and days 5 to 6 use different
                            // time-of-day weights for non-revenue flights below.
                            for (int day = 0; day < 7; day++)
                            {
                                // This first list only decides whether the day gets any legs. Each
                                // pass of the loop below builds its own list again.
                                List<Flight_DynamicFP> poss = new System.Collections.Generic.List<Flight_DynamicFP>();
                                // A POI flight qualifies on this day when its point is within
                                // rangeNM / 2 of the current airport. An airport flight qualifies
                                // when it is within rangeNM and is not the current airport. A
                                // route flight qualifies when its first waypoint is the current
                                // airport.
                                poss.AddRange(reg.POIFlights.Where(n => n.DaysOfOperation.Contains(day) && depApt.Location.distance(new Utilities.General.GeoPoint(n.POI.Latitude, n.POI.Longitude)) < rangeNM / 2));
                                poss.AddRange(reg.AirportFlights.Where(n => n.DaysOfOperation.Contains(day) && n.Airport.ID != depApt.ID && depApt.Location.distance(new Utilities.General.GeoPoint(n.Airport.Location.getLAT(), n.Airport.Location.getLON())) < rangeNM));
                                poss.AddRange(reg.RouteFlights.Where(n => n.DaysOfOperation.Contains(day) && n.LANVORARoute.Waypoints.First().ID == depApt.ID));

                                // This is the minute of the week at midnight of this day. For
                                // example, day 3 gives 3 × 1440 = 4320.
                                int dayStart = day * 24 * 60;

                                // Each candidate gets its own draw and is dropped when its
                                // Possibility is below that draw. A Possibility of 0.7 therefore
                                // keeps a flight about 70% of the time. ToList takes a copy first,
                                // so removing from poss does not disturb the enumeration.
                                foreach (Flight_DynamicFP candidate in poss.Where(n => n.Possibility < r.NextDouble()).ToList())
                                {
                                    poss.Remove(candidate);
                                }

                                bool continueSched = true;

                                // When nothing survives and the aircraft is at home, the day has
                                // no legs. When it is away, the day still goes ahead.
                                if (poss.Count == 0)
                                {
                                    if(sendHome)
                                        continueSched = false;
                                    else
                                    {
                                        // This synthetic non-revenue flight back to the home base
                                        // only ever appears on today's day of operation.
                                        poss.Add(new AirportFlight_DynamicFP() { Airport = reg.Homebase, DaysOfOperation = new ObservableCollection<int>() { day }, Flighttype = ALRAZO_FLIGHTTYPE.OtherFlight });
                                    }
                                    
                                }

                                // offset counts rejected or failed attempts in this day. After 11
                                // of them the day ends, as handled below.
                                int offset = 0;
                                // When providedSpecial is set, the next leg departs a fixed number
                                // of minutes after the last one instead of in a drawn time band.
                                // The flag is cleared once it has been used.
                                bool providedSpecial = false;
                                // special is the gap in minutes used when providedSpecial is set.
                                // The branches below set it to 5, or to a draw from 10 to 60.
                                int special = 10;

                                // Each pass tries to add one leg. The loop ends when the day is
                                // closed by an empty list, a midnight crossing, a late finish, or
                                // too many rejections.
                                while (continueSched)
                                {
                                    // filtered is the candidate chosen for this pass. A branch
                                    // below may preset it, and otherwise it is picked at random.
                                    Flight_DynamicFP filtered = null;

                                    // The list is rebuilt from the current depApt, which may have
                                    // moved since the last pass. The random filter is also applied
                                    // again.
                                    poss = new List<Flight_DynamicFP>();
                                    poss.AddRange(reg.POIFlights.Where(n => n.DaysOfOperation.Contains(day) && depApt.Location.distance(new Utilities.General.GeoPoint(n.POI.Latitude, n.POI.Longitude)) < rangeNM / 2));
                                    poss.AddRange(reg.AirportFlights.Where(n => n.DaysOfOperation.Contains(day) && n.Airport.ID != depApt.ID && depApt.Location.distance(new Utilities.General.GeoPoint(n.Airport.Location.getLAT(), n.Airport.Location.getLON())) < rangeNM));
                                    poss.AddRange(reg.RouteFlights.Where(n => n.DaysOfOperation.Contains(day) && n.LANVORARoute.Waypoints.First().ID == depApt.ID));

                                    foreach (Flight_DynamicFP candidate in poss.Where(n => n.Possibility < r.NextDouble()).ToList())
                                    {
                                        poss.Remove(candidate);
                                    }

                                    try
                                    {
                                        // When the aircraft is away and no candidate is an airport
                                        // flight to the home base object, a positioning flight
                                        // home is added to the others rather than replacing them.
                                        // The aircraft can therefore still go elsewhere. This test
                                        // compares airport objects, while the branches below
                                        // compare IDs.
                                        if (!sendHome && poss.Where(n => (n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport == reg.Homebase)).Count() == 0)
                                        {
                                            poss.Add(new AirportFlight_DynamicFP() { Airport = reg.Homebase, DaysOfOperation = new ObservableCollection<int>() { day }, Flighttype = ALRAZO_FLIGHTTYPE.OtherFlight });
                                        }
                                        else if (!sendHome && flight.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight)
                                        {
                                            // After a revenue leg away from home, if any revenue
                                            // flight back home exists, only those remain.
                                            // Otherwise the list is left as it is.
                                            if (poss.Where(n => ((n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) || (n is RouteFlight_DynamicFP && (n as RouteFlight_DynamicFP).ArrivalAirport.ID == reg.Homebase.ID)) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight).Count() >= 1)
                                            {
                                                var filteredpos = new List<Flight_DynamicFP>(poss.Where(n => ((n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) || (n is RouteFlight_DynamicFP && (n as RouteFlight_DynamicFP).ArrivalAirport.ID == reg.Homebase.ID)) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight));
                                                poss.Clear();
                                                poss.AddRange(filteredpos);

                                                // There is a 20% chance that, when exactly one
                                                // airport revenue flight leads home, it is taken
                                                // directly and departs 5 minutes after the last
                                                // arrival.
                                                if (r.NextDouble() < 0.2) { //Chance for everday
                                                    if (poss.Where(n => (n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight).Count() == 1)
                                                    {
                                                        filtered = poss.Where(n => (n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight).Single();
                                                        providedSpecial = true; //Skip Refuelling
                                                        special = 5;  //Turnaround time of ground handling
                                                    }
                                                }
                                            }
                                        }
                                        else if (!sendHome && flight.Flighttype == ALRAZO_FLIGHTTYPE.OtherFlight)
                                        {
                                            // After a non-revenue flight away from home, only
                                            // non-revenue flights back home remain, or else the
                                            // positioning flight home. In 80% of
                                            // cases the next departure follows the last arrival by
                                            // 10 to 60 minutes, because Next excludes 61.
                                            var filteredpos = new List<Flight_DynamicFP>(poss.Where(n => ((n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) || (n is RouteFlight_DynamicFP && (n as RouteFlight_DynamicFP).ArrivalAirport.ID == reg.Homebase.ID)) && n.Flighttype == ALRAZO_FLIGHTTYPE.OtherFlight));
                                            poss.Clear();
                                            poss.AddRange(filteredpos);
                                            if (poss.Count == 0)
                                            {
                                                poss.Add(new AirportFlight_DynamicFP() { Airport = reg.Homebase, DaysOfOperation = new ObservableCollection<int>() { day }, Flighttype = ALRAZO_FLIGHTTYPE.OtherFlight });
                                            }
                                            // NextDouble above 0.2 happens about 80% of the time.
                                            // In the other cases the departure is drawn from the
                                            // time bands as usual.
                                            if (r.NextDouble() > 0.2)
                                            {
                                                providedSpecial = true;
                                                special = r.Next(10, 61);
                                            }
                                        }
                                        else if (sendHome)
                                        {
                                            // The null check covers the first pass of the week,
                                            // before any leg exists. The home-return restriction
                                            // then applies 80% of the time after a revenue leg.
                                            if (flight != null && flight.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight && r.NextDouble() < 0.8)
                                            {
                                                // Airport flights to the current airport are removed
                                                // when the list is built. So while depApt is the
                                                // home base, only route flights ending at home can
                                                // pass this test.
                                                if (poss.Where(n => ((n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) || (n is RouteFlight_DynamicFP && (n as RouteFlight_DynamicFP).ArrivalAirport.ID == reg.Homebase.ID)) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight).Count() >= 1)
                                                {
                                                    var filteredpos = new List<Flight_DynamicFP>(poss.Where(n => ((n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) || (n is RouteFlight_DynamicFP && (n as RouteFlight_DynamicFP).ArrivalAirport.ID == reg.Homebase.ID)) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight));
                                                    poss.Clear();
                                                    poss.AddRange(filteredpos);
                                                    // The 30% chance and the single-match rule work as
                                                    // in the away case above, with the same 5-minute
                                                    // turnaround.
                                                    if (r.NextDouble() < 0.3)
                                                    {
                                                        if (poss.Where(n => (n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight).Count() == 1)
                                                        {
                                                            filtered = poss.Where(n => (n is AirportFlight_DynamicFP && (n as AirportFlight_DynamicFP).Airport.ID == reg.Homebase.ID) && n.Flighttype == ALRAZO_FLIGHTTYPE.RevenueFlight).Single();
                                                            providedSpecial = true; //Skip Refuelling
                                                            special = 5;  //Turnaround time of ground handling
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // An empty list ends the day. The break leaves the loop at
                                        // once, and continueSched is cleared as well.
                                        if (poss.Count() == 0)
                                        {
                                            continueSched = false;
                                            break;
                                        }

                                        if (filtered == null)
                                        {
                                            // Without a preset choice, every remaining candidate
                                            // is equally likely.
                                            filtered = poss[r.Next(poss.Count)];
                                        }
                                       
                                        // A null reg.Flightnumber also passes this test, but it
                                        // then leaves the candidate's number null. The number is
                                        // written onto the shared candidate object, so later picks
                                        // of the same candidate already carry it.
                                        if (reg.Flightnumber != "" && filtered.Flightnumber == null)
                                        {
                                            filtered.Flightnumber = reg.Flightnumber;
                                        }

                                        LANVORARouteFile aigf = null;
                                        Route_LANVORA route_ni = null;

                                        // A POI flight is a VFR out-and-back trip: it departs the
                                        // current airport, passes the point at its overfly
                                        // altitude, and returns. currApt stays depApt, so the
                                        // aircraft does not move.
                                        if (filtered is POIFlight_DynamicFP)
                                        {
                                            Airport apt = depApt;
                                            aigf = new LANVORARouteFile() {  FlightRule = "VFR"};
                                            var poiApt = (filtered as POIFlight_DynamicFP).POI;
                                            aigf.CruiseAlt = poiApt.OverflyAltitude;
                                            aigf.Waypoints.Add(new LANVORARoute_Waypoint() { ID = depApt.ID, Latitude = depApt.Location.getLAT(), Longitude = depApt.Location.getLON(), Altitude = Convert.ToInt32(depApt.Location.getELEV()), WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.FLYBY} });
                                            aigf.Waypoints.Add(new LANVORARoute_Waypoint() { ID = poiApt.ID, Latitude = poiApt.Latitude, Longitude = poiApt.Longitude, Altitude = poiApt.OverflyAltitude, WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.FLYBY } });
                                            // apt is depApt here, so mixing the two in the
                                            // coordinates gives the same point.
                                            aigf.Waypoints.Add(new LANVORARoute_Waypoint() { ID = apt.ID, Latitude = depApt.Location.getLAT(), Longitude = apt.Location.getLON(), Altitude = Convert.ToInt32(apt.Location.getELEV()), WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.FLYBY } });
                                            currApt = apt;
                                        } else if (filtered is AirportFlight_DynamicFP) { 
                                            Airport apt = (filtered as AirportFlight_DynamicFP).Airport;
                                            // A direct VFR airport flight cruises at 1500 to 7000
                                            // in steps of 100, because r.Next(15, 71) gives 15 to
                                            // 70.
                                            aigf = new LANVORARouteFile() {   FlightRule = "VFR" , CruiseAlt = r.Next(15, 71) * 100 };
                                            aigf.Waypoints.Add(new LANVORARoute_Waypoint() { ID = depApt.ID, Latitude = depApt.Location.getLAT(), Longitude = depApt.Location.getLON(), Altitude = Convert.ToInt32(depApt.Location.getELEV()), WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.FLYBY } });
                                            aigf.Waypoints.Add(new LANVORARoute_Waypoint() { ID = apt.ID, Latitude = apt.Location.getLAT(), Longitude = apt.Location.getLON(), Altitude = Convert.ToInt32(apt.Location.getELEV()), WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.FLYBY } });
                                            currApt = apt;
                                        } 
                                        else if (filtered is RouteFlight_DynamicFP)
                                        {
                                            // A route flight uses the candidate's own route
                                            // object. Later legs of the same candidate share that
                                            // object.
                                            aigf = (filtered as RouteFlight_DynamicFP).LANVORARoute;
                                            currApt = (filtered as RouteFlight_DynamicFP).ArrivalAirport;
                                        }

                                        // This is set before the leg is accepted. If the leg is
                                        // rejected, the else branch below sets it back from
                                        // depApt.
                                        if (currApt != reg.Homebase)
                                        {
                                            sendHome = false;
                                        }
                                        else
                                        {
                                            sendHome = true;
                                        }

                                        ALRAZO_FLIGHTTYPE pkg_type = filtered.Flighttype;

                                        //Calculate Duration
                                        route_ni = new Route_LANVORA(aigf);
                                        // Duration in minutes is distance / 150 × 60, cut to an
                                        // integer. For example, a distance of 75 gives 30 minutes.
                                        int flightDuration = (int)((route_ni).getDistance() / 150f * 60f);

                                        // When the variation's aviation entry is present, its
                                        // Speed replaces the fixed 150 in the same formula.
                                        if (variation.DBEntry?.AviationDBEntry != null)
                                        {
                                            flightDuration = (int)((route_ni).getDistance() / variation.DBEntry.AviationDBEntry.Speed * 60f);
                                        }

                                        // GroundHandling Time
                                        flightDuration = flightDuration + 5;
                                        // The default of midnight of the day is replaced in both
                                        // branches below.
                                        int stdt = dayStart;

                                        double probabilityT = 0;

                                        System.Threading.Thread.Sleep(2);

                                        // This one draw picks both the time band and the position
                                        // inside it. Each band covers the share of draws from m_0
                                        // up to sp.
                                        double ppt = r.NextDouble();
                                        double endt = 0, startt = 0, m = 0, sp = 0.02, b_d = 0, m_0 = 0;

                                        // The special gap is counted from lastFinishedLeg, which
                                        // has already been wrapped by Mod against 10080.
                                        if(providedSpecial)
                                        {
                                            stdt = lastFinishedLeg + special;
                                            providedSpecial = false;
                                        }
                                        else
                                        {
                                            if (pkg_type == ALRAZO_FLIGHTTYPE.RevenueFlight)
                                            {
                                                // Revenue flights leave 10% of the time between 6
                                                // and 8, 35% between 8 and 12, 5% between 12 and 14,
                                                // 35% between 14 and 18, and 15% between 18 and 22.
                                                if (ppt < 0.1)
                                                {
                                                    startt = 6;
                                                    endt = 8;
                                                    m_0 = 0;
                                                    sp = 0.1;
                                                }
                                                else if (ppt < 0.45)
                                                {
                                                    startt = 8;
                                                    endt = 12;
                                                    m_0 = 0.1;
                                                    sp = 0.45;
                                                }
                                                else if (ppt < 0.5) 
                                                {
                                                    startt = 12;
                                                    endt = 14;
                                                    m_0 = 0.45;
                                                    sp = 0.5;
                                                }
                                                else if (ppt < 0.85)
                                                {
                                                    startt = 14;
                                                    endt = 18;
                                                    m_0 = 0.5;
                                                    sp = 0.85;
                                                }
                                                else
                                                {
                                                    startt = 18;
                                                    endt = 22;
                                                    m_0 = 0.85;
                                                    sp = 1;
                                                }
                                            }
                                            else if (pkg_type == ALRAZO_FLIGHTTYPE.OtherFlight || pkg_type == ALRAZO_FLIGHTTYPE.ReliefFlight) {
                                                // On days 0 to 4, non-revenue and relief flights
                                                // leave 2% of the time between 0 and 6, 6% between 6
                                                // and 8, 25% between 8 and 12, 15% between 12 and
                                                // 14, 50% between 14 and 18, and 2% after 18.
                                                if (day < 5)
                                                {
                                                    if (ppt < 0.02)
                                                    {
                                                        startt = 0;
                                                        endt = 6;
                                                        m_0 = 0;
                                                        sp = 0.02;
                                                    }
                                                    else if (ppt < 0.08)
                                                    {
                                                        startt = 6;
                                                        endt = 8;
                                                        m_0 = 0.02;
                                                        sp = 0.08;
                                                    }
                                                    else if (ppt < 0.33)
                                                    {
                                                        startt = 8;
                                                        endt = 12;
                                                        m_0 = 0.08;
                                                        sp = 0.33;
                                                    }
                                                    else if (ppt < 0.48)
                                                    {
                                                        startt = 12;
                                                        endt = 14;
                                                        m_0 = 0.33;
                                                        sp = 0.48;
                                                    }
                                                    else if (ppt < 0.98)
                                                    {
                                                        startt = 14;
                                                        endt = 18;
                                                        m_0 = 0.48;
                                                        sp = 0.98;
                                                    }
                                                    else
                                                    {
                                                        startt = 18;
                                                        endt = 23.99;
                                                        m_0 = 0.98;
                                                        sp = 1.0;
                                                    }
                                                }
                                                else
                                                {
                                                    // On days 5 and 6, these shares become 2%, 10%, 35%,
                                                    // 16%, 35% and 2% over the same bands.
                                                    if (ppt < 0.02)
                                                    {
                                                        startt = 0;
                                                        endt = 6;
                                                        m_0 = 0;
                                                        sp = 0.02;
                                                    }
                                                    else if (ppt < 0.12)
                                                    {
                                                        startt = 6;
                                                        endt = 8;
                                                        m_0 = 0.02;
                                                        sp = 0.12;
                                                    }
                                                    else if (ppt < 0.47)
                                                    {
                                                        startt = 8;
                                                        endt = 12;
                                                        m_0 = 0.12;
                                                        sp = 0.47;
                                                    }
                                                    else if (ppt < 0.63)
                                                    {
                                                        startt = 12;
                                                        endt = 14;
                                                        m_0 = 0.47;
                                                        sp = 0.63;
                                                    }
                                                    else if (ppt < 0.98)
                                                    {
                                                        startt = 14;
                                                        endt = 18;
                                                        m_0 = 0.63;
                                                        sp = 0.98;
                                                    }
                                                    else
                                                    {
                                                        startt = 18;
                                                        endt = 23.99;
                                                        m_0 = 0.98;
                                                        sp = 1.0;
                                                    }
                                                }
                                            }
                                            else if (pkg_type == ALRAZO_FLIGHTTYPE.ColdReliefFlight || pkg_type == ALRAZO_FLIGHTTYPE.ColdOtherFlight)
                                            {
                                                // Cold relief and cold other flights use the same
                                                // weights as non-revenue flights on days 0 to 4.
                                                if (day < 5)
                                                {
                                                    if (ppt < 0.02)
                                                    {
                                                        startt = 0;
                                                        endt = 6;
                                                        m_0 = 0;
                                                        sp = 0.02;
                                                    }
                                                    else if (ppt < 0.08)
                                                    {
                                                        startt = 6;
                                                        endt = 8;
                                                        m_0 = 0.02;
                                                        sp = 0.08;
                                                    }
                                                    else if (ppt < 0.33)
                                                    {
                                                        startt = 8;
                                                        endt = 12;
                                                        m_0 = 0.08;
                                                        sp = 0.33;
                                                    }
                                                    else if (ppt < 0.48)
                                                    {
                                                        startt = 12;
                                                        endt = 14;
                                                        m_0 = 0.33;
                                                        sp = 0.48;
                                                    }
                                                    else if (ppt < 0.98)
                                                    {
                                                        startt = 14;
                                                        endt = 18;
                                                        m_0 = 0.48;
                                                        sp = 0.98;
                                                    }
                                                    else
                                                    {
                                                        startt = 18;
                                                        endt = 23.99;
                                                        m_0 = 0.98;
                                                        sp = 1.0;
                                                    }
                                                }
                                                else
                                                {
                                                    // On days 5 and 6, cold flights leave 2% of the time
                                                    // between 0 and 6, 45% between 6 and 12, 6% between
                                                    // 12 and 13, 45% between 13 and 20, and 2% after 20.
                                                    if (ppt < 0.02)
                                                    {
                                                        startt = 0;
                                                        endt = 6;
                                                        m_0 = 0;
                                                        sp = 0.02;
                                                    }
                                                    else if (ppt < 0.47)
                                                    {
                                                        startt = 6;
                                                        endt = 12;
                                                        m_0 = 0.02;
                                                        sp = 0.47;
                                                    }
                                                    else if (ppt < 0.53)
                                                    {
                                                        startt = 12;
                                                        endt = 13;
                                                        m_0 = 0.47;
                                                        sp = 0.53;
                                                    }
                                                    else if (ppt < 0.98)
                                                    {
                                                        startt = 13;
                                                        endt = 20;
                                                        m_0 = 0.53;
                                                        sp = 0.98;
                                                    }
                                                    else
                                                    {
                                                        startt = 20;
                                                        endt = 23.99;
                                                        m_0 = 0.98;
                                                        sp = 1.0;
                                                    }
                                                }
                                            }

                                            // A straight line maps draws in the band's share (m_0
                                            // to sp) onto its hours (startt to endt). For example,
                                            // a revenue draw of 0.3 falls in 0.1–0.45 → 8–12,
                                            // giving m = 4 / 0.35 ≈ 11.43. Any other flight type
                                            // keeps startt and endt at 0 with sp at 0.02, so m is
                                            // 0 and the departure falls at midnight of the day.
                                            m = (endt - startt) / (sp - m_0);
                                            // Continuing the example, b_d = 12 − 11.43 × 0.45 ≈
                                            // 6.86. The line then passes through (m_0, startt) and
                                            // (sp, endt).
                                            b_d = endt - m * sp;
                                            // Continuing the example, 11.43 × 0.3 + 6.86 ≈ 10.29
                                            // hours.
                                            probabilityT = (m * ppt) + b_d;

                                            // The whole hours become hod and the fraction becomes
                                            // minutes. For 10.29 this gives hod = 10 and hh = 17,
                                            // so the departure is 10:17, and stdt = dayStart +
                                            // 617.
                                            int hod = (int)Math.Floor(probabilityT); int hh = (int)(60 * (probabilityT - hod));
                                            stdt = dayStart + (hod * 60 + hh);
                                        }

                                        // offLUTC is the minute shift applied to the drawn time
                                        // before it is stored on the leg.
                                        double offLUTC = 0;

                                        if (depApt.DBEntry != null)
                                        {
                                            // When the airport has a database entry, its
                                            // ZuluOffset is divided by 60 and negated.
                                            offLUTC = depApt.DBEntry.ZuluOffset / 60 * -1;
                                        }
                                        else
                                        {
                                            // Without an entry, the longitude is rounded and gives
                                            // 4 minutes per degree, negated. For example, 8.6
                                            // rounds to 9, and −9 / 15 × 60 = −36 minutes.
                                            offLUTC = Math.Round(depApt.Location.getLON()) * -1 / 15 * 60;
                                        }

                                        //Local Time of departure
                                        int OriginalSTD = (int)Utilities.General.Math.Mod(stdt + offLUTC, 10080d);
                                        // The arrival time is the shifted departure plus the
                                        // duration, again reduced by Mod against 10080 so it stays
                                        // within the week.
                                        int STA = Utilities.General.Math.Mod(OriginalSTD + flightDuration, 10080);
                                        

                                        // The unshifted departure must come after the previous
                                        // leg's end. This keeps one aircraft's legs from
                                        // overlapping within the day.
                                        if (stdt > lastFinishedLeg)
                                        {
                                            flight = filtered;
                                            // The Leg is created with reg_ni and the drawn route.
                                            // Both of its times are placed on the 10080-minute
                                            // weekly clock.
                                            var leg = new Leg(reg_ni) { STD = new FSTime(OriginalSTD, 10080 ), STA = new FSTime(STA, 10080 ) , LANVORARoute = aigf };

                                            leg.DepartureAirport = depApt;
                                            leg.ArrivalAirport = currApt;

                                            // The ICAO airline callsign stays unless the candidate
                                            // carries its own flight number.
                                            leg.CallsignType = CALLSIGN_TYPE.ICAO_AIRLINE;
                                            
                                            // A candidate's own number becomes the alphanumeric
                                            // flight number, and the callsign type is cleared. If
                                            // the number does not parse as an integer, the catch
                                            // leaves the numeric Flightnumber unset.
                                            if (filtered.Flightnumber != "" && filtered.Flightnumber != null)
                                            {
                                                leg.Flightnumber_AlphaNumeric = filtered.Flightnumber;
                                                try
                                                {
                                                    leg.Flightnumber = int.Parse(filtered.Flightnumber).ToString();
                                                } catch { }

                                                leg.CallsignType = CALLSIGN_TYPE.NULL;
                                            }
                                                
                                            // The next leg must start after this value. It is also
                                            // compared to 1260 below to detect a late finish.
                                            lastFinishedLeg = Utilities.General.Math.Mod(stdt + flightDuration, 10080);
                                            // The aircraft now sits at the arrival airport, which
                                            // becomes the departure point for the next pick.
                                            depApt = currApt;

                                            // A leg whose arrival falls on a different day than
                                            // its departure ends this day's scheduling.
                                            if (leg.STD.Day != leg.STA.Day)
                                            {
                                                continueSched = false;
                                            }

                                            // The previous leg is read at Count − 2, one before
                                            // the end of the list. This linking therefore treats
                                            // the new leg as already present in reg_ni.Flights.
                                            if (reg_ni.Flights.Count > 1)
                                            {
                                                Leg previous = reg_ni.Flights[reg_ni.Flights.Count - 2];
                                                leg.Flight_Prevoius = previous;
                                                previous.Flight_Following = leg;
                                            }

                                            // Only the generated VFR routes are raised and renamed
                                            // here. Route flights keep their shared route as it
                                            // is.
                                            if(filtered is POIFlight_DynamicFP || filtered is AirportFlight_DynamicFP) {
                                                List<Databases.Airports.Location> sectorcross = new List<Databases.Airports.Location>();

                                                sectorcross.AddRange(Sector.BuildSectorCrossingPoints(leg, 0));
                                                
                                                int maxAlt = 0;

                                                // The highest MSA is taken over the departure
                                                // airport, the arrival airport, and every sector
                                                // crossing point of the leg.
                                                maxAlt = Math.Max(TrafficFile.CalculateMSA(leg.DepartureAirport.Location.getLAT(), leg.DepartureAirport.Location.getLON()), TrafficFile.CalculateMSA(leg.ArrivalAirport.Location.getLAT(), leg.ArrivalAirport.Location.getLON()));

                                                foreach (var crossing in sectorcross)
                                                {
                                                    maxAlt = Math.Max(maxAlt, TrafficFile.CalculateMSA(crossing.Latitude, crossing.Longitude));
                                                }

                                                // MSA is in hundreds, so an MSA of 45 beats a cruise
                                                // of 3000. In that case FlightLevel becomes 45,
                                                // cruise becomes 4500, and every waypoint except the
                                                // first and last is raised to 4500.
                                                if (maxAlt * 100 > leg.LANVORARoute.CruiseAlt)
                                                {
                                                    leg.FlightLevel = maxAlt;
                                                    maxAlt = maxAlt * 100;
                                                    leg.LANVORARoute.CruiseAlt = maxAlt;
                                                    for(int s = 1; s < leg.LANVORARoute.Waypoints.Count - 1; s++)
                                                        leg.LANVORARoute.Waypoints[s].Altitude = maxAlt;
                                                }

                                                // Named as the rebuilt routes are, so each leg's plan file is its own.
                                                leg.LANVORARoute.Name = "QUAVELIN_" + leg.DepartureAirport.ID + "-" + leg.ArrivalAirport.ID + "_" + leg.LANVORARoute.FlightRule + "_FL" + (leg.LANVORARoute.CruiseAlt / 100).ToString();
                                            }

                                            // A leg ending after minute 1260 of a day, which is
                                            // 21:00, closes the day 90% of the time.
                                            if ((lastFinishedLeg % 1440 > 1260) && r.NextDouble() < 0.9)
                                            {
                                                continueSched = false;
                                            }
                                        }
                                        else
                                        {
                                            // This counts rejected candidates. The 11th rejection
                                            // ends the day, which bounds the loop when no later
                                            // departure is drawn. The aircraft stays where it is.
                                            offset++;
                                            // The aircraft did not move, so sendHome is set again
                                            // from where it actually is. This undoes the value set
                                            // from the rejected candidate.
                                            sendHome = depApt == reg.Homebase;
                                            if (offset > 10)
                                            {
                                                continueSched = false;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure while building one leg is printed, and the
                                        // loop tries again with new draws; it counts as a rejected
                                        // candidate, so a leg that always fails ends the day.
                                        Console.WriteLine(ex.ToString());
                                        if (++offset > 10)
                                        {
                                            continueSched = false;
                                        }
                                    }
                                }
                            }

                            // Linking the last leg to the first closes the weekly rotation. A
                            // registration with a single leg points to itself, and one with no
                            // legs is left unlinked.
                            if (reg_ni.Flights.Count > 0)
                            {
                                reg_ni.Flights.Last().Flight_Following = reg_ni.Flights.First();
                                reg_ni.Flights.First().Flight_Prevoius = reg_ni.Flights.Last();
                            }
                        }
                    }

                   
                    package.Flightplan = flightplan;
                }

                /*Create Sectors*/
                if (!Settings.Default.QUAVELIN_NAVIGATION_UPDATEONSTARTUP)
                {
                    // Sector crossings are built here only when navigation is not updated on
                    // startup. Both the generated plan and a loaded plan of another type pass
                    // through this step.
                    foreach (Variation variation in package.Flightplan.Schedule.Variations.Where(n => !((AircraftVariation)n).Title.Contains("NO PAINT") && !((AircraftVariation)n).Title.Contains("NO MODEL")))
                    {
                        foreach (Registration reg in variation.Registrations)
                        {
                            // The cast to Leg throws on any other flight type and would end the
                            // whole load.
                            foreach (Leg leg in reg.Flights.Cast<Leg>())
                            {
                                (package.Flightplan as Flightplan_Installed).Schedule.SectorCrossings.AddRange(Sector.BuildSectorCrossings(leg));
                                // The Route is cleared only after BuildSectorCrossings has used
                                // the leg.
                                leg.Route = null;
                            }
                        }
                    }
                }
                
                /*Add Package*/ 
                context.owner.ALRAZOPacks.Add(package);

                // The progress bar belongs to the UI, so the increment runs through its
                // Dispatcher. This is reached only when the load succeeded.
                context.owner.StartUpScreen.Dispatcher.Invoke(() => { context.owner.StartUpScreen.startupProgressBar.Value += context.step; });
            }
            catch (Exception ex)
            {
                // The file path is logged first, then the message and the stack trace, as three
                // separate entries.
                TrafficControllerLogger.logStackTrace(@file);
                TrafficControllerLogger.logStackTrace(ex.Message);
                TrafficControllerLogger.logStackTrace(ex.StackTrace);
            }
        }
    }
}
