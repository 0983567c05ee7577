/*
 * Injects AI airplanes and helicopters into the simulator at the point their schedule says they
 * should have reached, then drives each aircraft through its ground and flight states on later
 * checks. Packs register their sector crossings with the shared sector grid. The in-flight
 * injection works out elapsed minutes in the leg, turns them into a fractional waypoint position,
 * and spawns only inside spawn sectors. The per-aircraft checks record actual departure and
 * arrival times, choose the next leg, and apply late-arrival, weather or random delays. They also
 * hand over PLN flightplans and trigger special waypoint actions such as boom deploy or water
 * drop.
 */
using System;
using System.IO;
using System.Linq;
using GaltaRa.Common;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Aviation.ATC;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.Common.Environment.DateTime;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.TrafficController.Classes.Objects;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.Util;
using System.Runtime.ConstrainedExecution;
using GaltaRa.TrafficController.Classes.Util.Files;
using System.Windows.Controls.Primitives;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.Connector;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Common.Flightplans.ALRAZO;
using System.ServiceModel.Channels;
using GaltaRa.Connector.AITraffic;
using GaltaRa.TrafficController.Classes.Manager;

namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    class ALRAZO_TrafficManager : Injection_TrafficManager
    {

        /// <summary>
        /// Weighted table of delay-reason codes read by preparSimObjectForDeparture. Each entry is
        /// one equally likely outcome of a draw, so a code's chance is its entry count out of
        /// 10000.
        /// </summary>
        int[] delayCauses = new int[10000];
        
        /// <summary>
        /// Initiate a new alrazo traffic manager
        /// </summary>
        /// <param name="trafficManager"></param>
        internal ALRAZO_TrafficManager(TrafficManager trafficManager)
        {
            TrafficManager = trafficManager;

            // OnSimTimeUpdate is subscribed to sim time changes as soon as the manager is built.
            SimConnectController.CurrentSimTime.PropertyChanged += OnSimTimeUpdate;
            // The loops fill every index from 0 to 9999 exactly once. 8898 entries hold 0, 503
            // hold 5, 481 hold 1, 113 hold 9 and 5 hold 7. Moving a bound shifts share between
            // neighbouring codes. The ranges must stay contiguous, because any index left unfilled
            // keeps the int default 0.
            for(int i = 0; i < 8055; i++)
            {
                delayCauses[i] = 0; // NO DELAY
            }
            for (int i = 8055; i < 8536; i++)
            {
                delayCauses[i] = 1; // AIRLINE OPERATIONS
            }
            for (int i = 8536; i < 8649; i++)
            {
                delayCauses[i] = 9; // AIRPORT OPERATIONS
            }
            for (int i = 8649; i < 9152; i++)
            {
                delayCauses[i] = 5; // RUNWAYS
            }
            for (int i = 9152; i < 9157; i++)
            {
                delayCauses[i] = 7; // WEATHER
            }
            for (int i = 9157; i < 9426; i++)
            {
                delayCauses[i] = 0; // NO DELAY
            }
            for (int i = 9426; i < 9980; i++)
            {
                delayCauses[i] = 0; // NO DELAY
            }
            for (int i = 9980; i < 10000; i++)
            {
                delayCauses[i] = 0; // NO DELAY
            }
            // Shuffles the table by sorting on random keys. Draws pick a uniform random index
            // anyway, so the shuffle leaves each code's probability unchanged.
            delayCauses = delayCauses.OrderBy(c => random.Next()).ToArray();
        }

        /// <summary>
        /// Add a new alrazo traffic pack to this manager
        /// </summary>
        /// <param name="pack"></param>
        internal void AddNewPack(ALRAZOPack pack)
        {
            // A pack and its crossings are added only once.
            if (ManagedPacks.Contains(pack))
            {
                return;
            }
            ManagedPacks.Add(pack);

            // Every sector crossing in the pack's installed schedule is handed to the sector at
            // its latitude and longitude IDs in the manager's grid.
            foreach (GaltaRa.Common.Flightplans.ALRAZO.Sectors.SectorCrossing sc in (pack.Flightplan.Schedule as GaltaRa.Common.FlightSimulator.Flightplans.Schedule_Installed).SectorCrossings)
            {
                try
                {
                    Sector sector = TrafficManager.Sectors[sc.LatID, sc.LonID];

                    // A sector whose Crossings is still null first gets an empty array, so
                    // AddCrossing never receives a null list.
                    if (sector.Crossings == null)
                    {
                        sector.Crossings = new SectorCrossing[0];
                    }
                    sector.AddCrossing(sc);
                    
                }
                catch (Exception)
                {
                    // Any exception for one crossing is logged with the pack's file name, and the
                    // loop goes on with the remaining crossings.
                    Console.WriteLine("Invalid SCin: " + pack.DBEntry.Filename);
                }
            }
        }

        /// <summary>
        /// Handles the actual injecting process for aircrafts in flighttime.
        /// </summary>
        /// <param name="aiaircraft">The aircraft for review.</param>
        /// <param name="currentLeg">The current leg of the given aircraft.</param>
        /// <param name="timeinRotation">Integer value of the current time in rotation.</param>
        protected override void injectTrafficInFlight(GaltaRa.TrafficController.Classes.Objects.Aviation.QUAVELIN_AISimObject_Aviation aiaircraft, Leg currentLeg, int timeinRotation)
        {
            // With the navigation setting on, the leg's route is rebuilt by buildRoute before use.
            // A ClosedAirspaceException marks the aircraft blocked and skips the whole injection.
            if (Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_USE)
            {
                try
                {
                    currentLeg.LANVORARoute = buildRoute(currentLeg);
                }
                catch(ClosedAirspaceException)
                {
                    aiaircraft.BlockedByClosedAirspace = true;
                    return;
                }
            }

            // In MSFS2020 a route of only two waypoints gets extra user waypoints at the leg's
            // flight level times 100, so FL350 gives 35000. One goes at half the distance. For
            // distances over 200, a second goes 100 short of the last waypoint. Example: distance
            // 300 adds points at 150 and 200 from the start, giving four waypoints.
            if(currentLeg.LANVORARoute.Waypoints.Count == 2 && TrafficManager.TCController.FSType == GaltaRa.Utilities.FlightSimulator.FSType.MSFS2020)
            {
                double distance = new GaltaRa.Utilities.General.GeoPoint(currentLeg.LANVORARoute.Waypoints[0].Latitude, currentLeg.LANVORARoute.Waypoints[0].Longitude)
                    .distance(new GaltaRa.Utilities.General.GeoPoint(currentLeg.LANVORARoute.Waypoints[1].Latitude, currentLeg.LANVORARoute.Waypoints[1].Longitude));
                double heading = new GaltaRa.Utilities.General.GeoPoint(currentLeg.LANVORARoute.Waypoints[0].Latitude, currentLeg.LANVORARoute.Waypoints[0].Longitude)
                    .heading(new GaltaRa.Utilities.General.GeoPoint(currentLeg.LANVORARoute.Waypoints[1].Latitude, currentLeg.LANVORARoute.Waypoints[1].Longitude));

                GaltaRa.Utilities.General.GeoPoint intermediatePoint = new GaltaRa.Utilities.General.GeoPoint(new GaltaRa.Utilities.General.GeoPoint(currentLeg.LANVORARoute.Waypoints[0].Latitude, currentLeg.LANVORARoute.Waypoints[0].Longitude), heading, distance / 2);
                currentLeg.LANVORARoute.Waypoints.Insert(1, new LANVORARoute_Waypoint()
                {
                    ID = "USR",
                    Altitude = currentLeg.FlightLevel * 100,
                    Latitude = intermediatePoint.getLAT(),
                    Longitude = intermediatePoint.getLON(),
                    WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.NONE },
                });

                if (distance > 200)
                {
                    // Measured from the first waypoint, distance - 100 lies 100 before the last
                    // one. Inserting it at index 2 keeps it after the midpoint, because distance -
                    // 100 exceeds distance / 2 exactly when distance is over 200.
                    intermediatePoint = new GaltaRa.Utilities.General.GeoPoint(new GaltaRa.Utilities.General.GeoPoint(currentLeg.LANVORARoute.Waypoints[0].Latitude, currentLeg.LANVORARoute.Waypoints[0].Longitude), heading, distance - 100);
                    currentLeg.LANVORARoute.Waypoints.Insert(2, new LANVORARoute_Waypoint()
                    {
                        ID = "USR",
                        Altitude = currentLeg.FlightLevel * 100,
                        Latitude = intermediatePoint.getLAT(),
                        Longitude = intermediatePoint.getLON(),
                        WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.NONE },
                    });
                }
            }
            

            aiaircraft.SetupCurrentLeg(currentLeg);

            // Minutes since the leg's scheduled departure, wrapped into the rotation length. C# %
            // keeps the sign of the dividend, so a departure late in the rotation with the current
            // time early comes out negative. Example: rotation 1440, STD 1400 and time 30 give
            // -1370; the next block turns that into (1440 - 1400 + 30) % 1440 = 70.
            int timeInLeg = (timeinRotation - currentLeg.STD.MinutesTotal) % aiaircraft.Registration.Rotation;

            if (timeInLeg < 0)
            {
                timeInLeg = (aiaircraft.Registration.Rotation - currentLeg.STD.MinutesTotal + timeinRotation) % aiaircraft.Registration.Rotation;
            }

            int completeTime = currentLeg.Flighttime_Total_Minutes;
            // The elapsed share of scheduled flight time is turned into a fractional waypoint
            // position, e.g. 70 of 140 minutes is 0.5. The integer part is used below as the
            // waypoint last passed and the fraction as progress toward the next.
            double position = currentLeg.Route.PositionInFlightPlan(Convert.ToDouble(timeInLeg) / Convert.ToDouble(completeTime));

            // Rounds the position to at most four decimals through a string round trip, so
            // 3.123456 becomes 3.1235. Format and parse both use the current culture.
            position = double.Parse(string.Format("{0:0.####}", position));

            // A negative position creates no aircraft.
            if (position < 0)
            {
                return;
            }

            // A NaN position spawns the aircraft parked at the arrival airport instead of in
            // flight, logs that, and ends the injection.
            if (double.IsNaN(position))
            {
                SimConnect.AICreateParkedATCAircraft(aiaircraft.Registration.Variation.Title, aiaircraft.Registration.Registration, currentLeg.ArrivalAirport.ID, RequestIdentifier.INJECTION);
                TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Airport): (" + currentLeg.ArrivalAirport.ID + ")");
                return;
            }

            // Flown and remaining distance assume steady progress along the route length. A
            // 400-long route at 0.75 of its flight time has 300 flown and 100 remaining. For
            // airplanes, remainingDistance only feeds the descent check below.
            float routeDistance = currentLeg.Route.getDistance();
            double flownDistance = routeDistance * (Convert.ToDouble(timeInLeg) / Convert.ToDouble(completeTime));
            double remainingDistance = routeDistance - flownDistance;

            // Flightnumber is parsed first, and a numeric Flightnumber_AlphaNumeric overrides it;
            // a non-numeric alphanumeric value is ignored. If Flightnumber itself fails to parse,
            // the outer catch skips the alphanumeric attempt and flightno stays 0.
            int flightno = 0;
            try
            {
                if (currentLeg.Flightnumber != "")
                {
                    flightno = int.Parse(currentLeg.Flightnumber);
                }
                if (currentLeg.Flightnumber_AlphaNumeric != "")
                {
                    try
                    {
                        flightno = int.Parse(currentLeg.Flightnumber_AlphaNumeric);
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

            if (aiaircraft is QUAVELIN_AIAirplane)
            {
                // The spawn point starts at the waypoint at floor(position) and heads toward the
                // one at ceil(position), for the fractional share of that segment's length.
                // Position 3.25 gives a point a quarter of the way from waypoint 3 to 4. A
                // whole-number position makes both indices equal and the distance factor 0, so the
                // spawn point is that waypoint.
                int positionWaypointIndex = (int)Math.Floor(position);
                int nextWaypointIndex = (int)Math.Ceiling(position);
                GaltaRa.Utilities.General.GeoPoint currentPosition = new GaltaRa.Utilities.General.GeoPoint(
                    new Route_LANVORA(currentLeg.LANVORARoute).Waypoints[positionWaypointIndex].Location,
                    new Route_LANVORA(currentLeg.LANVORARoute).Waypoints[positionWaypointIndex].Location.heading(new Route_LANVORA(currentLeg.LANVORARoute).Waypoints[nextWaypointIndex].Location),
                    new Route_LANVORA(currentLeg.LANVORARoute).Waypoints[positionWaypointIndex].Location.distance(new Route_LANVORA(currentLeg.LANVORARoute).Waypoints[nextWaypointIndex].Location) * (position - positionWaypointIndex));
               
                if (TrafficManager.TCController.FSType == GaltaRa.Utilities.FlightSimulator.FSType.MSFS2020 && remainingDistance < 80)
                {
                    // The height in feet of a 2.5° descent path at the remaining distance in
                    // nautical miles: 40 NM give about 10600 ft. The descent point is inserted only
                    // when this value is below the altitude of the waypoint just passed.
                    double newAlt = remainingDistance * 6076.12 * Math.Tan(2.5 * Math.PI / 180);
                    if (newAlt < currentLeg.LANVORARoute.Waypoints[positionWaypointIndex].Altitude)
                    {
                        // The descent waypoint is placed at the spawn point itself. Setting
                        // position to floor + 0.99 starts the aircraft just before it, and the
                        // later Math.Ceiling(position) then makes this inserted waypoint the first
                        // one to track.
                        currentLeg.LANVORARoute.Waypoints.Insert(nextWaypointIndex,
                            new LANVORARoute_Waypoint
                            {
                                Altitude = (int)newAlt,
                                ID = "USR",
                                Latitude = currentPosition.getLAT(),
                                Longitude = currentPosition.getLON()
                            });
                        position = (Math.Floor(position) + 0.99);
                    }
                }

                // The PLN file is written into the directory of the one managed pack whose
                // schedule lists this registration. Single throws if no pack or several packs
                // match, and this method does not catch that exception.
                string FlightplanPath = PLNGenerator.GeneratePLNFile(currentLeg, currentLeg.LANVORARoute, (ManagedPacks.Where(n => n != null && n.Flightplan != null && n.Flightplan.Schedule != null && n.Flightplan.Schedule.Aircraft != null && n.Flightplan.Schedule.Aircraft.Contains(aiaircraft.Registration)).Single().Directory), TrafficManager.TCController.FSType).GetPath();
                // The aircraft is created only when the sector holding the spawn point is a spawn
                // sector. Otherwise the PLN file has been generated but nothing spawns.
                Sector sector = TrafficManager.Sectors[Sector.CalculateLatID(currentPosition.getLAT()), Sector.CalculateLonID(currentPosition.getLON())];
                if (TrafficManager.SpawnSectors.Contains(sector))
                {
                    SimConnect.AICreateEnrouteATCAircraft(aiaircraft.Registration.Variation.Title, aiaircraft.Registration.Registration, flightno, FlightplanPath, position, currentLeg.TNG, RequestIdentifier.INJECTION);
                    aiaircraft.Injected = DateTime.Now;
                    TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Flight) : " + flightno + " - " + currentLeg.DepartureAirport.ID + "-" + currentLeg.ArrivalAirport.ID);
                    // Waypoint tracking starts at ceil(position), the first waypoint still ahead
                    // of the spawn point.
                    setWaypointsForAircraft(currentLeg.LANVORARoute, aiaircraft as QUAVELIN_AIAirplane, (int)Math.Ceiling(position));

                    // Replays tanker operations on the waypoints already passed: the last DEPLOY
                    // or RETRACT seen before nextWaypointIndex decides. An aircraft spawned
                    // between a deploy and its retract starts with the deploy operation pending
                    // and waypointIDWithSpecialOperation at -1.
                    bool isAir2RefuelWaypoints = false;
                    for(int i = 0; i < nextWaypointIndex; i++)
                    {
                        if(currentLeg.LANVORARoute.Waypoints[i].WaypointOption.Operation == LANVORARoute_Waypoint_Operation.AIR2AIR_REFUELING_TANKER_DEPLOY)
                        {
                            isAir2RefuelWaypoints = true;
                        }
                        if(currentLeg.LANVORARoute.Waypoints[i].WaypointOption.Operation == LANVORARoute_Waypoint_Operation.AIR2AIR_REFUELING_TANKER_RETRACT)
                        {
                            isAir2RefuelWaypoints = false;
                        }
                    }
                    if (isAir2RefuelWaypoints)
                    {
                        TrafficControllerLogger.logStackTrace("\tAIR2AIR_REFUELING_TANKER_DEPLOY after spawn");
                        (aiaircraft as GaltaRa.TrafficController.Classes.Objects.Aviation.QUAVELIN_AIAirplane).WaypointOperation = LANVORARoute_Waypoint_Operation.AIR2AIR_REFUELING_TANKER_DEPLOY;
                        (aiaircraft as GaltaRa.TrafficController.Classes.Objects.Aviation.QUAVELIN_AIAirplane).waypointIDWithSpecialOperation = -1;
                    }
                }
            }
            else if(aiaircraft is QUAVELIN_AIHelicopter)
            {
                // Helicopter spawns take geometry from the leg's ATC route and wait options from
                // the LANVORA waypoints. Both lists are read with the same index, so their
                // waypoints must line up one to one.
                GaltaRa.Common.FlightSimulator.Flightplans.Route_LANVORA route = currentLeg.Route;

                bool isBeforeWaypoint = true;
                int wpID = 0;                   
                int waypointIndex = Convert.ToInt32(Math.Floor(position));
                double distanceFromWaypoint = 0;
                
                // The timeline walk runs only when some waypoint has a wait time. Otherwise
                // waypointIndex stays at floor(position) and distanceFromWaypoint stays 0, so the
                // helicopter spawns exactly at that waypoint.
                if(currentLeg.LANVORARoute.Waypoints.Where(n => n.WaypointOption.TotalSeconds > 0).Count() != 0)
                {
                    // Walks the leg timeline from minute 0. At each waypoint its wait time is
                    // added first, then the flight to the next waypoint at the database speed.
                    // Example: a 300 s wait adds 5 minutes, and a 30-long segment at speed 120
                    // adds 15 minutes.
                    waypointIndex = 0;
                    int minuteInLeg = 0;
                    while (minuteInLeg <= timeInLeg)
                    {                        
                        GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT atcWaypoint1 = route.Waypoints[waypointIndex];
                        GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT atcWaypoint2 = route.Waypoints[waypointIndex + 1];
                        int waitingEnd = currentLeg.LANVORARoute.Waypoints[waypointIndex].WaypointOption.TotalSeconds / 60 + minuteInLeg;

                        // If the wait at this waypoint is still running at the current minute, the
                        // helicopter spawns on the ground there. Its takeoff time is the current
                        // sim time plus the remaining wait: a wait ending at minute 40 with 33
                        // minutes elapsed gives takeoff 7 minutes from now.
                        if (waitingEnd > timeInLeg)
                        {
                            wpID = waypointIndex;
                            isBeforeWaypoint = false;
                            int checkTime = waitingEnd - timeInLeg;
                            (aiaircraft as QUAVELIN_AIHelicopter).waypointIDWithSpecialOperation = waypointIndex;
                            (aiaircraft as QUAVELIN_AIHelicopter).waypointTakeoffTime = (SimConnectController.CurrentSimTime.CurrentSimTime.AddMinutes(checkTime));
                            break;
                        }

                        minuteInLeg = waitingEnd;
                        int lastdistTime = minuteInLeg;

                        // The int cast truncates segment flight time to whole minutes, so a
                        // segment shorter than one minute adds nothing.
                        minuteInLeg += (int)(atcWaypoint1.Location.distance(atcWaypoint2.Location) / aiaircraft.Registration.DBEntry.AviationDBEntry.Speed * 60);

                        if (minuteInLeg <= timeInLeg)
                        {
                            waypointIndex++;
                        }
                        else
                        {
                            // The helicopter is between waypointIndex and the next waypoint. This is
                            // the distance covered since it left the waypoint, at speed per minute
                            // times elapsed minutes.
                            int timediff = timeInLeg - lastdistTime;
                            distanceFromWaypoint = aiaircraft.Registration.DBEntry.AviationDBEntry.Speed / 60.0 * timediff;
                        }
                    }
                }

                DATA_INITPOSITION Init = new DATA_INITPOSITION();                 
                // Airborne spawn: placed distanceFromWaypoint along the heading from waypointIndex
                // toward the next waypoint, not on the ground, at the database speed, or 0 when
                // that entry is missing.
                if (isBeforeWaypoint)
                {
                    (aiaircraft as QUAVELIN_AIHelicopter).HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.FLYING_INIT;
                    
                    GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT atcWaypoint1 = route.Waypoints[waypointIndex];
                    GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT nextATCWP = route.Waypoints[waypointIndex + 1];

                    double heading = atcWaypoint1.Location.heading(nextATCWP.Location);

                    GaltaRa.Utilities.General.GeoPoint point = new GaltaRa.Utilities.General.GeoPoint(atcWaypoint1.Location, heading, distanceFromWaypoint);
                    if (nextATCWP.Altitude > atcWaypoint1.Altitude)
                    {
                        Init.Altitude = nextATCWP.Altitude;
                    }
                    else
                    {
                        Init.Altitude = atcWaypoint1.Altitude;
                    }
                    // The altitude that takes effect is the current waypoint's own, replaced by
                    // the route altitude when that waypoint is the departure airport.
                    Init.Altitude = atcWaypoint1.Altitude;
                    if (atcWaypoint1.Type == ATC_WAYPOINT_TYPE.DEPARTURE_AIRPORT)
                    {
                        Init.Altitude = route.Altitide;
                    }
                    Init.Latitude = point.getLAT();
                    Init.Longitude = point.getLON();
                    Init.Pitch = 0;
                    Init.Bank = 0;
                    Init.Heading = heading;
                    Init.OnGround = 0;
                    Init.Airspeed = (uint)((aiaircraft as QUAVELIN_AIHelicopter).Registration.DBEntry?.AviationDBEntry?.Speed ?? 0);
                }
                else
                {
                    (aiaircraft as QUAVELIN_AIHelicopter).HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_WAYPOINT;

                    // Ground spawn at waypoint wpID: zero altitude, heading and airspeed, flagged
                    // on ground, status ON_GROUND_WAYPOINT so the status checks later handle the
                    // takeoff time.
                    GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT atcWaypoint1 = route.Waypoints[wpID];

                    GaltaRa.Utilities.General.GeoPoint point = atcWaypoint1.Location;
                    Init.Altitude = 0;
                    Init.Latitude = point.getLAT();
                    Init.Longitude = point.getLON();
                    Init.Pitch = 0;
                    Init.Bank = 0;
                    Init.Heading = 0;
                    Init.OnGround = 1;
                    Init.Airspeed = 0;
                }
                
                // The helicopter is created only if exactly one spawn sector matches the latitude
                // and longitude IDs of the spawn position.
                if(TrafficManager.SpawnSectors.Where(n => n.LatitudeID == Sector.CalculateLatID(Init.Latitude) && n.LongitudeID == Sector.CalculateLonID(Init.Longitude) ).Count() == 1)
                {
                    SimConnect.AICreateNonATCAircraft(aiaircraft.Registration.Title, aiaircraft.Registration.Registration, Init, RequestIdentifier.INJECTION);
                    TrafficControllerLogger.logStackTrace(aiaircraft.Registration + "(Flight) : " + flightno + " - " + currentLeg.DepartureAirport.ID + "-" + currentLeg.ArrivalAirport.ID);
                }

            }

        }

        /// <summary>
        /// Checking services necessary if the airplane is landed. Or need to spawn airplane.
        /// </summary>
        /// <param name="aiaircraft">aircraft for checking</param>
        protected override void checkRegistrationStatusForAirplane(QUAVELIN_AIAirplane aiaircraft)
        {


            try
            {
                if (aiaircraft.AISimObject != null && aiaircraft.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.ACTIVE)
                {
                    int timeInRotation = TrafficManager.SimTimeInRotation(aiaircraft.Registration.Rotation);

                    // Back at the gate after a flight: the actual arrival is recorded.
                    if (aiaircraft.ATD != null && aiaircraft.ATA == null)
                    {
                        aiaircraft.ATA = new FSTime(timeInRotation, aiaircraft.Registration.Rotation, aiaircraft.ATD.FSTimeFormat);
                    }

                    // While the current leg is still before its scheduled arrival and no arrival
                    // is recorded, this check ends here.
                    if (aiaircraft.CurrentLeg != null && aiaircraft.ATA == null && aiaircraft.CurrentLeg.Leg.STA.MinutesTotal > timeInRotation)
                    {
                        return;
                    }

                    if (aiaircraft.NextLeg == null)
                    {
                        // The next leg is chosen from the current rotation time. When there is
                        // none, the check ends without a departure.
                        Leg nextleg = aiaircraft.GetNextLeg(timeInRotation);

                        if (nextleg == null)
                        {
                            return;
                        }

                        if (aiaircraft.ATA != null)
                        {
                            // TimeTOTA is the scheduled turnaround (next STD minus current STA),
                            // and TimeForTurnaround is what remains after the actual arrival, both
                            // wrapped into the rotation. A delay is set only when the minimum
                            // turnaround fits the schedule but not the actual time. Example: STA
                            // 600, ATA 630, next STD 660 and minimum 45 give 60 and 30, so a
                            // 15-minute LATE_ARRIVAL delay.
                            int TimeTOTA = GaltaRa.Utilities.General.Math.Mod(nextleg.STD.MinutesTotal - aiaircraft.CurrentLeg.Leg.STA.MinutesTotal, aiaircraft.Registration.Rotation);

                            int TimeForTurnaround = GaltaRa.Utilities.General.Math.Mod(nextleg.STD.MinutesTotal - aiaircraft.ATA.MinutesTotal, aiaircraft.Registration.Rotation);

                            int MinTurnaroundTime = aiaircraft.Registration.DBEntry?.Title?.MinTurnaroundTime ?? 0;
                            if (MinTurnaroundTime < TimeTOTA && MinTurnaroundTime > TimeForTurnaround)
                            {
                                int delay = MinTurnaroundTime - TimeForTurnaround;
                                aiaircraft.Departure_Delay = new QUAVELIN_DELAY() { Reason = QUAVELIN_DELAY_REASON.LATE_ARRIVAL, Timespan = new TimeSpan(0, delay, 0) };
                            }
                        }
                        aiaircraft.SetupNextLeg(nextleg);
                    }
                    else if (aiaircraft.CurrentLeg != null && aiaircraft.AssingedParking != null && aiaircraft.AssingedParking.Turnaround != null && aiaircraft.AssingedParking.Turnaround.DeboardingDone)
                    {
                        aiaircraft.SetupNextLeg(aiaircraft.NextLeg.Leg);
                    }
                    // Weather or random departure delays are considered on every ACTIVE check,
                    // before the readiness test.
                    preparSimObjectForDeparture(aiaircraft);


                    // When IsReadyForDeparture passes for the rotation time, the next leg's
                    // flightplan goes to the existing sim object.
                    if (aiaircraft.IsReadyForDeparture(timeInRotation))
                    {
                        SetFlightplanForAircraft(aiaircraft.NextLeg.Leg, aiaircraft);
                    }
                }
                else if ((aiaircraft.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.TAKEOFF || aiaircraft.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.CLIMB) && aiaircraft.ATD == null)
                {
                    int timeInRotation = TrafficManager.SimTimeInRotation(aiaircraft.Registration.Rotation);
                    aiaircraft.ATD = new FSTime(timeInRotation, aiaircraft.Registration.Rotation, aiaircraft.CurrentLeg.Leg.STD.FSTimeFormat);
                    aiaircraft.ATA = null;
                }
                else if(aiaircraft.QUAVELIN_AircraftStatus == QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.FYLING_DROP_WATER && aiaircraft.AISimObject != null)
                {
                    performWaterDrop(aiaircraft);
                    setWaypointsForAircraft(aiaircraft.CurrentLeg.Leg.LANVORARoute, aiaircraft, aiaircraft.nextWaypointIndex);
                    aiaircraft.QUAVELIN_AircraftStatus = QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.DEFAULT_ENGINE;
                }
                else if(aiaircraft.QUAVELIN_AircraftStatus == QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.FLYING_DROP_SIMOBJECT && aiaircraft.AISimObject != null)
                {
                    performSimObjectDrop(aiaircraft, "");
                    setWaypointsForAircraft(aiaircraft.CurrentLeg.Leg.LANVORARoute, aiaircraft, aiaircraft.nextWaypointIndex);
                    aiaircraft.QUAVELIN_AircraftStatus = QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.DEFAULT_ENGINE;
                }
                else if (aiaircraft.QUAVELIN_AircraftStatus == QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.FLYING_DEPLOY_AIR2AIRBOOM && aiaircraft.AISimObject != null)
                {
                    deployAir2AirBoom(aiaircraft);
                    setWaypointsForAircraft(aiaircraft.CurrentLeg.Leg.LANVORARoute, aiaircraft, aiaircraft.nextWaypointIndex);
                    aiaircraft.QUAVELIN_AircraftStatus = QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.DEFAULT_ENGINE;
                }
                else if (aiaircraft.QUAVELIN_AircraftStatus == QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.FLYING_RETRACT_AIR2AIRBOOM && aiaircraft.AISimObject != null)
                {
                    retractAir2AirBoom(aiaircraft);
                    setWaypointsForAircraft(aiaircraft.CurrentLeg.Leg.LANVORARoute, aiaircraft, aiaircraft.nextWaypointIndex);
                    aiaircraft.QUAVELIN_AircraftStatus = QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.DEFAULT_ENGINE;
                }


            }
            catch (Exception e)
            {
                // Any exception in this check is logged with stack trace and message, and the
                // check ends.
                TrafficControllerLogger.logStackTrace(e.StackTrace);
                TrafficControllerLogger.logStackTrace(e.Message);
            }
        }

        #region SetFlightplans

        /// <summary>
        /// Sets the flightplan for given aircraft and initiates the following leg.
        /// </summary>
        /// <param name="leg">The leg for the aircraft.</param>
        /// <param name="aiaircraft">The aircraft which flightplan to set.</param>
        internal override void SetFlightplanForAircraft(Leg leg, QUAVELIN_AIAirplane aiaircraft)
        {
            // Same route rebuild as in-flight injection: a closed airspace marks the aircraft
            // blocked and no flightplan is set.
            if (Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_USE)
            {
                try
                {
                    leg.LANVORARoute = buildRoute(leg);
                }
                catch (ClosedAirspaceException)
                {
                    aiaircraft.BlockedByClosedAirspace = true;
                    return;
                }
            }

            try
            {
                // Unlike the in-flight path, any two-waypoint route gets the extra user waypoints
                // whatever the simulator, at the route's cruise altitude instead of the flight
                // level.
                if (leg.LANVORARoute.Waypoints.Count == 2)
                {
                    double distance = new GaltaRa.Utilities.General.GeoPoint(leg.LANVORARoute.Waypoints[0].Latitude, leg.LANVORARoute.Waypoints[0].Longitude)
                        .distance(new GaltaRa.Utilities.General.GeoPoint(leg.LANVORARoute.Waypoints[1].Latitude, leg.LANVORARoute.Waypoints[1].Longitude));
                    double heading = new GaltaRa.Utilities.General.GeoPoint(leg.LANVORARoute.Waypoints[0].Latitude, leg.LANVORARoute.Waypoints[0].Longitude)
                        .heading(new GaltaRa.Utilities.General.GeoPoint(leg.LANVORARoute.Waypoints[1].Latitude, leg.LANVORARoute.Waypoints[1].Longitude));

                    GaltaRa.Utilities.General.GeoPoint intermediatePoint = new GaltaRa.Utilities.General.GeoPoint(new GaltaRa.Utilities.General.GeoPoint(leg.LANVORARoute.Waypoints[0].Latitude, leg.LANVORARoute.Waypoints[0].Longitude), heading, distance / 2);
                    leg.LANVORARoute.Waypoints.Insert(1, new LANVORARoute_Waypoint()
                    {
                        ID = "USR",
                        Altitude = leg.LANVORARoute.CruiseAlt,
                        Latitude = intermediatePoint.getLAT(),
                        Longitude = intermediatePoint.getLON(),
                        WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.NONE },
                    });

                    if (distance > 200)
                    {
                        intermediatePoint = new GaltaRa.Utilities.General.GeoPoint(new GaltaRa.Utilities.General.GeoPoint(leg.LANVORARoute.Waypoints[0].Latitude, leg.LANVORARoute.Waypoints[0].Longitude), heading, distance - 100);
                        leg.LANVORARoute.Waypoints.Insert(2, new LANVORARoute_Waypoint()
                        {
                            ID = "USR",
                            Altitude = leg.LANVORARoute.CruiseAlt,
                            Latitude = intermediatePoint.getLAT(),
                            Longitude = intermediatePoint.getLON(),
                            WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.NONE },
                        });
                    }
                }

                // Same pack lookup as in-flight injection. Here a missing or ambiguous pack is
                // caught below and logged, and the aircraft gets no new flightplan.
                string FlightplanPath = PLNGenerator.GeneratePLNFile(leg, leg.LANVORARoute, (ManagedPacks.Where(n => n != null && n.Flightplan != null && n.Flightplan.Schedule != null && n.Flightplan.Schedule.Aircraft != null && n.Flightplan.Schedule.Aircraft.Contains(aiaircraft.Registration)).Single().Directory), TrafficManager.TCController.FSType).GetPath();

                // The flightplan goes to the already existing sim object. Only after that is the
                // leg made current and tracking reset from index 1, skipping the first waypoint.
                SimConnect.AISetAircraftFlightPlan(aiaircraft.AISimObject.ObjectID, FlightplanPath, RequestIdentifier.INJECTION_FLIGHTPLAN);
                TrafficControllerLogger.logStackTrace(aiaircraft.Registration.Registration + " - Set flightplan: " + new FileInfo(FlightplanPath).Name);
                aiaircraft.SetupCurrentLeg(leg);
                setWaypointsForAircraft(leg.LANVORARoute, aiaircraft, 1);
            }
            catch (Exception e)
            {
                // Any failure before SetupCurrentLeg, such as a route or file error, is only
                // logged and leaves the current leg unchanged.
                TrafficControllerLogger.logStackTrace(e.Message);
                TrafficControllerLogger.logStackTrace(e.StackTrace);
            }

        }

        /// <summary>
        /// Rebuilds the aircraft's waypoint list from route index nextWaypoint onward, storing each
        /// altitude as the point's elevation. Both offset and nextWaypointIndex become nextWaypoint
        /// - 1. The copy stops right after the first waypoint with a special operation, whose list
        /// index is recorded. Example: nextWaypoint 3 with an operation at route index 5 gives list
        /// entries for 3, 4 and 5, special index 2 and offset 2.
        /// </summary>
        private void setWaypointsForAircraft(LANVORARouteFile aigroute, QUAVELIN_AIAirplane aiaircraft, int nextWaypoint)
        {
            aiaircraft.Waypoints.Clear();
            aiaircraft.offset = nextWaypoint - 1;
            aiaircraft.nextWaypointIndex = nextWaypoint- 1;
            aiaircraft.waypointWithSpecialOperation = false;
            aiaircraft.WaypointOperation = LANVORARoute_Waypoint_Operation.NONE;

            for (int i = nextWaypoint; i < aigroute.Waypoints.Count; i++)
            {
                LANVORARoute_Waypoint wp = aigroute.Waypoints[i];
                GaltaRa.Utilities.General.GeoPoint gp = new GaltaRa.Utilities.General.GeoPoint(wp.Latitude, wp.Longitude);
                gp.setELEV(wp.Altitude);
                    aiaircraft.Waypoints.Add(new AI_Waypoint
                {
                    ID = wp.ID,
                    GeoPoint = gp,
                });
                // The special waypoint itself is kept in the list before returning, so the
                // aircraft tracks up to and including the point where its action is due.
                if(wp.WaypointOption.Operation != LANVORARoute_Waypoint_Operation.NONE)
                {
                    aiaircraft.WaypointOperation = wp.WaypointOption.Operation;
                    aiaircraft.waypointIDWithSpecialOperation = aiaircraft.Waypoints.Count - 1;
                    aiaircraft.waypointWithSpecialOperation = true;
                    return;
                }
            }
        }

        #endregion

        #region HeliCheckRegistrationStatus

        /// <summary>
        /// Checking services necessary if the helicopter is landed. Or need to spawn helicopter.
        /// </summary>
        /// <param name="aiaircraft"></param>
        protected override void checkRegistrationStatusForHelicopter(QUAVELIN_AIHelicopter aiaircraft)
        {
            // Advances the helicopter one step of its status machine per check, and most
            // transitions return right away. A helicopter without a sim object is left untouched.
            if(aiaircraft.AISimObject != null)
            {
                int timeInRotation = TrafficManager.SimTimeInRotation(aiaircraft.Registration.Rotation);
                if (aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_INIT || aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_RUNNING_AFTER_LANDING)
                {
                    // After the initial ground spawn or after a landing, the helicopter is stopped
                    // and prepared for parking.
                    aiaircraft.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_STOPED;
                    aiaircraft.PreparForParking();
                    return;
                }
                else if (aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.FLYING_INIT)
                {
                    // FLYING_INIT works out the waypoint last passed from elapsed leg time, the
                    // same way as injection, and starts the flight plan from that waypoint.
                    int completeTime = aiaircraft.CurrentLeg.Leg.Flighttime_Total_Minutes;
                    int timeInLeg = GaltaRa.Utilities.General.Math.Mod(timeInRotation - aiaircraft.CurrentLeg.Leg.STD.MinutesTotal, aiaircraft.Registration.Rotation);
                    int posID = Convert.ToInt32(Math.Floor(aiaircraft.CurrentLeg.Leg.Route.PositionInFlightPlan(Convert.ToDouble(timeInLeg) / Convert.ToDouble(completeTime))));

                    GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT wp1 = aiaircraft.CurrentLeg.Leg.Route.Waypoints[posID];
                    GaltaRa.Common.Aviation.ATC.ATC_WAYPOINT wp2 = aiaircraft.CurrentLeg.Leg.Route.Waypoints[posID + 1];

                    aiaircraft.SetFlightplanForHelicopter_Flight(posID);
                    return;
                }
                else if (aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_STOPED || aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_RUNNING_BEFORE_TAKEOFF)
                {
                    if (aiaircraft.NextLeg == null)
                    {
                        // A stopped or running helicopter without a next leg gets one from the
                        // current rotation time before the departure tests.
                        Leg nextleg = aiaircraft.GetNextLeg(timeInRotation);
                        aiaircraft.SetupNextLeg(nextleg);
                    }


                    // Both departure tests use the wrapped minutes until the next leg's STD. A
                    // stopped helicopter with under one minute to go starts running. On a later
                    // check, now running before takeoff, the second test hands it the takeoff plan
                    // for its managed departure airport. Single there throws unless exactly one
                    // managed airport has that ID.
                    if (GaltaRa.Utilities.General.Math.Mod(aiaircraft.NextLeg.Leg.STD.MinutesTotal - timeInRotation, aiaircraft.Registration.Rotation) < 1 && aiaircraft.CurrentLeg != aiaircraft.NextLeg && aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_STOPED)
                    {
                        aiaircraft.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_RUNNING_BEFORE_TAKEOFF;
                        aiaircraft.PreparForTakeoff();
                        return;
                    }
                    else if (GaltaRa.Utilities.General.Math.Mod(aiaircraft.NextLeg.Leg.STD.MinutesTotal - timeInRotation, aiaircraft.Registration.Rotation) <= 0 && aiaircraft.CurrentLeg != aiaircraft.NextLeg && aiaircraft.HelicopterStatus != AI_HELICOPTER_TRAFFIC_STATUS.FLYING_TAKEOFF)
                    {
                        aiaircraft.SetFlightplanForHelicopter_Takeoff(aiaircraft.NextLeg.Leg, TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID == aiaircraft.NextLeg.Leg.DepartureAirport.ID).Single());
                        return;

                    }
                }
                else if(aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.FLYING_TAKEOFF)
                {
                    // Takeoff is complete when the helicopter is within 0.5 of the last departure
                    // waypoint and within 50 of its elevation, so elevation 1500 accepts 1450 to
                    // 1550. The flight plan then starts at waypoint 0.
                    AI_Waypoint lastwp = aiaircraft.Departure.Waypoints.Last();

                    if (lastwp.GeoPoint.distance(aiaircraft.AISimObject.Positions.Last()) < 0.5)
                    {
                        if (aiaircraft.AISimObject.PLANE_ALTITUDE <= lastwp.GeoPoint.getELEV()+50 && aiaircraft.AISimObject.PLANE_ALTITUDE >= lastwp.GeoPoint.getELEV()-50)
                        {
                            aiaircraft.SetFlightplanForHelicopter_Flight(0);
                            return;
                        }
                    }
                }
                else
                {
                    if(aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.FLYING_LAST_WAYPOINT)
                    {
                        // At the last waypoint the landing plan for the managed arrival airport is
                        // set.
                        aiaircraft.SetFlightplanForHelicopter_Landing(TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID == aiaircraft.CurrentLeg.Leg.ArrivalAirport.ID).Single());
                        return;
                    }
                    else if (aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.TAKEOFF_WAYPOINT)
                    {
                        // Leaving a special waypoint clears its operation state and resumes the
                        // flight plan at that waypoint's ID.
                        int id = aiaircraft.waypointIDWithSpecialOperation;
                        aiaircraft.waypointIDWithSpecialOperation = 0;
                        aiaircraft.waypointWaitTimeInSec = 0;
                        aiaircraft.waypointWithSpecialOperation = false;
                        aiaircraft.SetFlightplanForHelicopter_Flight(id);
                        return;
                    }
                    else if(aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.LANDING_WAYPOINT)
                    {
                        // On reaching a special waypoint the takeoff time becomes now plus the
                        // wait seconds. The operation decides between a ground wait and a hover.
                        // Any other operation leaves the status unchanged, and the next check
                        // recomputes the takeoff time.
                        aiaircraft.waypointTakeoffTime = TrafficManager.TCController.SimConnectController.CurrentSimTime.CurrentSimTime.AddSeconds(aiaircraft.waypointWaitTimeInSec);
                        if (aiaircraft.WaypointOperation == LANVORARoute_Waypoint_Operation.LAND_IN_SECONDS || aiaircraft.WaypointOperation == LANVORARoute_Waypoint_Operation.LAND_UNTIL_TIME)
                        {
                            aiaircraft.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_WAYPOINT;
                            return;
                        }
                        else if(aiaircraft.WaypointOperation == LANVORARoute_Waypoint_Operation.HOVER_IN_SECONDS)
                        {
                            aiaircraft.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.HOVER_WAYPOINT; 
                            return;
                        }

                    }
                    else if(aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_WAYPOINT)
                    {
                        // Parking is prepared on every check while waiting. Once the takeoff time
                        // has passed, takeoff is prepared and the helicopter moves on to
                        // TAKEOFF_WAYPOINT.
                        aiaircraft.PreparForParking();
                        if ((TrafficManager.TCController.SimConnectController.CurrentSimTime.CurrentSimTime - aiaircraft.waypointTakeoffTime).TotalSeconds > 0)
                        {
                            aiaircraft.PreparForTakeoff();
                            aiaircraft.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.TAKEOFF_WAYPOINT;
                            return;
                        }
                    }
                    else if(aiaircraft.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.HOVER_WAYPOINT)
                    {
                        // A hover ends the same way once the takeoff time has passed, but goes
                        // straight to TAKEOFF_WAYPOINT without the takeoff preparation call.
                        if((TrafficManager.TCController.SimConnectController.CurrentSimTime.CurrentSimTime - aiaircraft.waypointTakeoffTime).TotalSeconds > 0)
                        {
                            aiaircraft.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.TAKEOFF_WAYPOINT;
                        }
                    }
                }

            }
            
        }

        #endregion

        #region WeatherChecking

        /// <summary>
        /// Checking the weather at aircraft plan.
        /// </summary>
        /// <param name="simObject"></param>
        private void preparSimObjectForDeparture(QUAVELIN_AISimObject_Aviation simObject)
        {
            // Sets the departure delay for the next leg. A departure airport that is not OPEN
            // forces the weather delay. Otherwise a random delay is drawn, but only while the
            // aircraft has no delay yet. Any exception in the whole method is swallowed.
            try
            {
                QUAVELIN_DELAY delay = new QUAVELIN_DELAY();

                try
                {
                    if (TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID == simObject.NextLeg.Leg.DepartureAirport.ID).Single().AirportWeatherStatus != AIRPORT_WEATHER_STATUS.OPEN)
                    {
                        // A departure airport in low-visibility operations or closed gets a fixed
                        // 10-minute weather delay. It replaces any existing delay on every call
                        // while that lasts.
                        delay = new QUAVELIN_DELAY() { Reason = QUAVELIN_DELAY_REASON.WEATHER, Timespan = new TimeSpan(0, 10, 0) };
                        simObject.Departure_Delay = delay;
                    }
                }
                catch
                {
                    // Single throws when the departure airport is not managed. It is then added as
                    // a managed airport unless its ID is empty, in which case the method returns
                    // without any delay. If several airports share the ID, none is added.
                    if (TrafficManager.AirportManager.ManagedAirports.Where(n => n.ID == simObject.NextLeg.Leg.DepartureAirport.ID).Count() == 0)
                    {
                        if (simObject.NextLeg.Leg.DepartureAirport.ID == "")
                        {
                            return;
                        }
                        TrafficManager.AirportManager.AddManagedAirportInternally(simObject.NextLeg.Leg.DepartureAirport.ID);
                    }
                }

                if (delay.Reason == QUAVELIN_DELAY_REASON.NONE && simObject.Departure_Delay == null)
                {
                    // The reason comes from the weighted table, then delayType in 0 to 100 (101
                    // equal values) picks a sub-reason. Random.Next excludes its upper bound, so
                    // random.Next(2, 60) yields 2 to 59 minutes.
                    delay.Reason = (QUAVELIN_DELAY_REASON)delayCauses[random.Next(0, delayCauses.Length)];
                    int delaytime = 0;
                    int delayType = random.Next(0, 101);
                    switch (delay.Reason)
                    {
                        case QUAVELIN_DELAY_REASON.AIRLINE_OPERATIONS:
                            // Airline operations: values 0–69 keep that reason with 2–59 min,
                            // 70–74 become TECHNICAL with 1–119, 75–89 BOARDING with 1–9, and
                            // 90–100 DEBOARDING with 1–9.
                            if (delayType < 70)
                            {
                                delaytime = random.Next(2, 60);
                            }
                            else if (delayType < 75)
                            {
                                delay.Reason = QUAVELIN_DELAY_REASON.TECHNICAL;
                                delaytime = random.Next(1, 120);
                            }
                            else if(delayType < 90)
                            {
                                delay.Reason = QUAVELIN_DELAY_REASON.BOARDING;
                                delaytime = random.Next(1, 10);
                            }
                            else
                            {
                                delay.Reason = QUAVELIN_DELAY_REASON.DEBOARDING;
                                delaytime = random.Next(1, 10);
                            }
                            break;
                        case QUAVELIN_DELAY_REASON.AIRPORT_OPERATIONS:
                            // Airport operations: values 0–89 keep that reason with 2–29 min, and
                            // 90–100 become RAMP_HANDLING with 1–29.
                            if (delayType < 90)
                            {
                                delaytime = random.Next(2, 30);
                            }
                            else
                            {
                                delay.Reason = QUAVELIN_DELAY_REASON.RAMP_HANDLING;
                                delaytime = random.Next(1, 30);
                            }
                            break;
                        case QUAVELIN_DELAY_REASON.SECURITY:
                            delaytime = random.Next(5, 20);
                            break;
                        default:
                            // Any other drawn code becomes NONE with 0 minutes. The delay object
                            // is still stored, so Departure_Delay is no longer null and later
                            // calls skip the draw while it stays set.
                            delay.Reason = QUAVELIN_DELAY_REASON.NONE;
                            break;
                    }
                    delay.Timespan = new TimeSpan(0, delaytime, 0);
                    simObject.Departure_Delay = delay;
                }
            }
            catch (Exception)
            {
                
            }
            
        }
        #endregion


        #region action methods

        private void performWaterDrop(QUAVELIN_AISimObject_Aviation simObject)
        {
            string effectname = "fx_WaterDrop";
            DATA_LATLONALT dLATLONALT = new DATA_LATLONALT();
            
            
            DATA_XYZ xyz = new DATA_XYZ();

            // Creates the water-drop effect attached to the aircraft's sim object, passing
            // default-constructed position and offset structures.
            SimConnect.CreateEffect(effectname, dLATLONALT, xyz, true, simObject.AISimObject.ObjectID, RequestIdentifier.WATERDROP_EFFECT, 0);
        }

        private void performSimObjectDrop(QUAVELIN_AISimObject_Aviation simObject, string dropableObjectTitle)
        {

        }

        private void deployAir2AirBoom(QUAVELIN_AISimObject_Aviation simObject)
        {
            TrafficControllerLogger.logStackTrace(simObject.Registration + ": Deploy Air2Air Boom");
            // Sets the refuelling boom animation variable on the aircraft's sim object to 1;
            // retractAir2AirBoom writes 0 to the same variable.
            SimConnect.SetDataOnSimObject(SetDataIdentifier.AI_REFUELING_BOOM_ANIMATION_IS_DEPLOYED, simObject.AISimObject.ObjectID, 0, 1);
        }

        private void retractAir2AirBoom(QUAVELIN_AISimObject_Aviation simObject)
        {
            TrafficControllerLogger.logStackTrace(simObject.Registration + ": Retract Air2Air Boom");
            SimConnect.SetDataOnSimObject(SetDataIdentifier.AI_REFUELING_BOOM_ANIMATION_IS_DEPLOYED, simObject.AISimObject.ObjectID, 0, 0);
        }

        #endregion

    }
}
