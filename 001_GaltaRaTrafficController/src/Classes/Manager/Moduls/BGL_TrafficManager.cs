/*
 * Manages AI traffic that comes from BGL packs. It registers each pack's sector crossings in the
 * traffic manager's sector grid, and injects aircraft that should already be mid-flight by turning
 * the sim time within the aircraft's rotation into a position along the leg. On each airplane
 * status check it records actual departure and arrival times, picks the next leg, and sends the
 * simulator a generated PLN flight plan shortly before the scheduled departure. Every flight plan
 * lookup needs exactly one pack in ManagedPacks whose schedule lists the aircraft's registration,
 * so AddNewPack must have run for that pack first.
 */
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.Environment.DateTime;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Routes;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Connector;
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.General;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.Util.Files;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Properties;
using GaltaRa.Utilities.FlightSimulator;
using GaltaRa.Utilities.General;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    class BGL_TrafficManager : Injection_TrafficManager
    {

        /// <summary>
        /// Also subscribes OnSimTimeUpdate to the simulator clock's PropertyChanged events, so
        /// time-driven updates begin once the manager exists.
        /// </summary>
        internal BGL_TrafficManager(TrafficManager trafficManager)
        {
            this.TrafficManager = trafficManager;
            SimConnectController.CurrentSimTime.PropertyChanged += OnSimTimeUpdate;
        }

        internal void AddNewPack(BGLPack pack)
        {
            // A pack and its crossings are added only once.
            if (ManagedPacks.Contains(pack))
            {
                return;
            }
            ManagedPacks.Add(pack);

            // Each crossing is filed in the sector cell given by its LatID and LonID, so that the
            // sector can tell which scheduled flights pass through it.
            foreach (SectorCrossing sectorCrossing in (pack.Flightplan.Schedule as Schedule_Installed).SectorCrossings)
            {
                try
                {
                    Sector crossingSector = TrafficManager.Sectors[sectorCrossing.LatID, sectorCrossing.LonID];

                    // AddCrossing then starts from an empty array instead of null.
                    if (crossingSector.Crossings == null)
                        crossingSector.Crossings = new SectorCrossing[0];

                    crossingSector.AddCrossing(sectorCrossing);
                }
                catch (Exception)
                {
                }
            }
        }
        
        #region MANAGE_INJECTION

           protected override void injectTrafficInFlight(Objects.Aviation.QUAVELIN_AISimObject_Aviation aiaircraft, Leg currentLeg, int timeinRotation)
        {
            // A ClosedAirspaceException from buildRoute flags the aircraft and abandons the
            // injection before SetupCurrentLeg runs.
            if (Settings.Default.QUAVELIN_NAVIGATION_LNM_USE)
            {
                try
                {
                    currentLeg.LANVORARoute = buildRoute(currentLeg);
                }
                catch (ClosedAirspaceException)
                {
                    aiaircraft.BlockedByClosedAirspace = true;
                    return;
                }
            }

            // The leg is set up before the position math, so it is in place even when the aircraft
            // turns out to be still at the gate.
            aiaircraft.SetupCurrentLeg(currentLeg);
            
            // Minutes since STD, wrapped into the rotation. Example: time 600, STD 540, rotation
            // 10080 gives 60. C# % keeps the dividend's sign, so time 30 with STD 10000 gives
            // -9970, and the next line then yields (10080 - 10000 + 30) % 10080 = 110.
            int aircrafttimeinRotation = (timeinRotation - currentLeg.STD.MinutesTotal) % aiaircraft.Registration.Rotation;
            if (aircrafttimeinRotation < 0)
                aircrafttimeinRotation = (aiaircraft.Registration.Rotation - currentLeg.STD.MinutesTotal + timeinRotation) % aiaircraft.Registration.Rotation;

            double flightlego_Minutes_Total = currentLeg.Flighttime_Total_Minutes;
            // The argument is the fraction of the flight time already elapsed; 60 minutes into a
            // 120-minute leg gives 0.5.
            double aircraftposition = currentLeg.Route.PositionInFlightPlan((Convert.ToDouble(aircrafttimeinRotation) / flightlego_Minutes_Total));
            // Formatting and parsing again rounds the position to at most four decimals, using the
            // current culture both ways.
            aircraftposition = Double.Parse(String.Format("{0:0.####}", aircraftposition));

            if (aircraftposition < 0)
                return; //aircraft is standing on gate                

            if (double.IsNaN(aircraftposition))
            {
                //Create on ARRIVAL
                SimConnect.AICreateParkedATCAircraft(aiaircraft.Registration.Variation.Title, aiaircraft.Registration.Registration, currentLeg.ArrivalAirport.ID, RequestIdentifier.INJECTION);
                TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Airport): (" + currentLeg.ArrivalAirport.ID + ")");
                return;
            }

            double flightlego_distance_Total_NM = currentLeg.Route.getDistance();

            // Distance flown, assumed proportional to elapsed time: 800 NM at a fraction of 0.5
            // gives 400 NM.
            var passed = flightlego_distance_Total_NM * ((Convert.ToDouble(aircrafttimeinRotation) / flightlego_Minutes_Total));

            // Flight number stays 0 when Flightnumber is null, non-numeric or outside Int32.
            int flightNumber = 0;
            try
            {
                flightNumber = Int32.Parse(currentLeg.Flightnumber);
            }
            catch { }

            GeoPoint geoPointInFlightPlan;
            // Estimates the position by going the flown distance from the first waypoint on the
            // heading toward the last one, so it follows the direct line and not the route. It is
            // used only to choose the spawn sector below.
            geoPointInFlightPlan = new GeoPoint(currentLeg.Route.Waypoints.First().Location, currentLeg.Route.Waypoints.First().Location.heading(currentLeg.Route.Waypoints.Last().Location), passed);

            // Single() throws when no managed pack, or more than one, lists this registration, and
            // nothing in this method catches that.
            String flightplanPath = PLNGenerator.GeneratePLNFile(currentLeg, ManagedPacks.Where(n => n != null && n.Flightplan != null && n.Flightplan.Schedule != null && n.Flightplan.Schedule.Aircraft != null && n.Flightplan.Schedule.Aircraft.Contains(aiaircraft.Registration)).Single().Directory, this.TrafficManager.TCController.FSType).GetPath();
            if (this.TrafficManager.TCController.FSType == FSType.MSFS2020)
            {
                // On MSFS2020 the workaround plan replaces the path, and the position is
                // recomputed against that plan's own waypoints.
                PLN plnWorkaround = PLNGenerator.GeneratePLNFile_WorkaroundForMSFS(currentLeg, ManagedPacks.Where(n => n != null && n.Flightplan != null && n.Flightplan.Schedule != null && n.Flightplan.Schedule.Aircraft != null && n.Flightplan.Schedule.Aircraft.Contains(aiaircraft.Registration)).Single().Directory, this.TrafficManager.TCController.FSType);
                flightplanPath = plnWorkaround.GetPath();

                Route_LANVORA route = new Route_LANVORA();

                foreach (ATCWaypoint waypoint in plnWorkaround.Waypoints)
                {
                    // Each coordinate string is read as hemisphere letter, degrees before '°',
                    // minutes before the apostrophe, and seconds before the double quote; the
                    // seconds are parsed with invariant culture, so they use a dot decimal.
                    string lonHemisphere = waypoint.WorldPosition.Lon.First().ToString();
                    int lonDegree = Int32.Parse((waypoint.WorldPosition.Lon.Split('°').First()).Substring(1).Trim());
                    int lonMinutes = Int32.Parse(((waypoint.WorldPosition.Lon.Split('°').Last()).Split('\'')).First().Trim());
                    double lonSeconds = double.Parse((waypoint.WorldPosition.Lon.Split('\'').Last()).Replace("\"", "").Trim(), CultureInfo.InvariantCulture);

                    var lon = lonDegree + (lonMinutes / 60.0) + (lonSeconds / 3600);

                    // West is negative. Example: W122° 18' 30" gives -(122 + 18/60 + 30/3600) =
                    // -122.308333.
                    if (lonHemisphere == "W")
                    {
                        lon = (lonDegree * -1) - (lonMinutes / 60.0) -(lonSeconds / 3600);
                    }

                    string latHemisphere = waypoint.WorldPosition.Lat.First().ToString();
                    int latDegree = Int32.Parse((waypoint.WorldPosition.Lat.Split('°').First()).Substring(1).Trim());
                    int latMinutes = Int32.Parse(((waypoint.WorldPosition.Lat.Split('°').Last()).Split('\'')).First().Trim());
                    double latSeconds = double.Parse((waypoint.WorldPosition.Lat.Split('\'').Last()).Replace("\"", "").Trim(), CultureInfo.InvariantCulture);

                    var lat = latDegree + (latMinutes / 60.0) + (latSeconds/ 3600);

                    // South is negative, built the same way as the western longitude above.
                    if (latHemisphere == "S")
                    {
                        lat = (latDegree * -1) - (latMinutes / 60.0) -(latSeconds / 3600);
                    }

                    route.Waypoints.Add(new ATC_WAYPOINT() { Location = new GeoPoint(lat, lon) });
                }

                aircraftposition = route.PositionInFlightPlan((Convert.ToDouble(aircrafttimeinRotation) / flightlego_Minutes_Total));
            }

            Sector spawningSector = TrafficManager.Sectors[Sector.CalculateLatID(geoPointInFlightPlan.getLAT()),Sector.CalculateLonID(geoPointInFlightPlan.getLON())];
            // The aircraft is created only when the estimated point falls in a spawn sector;
            // otherwise nothing is created and Injected keeps its old value.
            if (TrafficManager.SpawnSectors.Contains(spawningSector))
            {
                SimConnect.AICreateEnrouteATCAircraft(aiaircraft.Registration.Variation.Title, aiaircraft.Registration.Registration, flightNumber, flightplanPath, aircraftposition, currentLeg.TNG, RequestIdentifier.INJECTION);
                // Injected holds the wall-clock time, not sim time.
                aiaircraft.Injected = DateTime.Now;

                TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Flight) : " + flightNumber + " - " + currentLeg.DepartureAirport.ID + "-" + currentLeg.ArrivalAirport.ID);
            }
        }

        protected override void checkRegistrationStatusForAirplane(Objects.Aviation.QUAVELIN_AIAirplane aiaircraft)
        {
            try
            {
                if (aiaircraft.AISimObject != null && aiaircraft.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.AIRBORNE)
                {
                    // All comparisons in this branch use minutes within the aircraft's rotation.
                    int timeinRotation = TrafficManager.SimTimeInRotation(aiaircraft.Registration.Rotation);

                    // Back at the gate after a flight: the actual arrival is recorded.
                    if (aiaircraft.ATD != null && aiaircraft.ATA == null)
                    {
                        aiaircraft.ATA = new FSTime(timeinRotation, aiaircraft.Registration.Rotation, aiaircraft.ATD.FSTimeFormat);
                    }

                    // While the current leg's STA still lies ahead of the rotation time and no
                    // arrival is recorded, the aircraft is left alone.
                    if(aiaircraft.CurrentLeg != null && aiaircraft.ATA == null && aiaircraft.CurrentLeg.Leg.STA.MinutesTotal > timeinRotation)
                    {
                        return;
                    }

                    // A next leg is chosen only when none is set, and nothing happens when
                    // GetNextLeg finds none.
                    if (aiaircraft.NextLeg == null)
                    {
                        Leg newLeg = aiaircraft.GetNextLeg(timeinRotation);

                        if (newLeg == null)
                        {
                            return;
                        }

                        if(aiaircraft.ATA != null)
                        {
                            double diff_atacal_ata = Utilities.General.Math.Mod(newLeg.STD.MinutesTotal - aiaircraft.CurrentLeg.Leg.STA.MinutesTotal, aiaircraft.Registration.Rotation);
                            double diff_atacal_stanext = Utilities.General.Math.Mod(newLeg.STD.MinutesTotal - aiaircraft.ATA.MinutesTotal, aiaircraft.Registration.Rotation);
                        }

                        aiaircraft.SetupNextLeg(newLeg);
                    }

                    // The flight plan is sent once the next STD is less than 5 minutes away. With
                    // STD 600, a rotation time of 597 gives 3 and sends the plan, while 590 gives
                    // 10 and waits.
                    if (Utilities.General.Math.Mod(aiaircraft.NextLeg.Leg.STD.MinutesTotal - timeinRotation, aiaircraft.Registration.Rotation) < 5)
                    {
                        SetFlightplanForAircraft(aiaircraft.NextLeg.Leg, aiaircraft);
                    }
                }
                else if (aiaircraft.AISimObject != null && (aiaircraft.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.CLIMBING ||
                         aiaircraft.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.CREATED))
                {
                    // Departure is stamped once, at the first climbing or created check, in the
                    // current leg's STD time format. ATA is cleared so the later airborne check
                    // records a fresh arrival.
                    if (aiaircraft.ATD == null)
                    {
                        int timeinRotation = TrafficManager.SimTimeInRotation(aiaircraft.Registration.Rotation);
                        aiaircraft.ATD = new FSTime(timeinRotation, aiaircraft.Registration.Rotation, aiaircraft.CurrentLeg.Leg.STD.FSTimeFormat);
                        aiaircraft.ATA = null;
                    }
                }
            }
            catch (Exception e)
            {
                TrafficControllerLogger.logStackTrace(e.Message);
                TrafficControllerLogger.logStackTrace(e.StackTrace);
            }
        }

        /// <summary>
        /// Builds the optional LNM route, writes the PLN, hands it to the simulator object, and
        /// only then makes this leg the current one. A failure along the way is logged and leaves
        /// the current leg unchanged.
        /// </summary>
        internal override void SetFlightplanForAircraft(Leg leg, Objects.Aviation.QUAVELIN_AIAirplane aiaircraft)
        {
            if (Settings.Default.QUAVELIN_NAVIGATION_LNM_USE)
            {
                try
                {
                    leg.LANVORARoute = buildRoute(leg);
                }
                catch (ClosedAirspaceException)
                {
                    // A closed airspace flags the aircraft and returns before any flight plan is
                    // sent.
                    aiaircraft.BlockedByClosedAirspace = true;
                    return;
                }
            }

            try
            {
                // Here a failing Single() lookup is caught by the handler below, unlike in
                // injectTrafficInFlight.
                String flightplanPath = PLNGenerator.GeneratePLNFile(leg, ManagedPacks.Where(n => n != null && n.Flightplan != null && n.Flightplan.Schedule != null && n.Flightplan.Schedule.Aircraft != null && n.Flightplan.Schedule.Aircraft.Contains(aiaircraft.Registration)).Single().Directory, this.TrafficManager.TCController.FSType).GetPath();
                if (this.TrafficManager.TCController.FSType == FSType.MSFS2020)
                {
                    flightplanPath = PLNGenerator.GeneratePLNFile_WorkaroundForMSFS(leg, ManagedPacks.Where(n => n != null && n.Flightplan != null && n.Flightplan.Schedule != null && n.Flightplan.Schedule.Aircraft != null && n.Flightplan.Schedule.Aircraft.Contains(aiaircraft.Registration)).Single().Directory, this.TrafficManager.TCController.FSType).GetPath(); 
                }

                SimConnect.AISetAircraftFlightPlan(aiaircraft.AISimObject.ObjectID, flightplanPath, RequestIdentifier.INJECTION_FLIGHTPLAN);

                TrafficControllerLogger.logStackTrace(aiaircraft.Registration.Registration + " - Set flightplan: " + new FileInfo(flightplanPath).Name);
                // The leg becomes current only after AISetAircraftFlightPlan returns without
                // throwing.
                aiaircraft.SetupCurrentLeg(leg);
            }
            catch (Exception e)
            {
                TrafficControllerLogger.logStackTrace(e.Message);
                TrafficControllerLogger.logStackTrace(e.StackTrace);
            }
        }

        protected override void checkRegistrationStatusForHelicopter(Objects.Aviation.QUAVELIN_AIHelicopter aiaircraft)
        {
            // Helicopters cannot go through this manager: any call throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
