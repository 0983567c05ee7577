/*
 * Rebuilds the generated routes of one traffic pack's flights and writes the pack back to disk.
 * UpdateRouteFiles walks every leg in the schedule's active variations and picks the legs whose
 * route title and navigation data call for a new route. For each such leg it either reuses a route
 * already built earlier in the same call, or asks NavigationData for a waypoint path, passing it
 * the closed FIRs of the pack's country. New routes are kept in a local list, so legs with the
 * same endpoints, rule and path share one route whose altitude band widens to cover them. If any
 * leg qualified and the pack is not of the FLIGHTPHASE type, the flight plan is exported to ALRAZO
 * form and saved over the pack's file. Finally a completion handler on the background worker
 * advances a progress bar.
 */
using GaltaRa.Common;
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.Flightplans;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.TrafficController.Classes;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.Utilities.General;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GaltaRa.TrafficController.Controller
{
    internal partial class TCController
    {
        /// <summary>
        /// Runs the whole scan for one pack. navDBcycle and navDBAirspaceDB are handed to
        /// routeUpdateRequired along with each leg's stored values, and are stamped on every route
        /// created here. step is how much the progress bar grows when bgWorker completes, and
        /// OnStartup picks which window's dispatcher applies it.
        /// </summary>
        private void UpdateRouteFiles(ALRAZOPack pack, BackgroundWorker bgWorker, string navDBcycle, string navDBAirspaceDB, double step, ProgressBar progressBar, bool OnStartup)
        {
            string country;
            try
            {
                // Both casts throw when the flight plan is not an installed plan with a local
                // LANVORA database entry, and the country then falls back to an empty string.
                country = ((LANVORAFlightplanDatabaseLocalEntry)((Flightplan_Installed)pack.Flightplan).DBEntry).Country;
            }
            catch
            {
                country = "";
            }
            // Fetched once per call and handed to every GetPathForLeg call below.
            List<NAV_FIR> allClosedFR = NavigationData.GetGlobalClosedFIR(country);
            // Set as soon as any leg qualifies, even if no route ends up being built for it, and
            // it gates the export and save after the loops.
            bool reload = false;

            // Holds only the routes created during this call; it starts empty for each pack, so
            // reuse never crosses packs.
            List<LANVORARouteFile> files = new List<LANVORARouteFile>();

            // Inactive variations are skipped entirely, so their legs keep their current routes.
            foreach (Variation variation in pack.Flightplan.Schedule.Variations.Where(x => x.IsActive()))
            {
                foreach (Registration registration in variation.Registrations)
                {
                    // Cast<Leg> throws InvalidCastException for any flight that is not a Leg,
                    // outside every try block. The condition below also reads leg.LANVORARoute for
                    // IFR legs before any try, so those legs need a route object already.
                    foreach (Leg leg in registration.Flights.Cast<Leg>())
                    {
                        // Because && binds tighter than ||, quavelin routes qualify only when IFR and
                        // built against another cycle or airspace database, while alrazo_direct and
                        // lanvora_ routes always qualify.
                        if (leg.FlightRule == FLIGHT_RULE.IFR && routeUpdateRequired(leg.LANVORARoute.AIRACCycle, leg.LANVORARoute.LANVORA_FIR_DB, navDBcycle, navDBAirspaceDB) && leg.LANVORARouteTitle.ToLower().StartsWith("quavelin") || (leg.LANVORARouteTitle.ToLower().StartsWith("alrazo_direct") || leg.LANVORARouteTitle.ToLower().StartsWith("lanvora_")))
                        {
                            reload = true;

                            try
                            {
                                //Try to find a close one in memory. If there is one we will use it.
                                Route_LANVORA routeFile = null;

                                try
                                {
                                    // Looks for a route built earlier in this call with the same
                                    // departure, arrival and flight rule, and an altitude band
                                    // that contains the leg's cruise altitude. For example, FL240
                                    // gives 24000, which fits a band of 20000 to 30000. First
                                    // throws when nothing matches, and the empty catch then leaves
                                    // the leg's route unchanged.
                                    LANVORARouteFile closeFile = files.Where(n => n.Waypoints[0].ID == leg.DepartureAirport.ID &&
                                                                    (n.Waypoints[n.Waypoints.Count - 1].ID == leg.ArrivalAirport.ID) &&
                                                                    (n.Altitude_Max >= leg.FlightLevel * 100) &&
                                                                    (n.Altitude_Min <= leg.FlightLevel * 100)
                                                                && n.Waypoints.Count >= 2
                                                                && n.FlightRule == leg.FlightRule.ToString()).First();
                                    leg.LANVORARoute = closeFile;
                                }
                                catch
                                {

                                }

                                if (routeFile == null)
                                {
                                    try
                                    {
                                        // Legs that start and end at the same airport get no
                                        // generated route and keep whatever route they already
                                        // have.
                                        if (leg.DepartureAirport.ID == leg.ArrivalAirport.ID)
                                        {
                                            //SKip because no need to route this with GPS
                                            continue;
                                        }

                                        // Invoking an empty delegate at Background priority blocks
                                        // until the UI dispatcher has worked through its queued
                                        // higher-priority work, which lets the UI repaint between
                                        // path searches in a long scan.
                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

                                        // Any failure while finding or building the path is
                                        // swallowed, and the leg keeps its previous route.
                                        try
                                        {
                                            List<NAV_WAYPOINT> routepoints = NavigationData.GetPathForLeg(leg, false, allClosedFR, true, 0);

                                            bool exists = false;

                                            // Compares the new path with every earlier route that
                                            // has the same endpoints and rule, whatever its
                                            // altitude band. All matching routes get widened, and
                                            // the leg ends up on the last one that matched.
                                            foreach (LANVORARouteFile file in files.Where(n => n.Waypoints[0].ID == leg.DepartureAirport.ID &&
                                                                    n.Waypoints[n.Waypoints.Count - 1].ID == leg.ArrivalAirport.ID &&
                                                                    n.FlightRule == leg.FlightRule.ToString()))
                                            {
                                                bool isEqual = false;

                                                // Paths of different length never match. The first
                                                // waypoint seeds isEqual, and the loop stops at the
                                                // first code that differs, so a match needs every
                                                // code to equal the waypoint ID at the same index.
                                                if (routepoints.Count == file.Waypoints.Count)
                                                {
                                                    if (routepoints[0].Code == file.Waypoints[0].ID)
                                                    {
                                                        isEqual = true;
                                                    }

                                                    for (int i = 1; isEqual && i < routepoints.Count; i++)
                                                    {
                                                        if (routepoints[i].Code == file.Waypoints[i].ID)
                                                        {
                                                            isEqual = true;
                                                        }
                                                        else
                                                        {
                                                            isEqual = false;
                                                        }
                                                    }
                                                }

                                                if (isEqual)
                                                {
                                                    int flightLevel = leg.FlightLevel * 100;

                                                    // Widens the shared route's band to include this
                                                    // leg. For example, a 20000 to 30000 band met by
                                                    // FL350 becomes 20000 to 35000, so a later leg at
                                                    // that level is caught by the quicker lookup above.
                                                    if (file.Altitude_Min > flightLevel)
                                                    {
                                                        file.Altitude_Min = flightLevel;
                                                    }

                                                    if (file.Altitude_Max < flightLevel)
                                                    {
                                                        file.Altitude_Max = flightLevel;
                                                    }

                                                    exists = true;

                                                    leg.LANVORARoute = file;
                                                }
                                            }

                                            // A path with fewer than two points is not stored, and
                                            // the leg keeps whatever route it had, possibly one
                                            // chosen by the lookup above.
                                            if (routepoints.Count < 2)
                                            {
                                                continue;
                                            }

                                            // The leg is already served by an existing route, so
                                            // no duplicate is created.
                                            if (exists)
                                            {
                                                continue;
                                            }

                                            // A new route starts with a band of exactly the leg's
                                            // cruise altitude, and later legs on the same path
                                            // widen it.
                                            LANVORARouteFile file_new = new LANVORARouteFile()
                                            {
                                                Altitude_Max = leg.FlightLevel * 100,
                                                Altitude_Min = leg.FlightLevel * 100,
                                                CruiseAlt = leg.FlightLevel * 100,
                                            };

                                            file_new.FlightRule = leg.FlightRule.ToString();

                                            // Stamping the current cycle and airspace database
                                            // here gives routeUpdateRequired these values to
                                            // compare against on a later run.
                                            file_new.AIRACCycle = navDBcycle;
                                            file_new.LANVORA_FIR_DB = navDBAirspaceDB;

                                            foreach (NAV_WAYPOINT wp in routepoints)
                                            {
                                                // Every waypoint is a plain passing point at cruise
                                                // altitude, unless the path limits it to something
                                                // lower.
                                                LANVORARoute_Waypoint waypoint = new LANVORARoute_Waypoint()
                                                {
                                                    ID = wp.Code,
                                                    Latitude = wp.Latitude,
                                                    Longitude = wp.Longitude,
                                                    WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.Passing },
                                                    Altitude = leg.FlightLevel * 100
                                                };

                                                // A zero first entry in maxAltatWaypoint means there
                                                // is no limit here. Otherwise the lower of the two
                                                // values is used: a limit of 24000 on a FL350 leg
                                                // gives 24000, while a limit of 41000 keeps 35000.
                                                if (wp.maxAltatWaypoint[0] != 0)
                                                {
                                                    if (wp.maxAltatWaypoint[0] < leg.FlightLevel * 100) //If the flightlevel lower that the max alt of this airway point
                                                    {
                                                        waypoint.Altitude = wp.maxAltatWaypoint[0];
                                                    }
                                                }

                                                file_new.Waypoints.Add(waypoint);
                                            }

                                            // Builds QUAVELIN_, the departure ID, a hyphen, the
                                            // arrival ID, the rule and FL plus CruiseAlt divided
                                            // by 100, so a cruise altitude of 35000 on an IFR leg
                                            // ends in _IFR_FL350.
                                            file_new.Name = "QUAVELIN_" + leg.DepartureAirport.ID + "-" + leg.ArrivalAirport.ID + "_" + file_new.FlightRule + "_FL" + (file_new.CruiseAlt / 100).ToString();

                                            // Added to the shared list so that later legs on the
                                            // same path reuse it instead of getting a duplicate.
                                            files.Add(file_new);
                                            leg.LANVORARoute = file_new;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    catch (Exception)
                                    {
                                    }

                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            // A dynamic pack's file keeps its candidate flights; its generated week is not saved.
            if (reload && pack.Flightplan.FPType != FlighplanType.FLIGHTPHASE)
            {
                // Stays null when the export throws, which skips the save below and leaves the old
                // file on disk.
                ALRAZOSource flight = null;

                try
                {
                    flight = FlightplanExporter.ExportToALRAZO(pack.Flightplan);
                }
                catch (Exception)
                {
                    // The null-conditional casts keep this log line from throwing when the plan or
                    // its entry is not of the local LANVORA type; the file name then appears
                    // empty.
                    Log.Warning("Export aborted due export of flight " + ((pack.Flightplan as Flightplan_Installed)?.DBEntry as LANVORAFlightplanDatabaseLocalEntry)?.Filename + ". Probably invalid FlightLevel, check SmartEditor logger.");
                }

                if (flight != null)
                {
                    // The existing pack file is deleted before Save writes under the same name in
                    // the pack directory. The second path given to Save is in the entry assembly's
                    // directory and is named after the pack file with .zip removed.
                    File.Delete(Path.Combine(pack.Directory, ((LANVORAFlightplanDatabaseLocalEntry)pack.DBEntry).Filename));
                    flight.Save(Path.Combine(pack.Directory, ((LANVORAFlightplanDatabaseLocalEntry)pack.DBEntry).Filename), Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), ((LANVORAFlightplanDatabaseLocalEntry)pack.DBEntry).Filename.Replace(".zip", "")));
                }
            }

            if (OnStartup)
            {
                // Each call adds one more handler, so when several packs share one worker, the bar
                // grows by step per pack as the worker completes. The increment goes through the
                // start-up screen's dispatcher, because WPF controls may only be changed on their
                // own thread.
                bgWorker.RunWorkerCompleted += ((s, args) =>
                {
                    StartUpScreen.Dispatcher.Invoke((Action)delegate
                    {
                        progressBar.Value += (step);
                    });
                });
            }
            else
            {
                // Applies the same increment outside start-up, going through the main window's
                // dispatcher instead.
                bgWorker.RunWorkerCompleted += ((s, args) =>
               {
                   MainWindow.Dispatcher.Invoke((Action)delegate
                   {
                       progressBar.Value += (step);
                   });
               });
            }
        }
    }
}
