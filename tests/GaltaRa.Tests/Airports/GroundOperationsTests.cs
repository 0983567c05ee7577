/*
 * Exercises airport ground operations from scenery to turnaround. The first tests check a
 * QUAVELIN_Airport directly: one read from a scenery file built with SceneryBGLTests' writers (its
 * taxi route), and bare airports (weather status, vehicle count, helicopter routes). The later
 * tests run a TrafficTests session against the test Simulator, with the same scenery registered as
 * EDDF, and drive ground operations one cycle at a time. cycle unpauses for a single tick and
 * waits on the manager's private busy flag, so each step's work is finished before the assertions.
 * parked leaves an aircraft on PARKING 1 with its turnaround under way, which the pushback and
 * range tests then build on.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using GaltaRa.Common.Aviation.Weather;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.Properties;
using GaltaRa.Databases.Combined;
using GaltaRa.Tests.Traffic;
using GaltaRa.Utilities.FlightSimulator;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace GaltaRa.Tests.Airports
{
    /// <summary>
    /// Airport EDDX from a scenery file made here: a vehicle road from point 1 east over 2 to 5
    /// and south to 6, where the parking path of stand PARKING 1 (a ramp without jetway, facing
    /// south) starts; a taxiway 1-0-6, shorter than the road; a vehicle parking place right in
    /// front of the stand. The traffic sessions get it as EDDF.
    /// </summary>
    [Collection("Simulator")]
    public class GroundOperationsTests
    {
        /// <summary>
        /// Seven taxi points as latitude, longitude pairs, indexed 0 to 6 in the order written;
        /// points 1 to 5 share a latitude, 5 lies east of 6 and 6 lies on the latitude of 0, so the
        /// road 1-2-3-4-5-6 runs past 6 and turns back, longer than the taxiway 1-0-6.
        /// </summary>
        private static readonly double[,] points = { { 50.0000, 8.0000 }, { 50.0010, 8.0000 }, { 50.0010, 8.0010 }, { 50.0010, 8.0020 }, { 50.0010, 8.0030 }, { 50.0010, 8.0040 }, { 50.0000, 8.0030 } };

        /// <summary>
        /// Builds one airport record holding taxi points, stands and paths in that order, writes it
        /// as a BGL file and reads back its single airport; icao only sets the record's identifier,
        /// so one layout serves as EDDX, EDDF or EDDZ.
        /// </summary>
        private static AirportBGLInfo scenery(string icao)
        {
            byte[] taxiPoints = SceneryBGLTests.Subrecord(0x001A, 7, w =>
            {
                for (int i = 0; i < 7; i++)
                {
                    // A 4-byte 1 puts the point type in the low byte with three zero bytes after
                    // it, the same bytes SceneryBGLTests writes as a type byte plus padding, where
                    // type 1 reads as a normal point.
                    w.Write(1);
                    w.Write(SceneryBGLTests.Lon(points[i, 1]));
                    w.Write(SceneryBGLTests.Lat(points[i, 0]));
                }
            });
            // Each stand is flags, radius, 20 zero bytes, longitude, latitude; the flags hold the
            // name in the low byte, the type from bit 8 and the number from bit 12, so PARKING 1
            // packs to 1 + 768 + 4096 = 4865.
            byte[] stands = SceneryBGLTests.Subrecord(0x003D, 2, w =>
            {
                // PARKING 1, RAMP_GA_MEDIUM, and PARKING 2, vehicle parking.
                foreach (var stand in new[] { (1 | (3 << 8) | (1 << 12), 20f, 49.9996, 8.0030), (1 | (13 << 8) | (2 << 12), 5f, 49.9995, 8.0029) })
                {
                    // No airline code count is set from bit 24, so no code bytes follow either
                    // stand.
                    w.Write((uint)stand.Item1);
                    w.Write(stand.Item2);
                    w.Write(new byte[20]);
                    w.Write(SceneryBGLTests.Lon(stand.Item4));
                    w.Write(SceneryBGLTests.Lat(stand.Item3));
                }
            });
            // Eight paths of 20 bytes each: start, end, type, three zero bytes, width 10 and eight
            // zero bytes.
            byte[] paths = SceneryBGLTests.Subrecord(0x001C, 8, w =>
            {
                // Type 6 is given to the five road segments 1 to 6 (the count parked asserts),
                // type 1 to the two taxiway segments through point 0, and the type 3 path runs
                // from taxi point 6 to end index 0, the point the route test reaches as the
                // stand's own.
                foreach (var path in new[] { (1, 2, 6), (2, 3, 6), (3, 4, 6), (4, 5, 6), (5, 6, 6), (1, 0, 1), (0, 6, 1), (6, 0, 3) })
                {
                    w.Write((ushort)path.Item1);
                    w.Write((ushort)path.Item2);
                    w.Write((byte)path.Item3);
                    w.Write(new byte[3]);
                    w.Write(10f);
                    w.Write(new byte[8]);
                }
            });
            // The three subrecords follow each other directly inside one record; Single fails the
            // call unless the reader finds exactly one airport.
            return AirportBGLInfo.Read(SceneryBGLTests.WriteFile(SceneryBGLTests.AirportRecord(taxiPoints.Concat(stands).Concat(paths).ToArray(), icao)), true).Single();
        }

        /// <summary>
        /// Reads the EDDX scenery into a QUAVELIN_Airport: AddBGL registers it,
        /// ReadAirportBGLRecord fills taxi points, paths and stands, and the conversion follows the
        /// read so that the OfType lookups for QUAVELIN_ types in the tests find them.
        /// </summary>
        private static QUAVELIN_Airport airport()
        {
            AirportBGLInfo info = scenery("EDDX");
            QUAVELIN_Airport airport = new QUAVELIN_Airport(info.ICAO);
            airport.AddBGL(info);
            airport.ReadAirportBGLRecord();
            AirportManager.convertAirportClassesToQUAVELINClasses(airport);
            return airport;
        }

        private static QUAVELIN_TaxiwayPoint point(QUAVELIN_Airport airport, int index)
        {
            // The stand has a point of its own whose Index is 0 like taxi point 0, so parking
            // points are excluded to keep Single from matching two.
            return airport.TaxiwayPoints.OfType<QUAVELIN_TaxiwayPoint>().Single(n => n.Index == index && !(n is QUAVELIN_TaxiwayPoint_Parking));
        }

        [Fact]
        public void TaxiRouteFollowsTheSceneryGraphAndKeepsToVehiclePaths()
        {
            QUAVELIN_Airport airport = GroundOperationsTests.airport();
            QUAVELIN_ParkingSpot stand = airport.ParkingSpots.OfType<QUAVELIN_ParkingSpot>().Single(n => n.Number == 1);

            var route = airport.GetShortestPathAstar(point(airport, 1), stand.TaxiwayPoint, false, true);

            // The taxiway 1-0-6 is shorter, yet the route takes the road 1-2-3-4-5-6 and then the
            // parking path to the stand's point, whose Index is 0; a route over the taxiway would
            // read 1, 0, 6, 0.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 0 }, route.Select(n => n.Index));
            Assert.Same(stand.TaxiwayPoint, route.Last());
            // The stand faces south; the comparison rounds to whole degrees.
            Assert.Equal(180, stand.Heading, 0);
        }

        [Fact]
        public void MetarSetsTheAirportsWeatherStatus()
        {
            // No scenery is read: the status here comes from the METAR alone.
            QUAVELIN_Airport airport = new QUAVELIN_Airport("EDDX");

            // 300 m visibility: a runway visual range of 450 m.
            airport.METAR = new METAR_NOAA("EDDX 121050Z 24012KT 0300 FG 12/09 Q1012");
            Assert.Equal(AIRPORT_WEATHER_STATUS.CAT_II, airport.AirportWeatherStatus);
            Assert.False(airport.IsClosed);

            // Visibility 6000 m is good, but heavy thunderstorm rain is a severe condition (see
            // METARTests), and it closes the airport.
            airport.METAR = new METAR_NOAA("EDDX 121150Z 24012KT 6000 +TSRA 12/09 Q1012");
            Assert.Equal(AIRPORT_WEATHER_STATUS.CLOSED, airport.AirportWeatherStatus);
            Assert.True(airport.IsClosed);

            // Each assignment recomputes the status, so the next good report lifts the closure
            // rather than it staying set.
            airport.METAR = new METAR_NOAA("EDDX 121250Z 24012KT CAVOK 12/09 Q1012");
            Assert.Equal(AIRPORT_WEATHER_STATUS.OPEN, airport.AirportWeatherStatus);
            Assert.False(airport.IsClosed);
        }

        [Fact]
        public void AirportWithoutVehicleStandsWaitsForNoVehicles()
        {
            QUAVELIN_Airport airport = new QUAVELIN_Airport("EDDX");

            // Without scenery there are no vehicle parking places; asking for one vehicle still
            // counts as all added at once with none counted, so nothing waits on vehicles that
            // cannot appear.
            airport.SetupVehicleCount(1);

            Assert.True(airport.AllVehicleAdded);
            Assert.Equal(0, airport.CountAllVehicles);
        }

        /// <summary>
        /// A pad reached from its area over A then B: the departure leaves over B and A, then
        /// taxis to the runway and flies the departure.
        /// </summary>
        [Fact]
        public void HelicopterDepartureLeavesThePadTheWayItCameIn()
        {
            QUAVELIN_Airport airport = new QUAVELIN_Airport("EDDX");
            Airport_Helicopter_ParkingArea area = new Airport_Helicopter_ParkingArea();
            Airport_Helicopter_Parking pad = new Airport_Helicopter_Parking() { ParkingArea = area };
            // Taxi-in waypoints in the order they are flown; the departure must use them
            // backwards.
            pad.Waypoints_TaxiIn.AddRange(new[] { new AI_Waypoint() { ID = "A" }, new AI_Waypoint() { ID = "B" } });
            Airport_TaxiInstruction taxi = new Airport_TaxiInstruction() { ID = "DEP1" };
            taxi.Waypoints.Add(new AI_Waypoint() { ID = "TAXI" });
            area.Taxi_Instruction.Add(taxi);
            Airport_Runway runway = new Airport_Runway();
            Airport_FlightInstruction departure = new Airport_FlightInstruction() { ID = "DEP1" };
            departure.Waypoints.Add(new AI_Waypoint() { ID = "OUT" });
            runway.Departures.Add(departure);
            airport.Runways.Add(runway);

            // The ID DEP1 picks both the area's taxi instruction and the runway's departure, and
            // the result joins the reversed taxi-in, the taxi and the departure waypoints in that
            // order.
            Assert.Equal(new[] { "B", "A", "TAXI", "OUT" }, airport.GetWayPointsForParkingAndDepartures("DEP1", pad).Select(n => n.ID));
        }

        /// <summary>
        /// The traffic session at Frankfurt (TrafficTests) with service vehicles switched on, the
        /// injection past its first passes and the simulator reporting this scenery's airport under
        /// the name EDDF, which AirportDB holds.
        /// </summary>
        private static TrafficTests session(FSType fsType)
        {
            TrafficTests session = new TrafficTests();
            session.tcc.FSType = fsType;
            // The same layout as EDDX, under the ICAO the simulator reports.
            session.tcc.airportBGLInfos.Add(scenery("EDDF"));
            // parked takes AIAircraft.Single(), so the session's other traffic sources are stopped
            // before any aircraft is added.
            session.trafficManager.ALRAZO_TrafficManager.Stop();
            session.trafficManager.BGL_TrafficManager.Stop();
            // Lets the manager run its ground operations cycle on the tick.
            session.trafficManager.AirportManager.blockManageGroudOps = false;
            // A global setting that outlives the test; each session sets it again, and
            // VehiclesRemovedAndSwitchedOnAgainAreCreatedAgain switches it off and on.
            Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES = true;
            session.simulator.AddAirport("EDDF");
            return session;
        }

        /// <summary>
        /// One second of the simulator: its replies while the simulation is paused, then its tick
        /// with the simulation running, and the ground operations cycle that tick starts.
        /// </summary>
        private static void cycle(TrafficTests session)
        {
            SimConnectController scc = session.tcc.SimConnectController;
            // While paused, this second only brings the simulator's replies.
            session.oneSecond();
            TrafficTests.set(scc, "SimulationPaused", false);
            session.oneSecond();
            // Pausing again keeps later oneSecond calls outside cycle, as in parked or the range
            // test, from running with the simulation unpaused.
            TrafficTests.set(scc, "SimulationPaused", true);
            // The cycle may still be running when the tick returns: the manager's private flag is
            // read by reflection and polled for up to 10000 ms, and SpinUntil's false on time-out
            // fails the test instead of letting it assert on a cycle in progress.
            FieldInfo busy = typeof(AirportManager).GetField("manageGroundOpsInProgress", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(SpinWait.SpinUntil(() => !(bool)busy.GetValue(session.trafficManager.AirportManager), 10000));
        }

        /// <summary>
        /// HB-JLA, 165 seats, parked on PARKING 1 in the given state, leaving at 07:00, 20 minutes
        /// from now. The simulator moves each vehicle to where it was sent.
        /// </summary>
        private static QUAVELIN_AIAirplane parked(TrafficTests session, string state)
        {
            // Placed at PARKING 1's coordinates with heading 180, on the ground, in the given
            // traffic state.
            uint objectID = session.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, "A320 Lufthansa", "HB-JLA");
            session.simulator.Set(objectID, "PLANE LATITUDE", 49.9996);
            session.simulator.Set(objectID, "PLANE LONGITUDE", 8.0030);
            session.simulator.Set(objectID, "PLANE HEADING DEGREES TRUE", 180.0);
            session.simulator.Set(objectID, "SIM ON GROUND", 1);
            session.simulator.Set(objectID, "AI TRAFFIC STATE", state);
            session.simulator.Set(objectID, "AI TRAFFIC ASSIGNED PARKING", "Ramp 1, medium");
            // One second lets the collector report the object, so it appears in AIAircraft.
            session.oneSecond();
            // Times are minutes: the arrival lands at 360 (06:00) and the following leg leaves at
            // 420 (07:00), the departure the turnaround works towards.
            Registration_Schedule registration = new Registration_Schedule("HB-JLA", new Variation_Installed("A320 Lufthansa", new CombinedDB()["Airbus A320 Neo Asobo"], null, new Flightplan_Installed().Schedule)) { Rotation = 10080 };
            Leg arrival = new Leg(registration) { STD = new FSTime(300, 10080), STA = new FSTime(360, 10080) };
            // Flight_Prevoius links the following leg back to the arrival.
            arrival.Flight_Following = new Leg(registration) { STD = new FSTime(420, 10080), STA = new FSTime(480, 10080), Flight_Prevoius = arrival };
            QUAVELIN_AISimObject_Aviation reported = session.trafficManager.AIAircraft.Single();
            QUAVELIN_AIAirplane aircraft = new QUAVELIN_AIAirplane(reported.AISimObject as AISimObject_Airplane, registration, session.simConnect);
            aircraft.SetupCurrentLeg(arrival);
            aircraft.SetupNextLeg(arrival.Flight_Following);
            // The reported object is swapped for a scheduled aircraft built on the same
            // AISimObject, so the manager serves the scheduled one at the same simulator object.
            session.trafficManager.AIAircraft.Remove(reported);
            session.trafficManager.AIAircraft.Add(aircraft);
            // Four cycles; the test Simulator does not drive vehicles, so after each one every
            // spawned vehicle with a destination is put there, as the simulator would after
            // driving it.
            for (int i = 0; i < 4; i++)
            {
                cycle(session);
                foreach (QUAVELIN_AIGroundVehicle vehicle in session.trafficManager.AIGroundVehicles.Where(n => n.AISimObject != null && n.FinalPosition != null))
                {
                    session.simulator.Set(vehicle.AISimObject.ObjectID, "PLANE LATITUDE", vehicle.FinalPosition.getLAT());
                    session.simulator.Set(vehicle.AISimObject.ObjectID, "PLANE LONGITUDE", vehicle.FinalPosition.getLON());
                }
            }

            // Seven vehicles started on five road segments; the agent's car and the agent, the ramp
            // worker, the docked stairs and the pilot serve the aircraft; all passengers are off.
            QUAVELIN_Turnaround turnaround = aircraft.AssingedParking.Turnaround;
            Assert.Equal(7, aircraft.ManagedAirport.Vehicles.Count);
            Assert.Equal(5, aircraft.ManagedAirport.Taxiways.Count(n => n.Type == 6));
            Assert.True(turnaround.RampAgent_Human.Spawned && turnaround.RampWorker_Vehicle != null && turnaround.FirstFrontStairs.Docked && aircraft.Pilot.Spawned);
            // The ramp agent's car is the one standing on the stand's inner right vehicle spot.
            Assert.Same(turnaround.RampAgent_Vehicle, aircraft.AssingedParking.VehicleParkingSpot_InnerRight.Vehicle);
            // 165 is every seat, so the whole load is off.
            Assert.Equal(165, turnaround.TotalPaxDeboarded);
            return aircraft;
        }

        [WpfFact]
        public void ParkedAircraftGetsItsTurnaroundThroughTheTickAndItsVehiclesGoHomeAfterThePushback()
        {
            TrafficTests session = GroundOperationsTests.session(FSType.MSFS2020);
            QUAVELIN_AIAirplane aircraft = parked(session, "ENGINE_SHUTDOWN");
            QUAVELIN_ParkingSpot stand = aircraft.AssingedParking;
            QUAVELIN_Turnaround turnaround = stand.Turnaround;
            QUAVELIN_AIGroundVehicle stairs = turnaround.FirstFrontStairs;

            // Pushback: the stairs go home, the agent back to the car; then the stand is free.
            session.simulator.Set(aircraft.AISimObject.ObjectID, "AI TRAFFIC STATE", "AIRCRAFT_PUSHBACK");
            cycle(session);
            Assert.Equal(VEHICLE_OPERTAION_STATE.RETURNING, stairs.Operateion_State);
            // The last waypoint sent to the stairs lies at the longitude where they were injected,
            // to six decimals, so they are routed back there.
            Assert.Equal(stairs.InjectionLocation.getLON(), waypoints(session.simulator, stairs).Last().Longitude, 6);
            Assert.Equal(VEHICLE_OPERTAION_STATE.STAND_BY, turnaround.RampAgent_Vehicle.Operateion_State);
            // The stand stays assigned during the pushback.
            Assert.Same(stand, aircraft.AssingedParking);

            // Once the aircraft starts to taxi, the next cycle frees the stand and drops its
            // turnaround on both the stand's and the aircraft's side.
            session.simulator.Set(aircraft.AISimObject.ObjectID, "AI TRAFFIC STATE", "START_TAXI");
            cycle(session);
            Assert.Null(stand.AssignedSimObject);
            Assert.Null(stand.Turnaround);
            Assert.Null(aircraft.AssingedParking);
        }

        /// <summary>
        /// Then the user flies away: the airport leaves the active range, and its vehicles, those
        /// serving the stand too, leave the simulator.
        /// </summary>
        [WpfFact]
        public void Prepar3DAircraftOnItsStandGetsItsTurnaround()
        {
            TrafficTests session = GroundOperationsTests.session(FSType.P3DV5);
            QUAVELIN_AIAirplane aircraft = parked(session, "SLEEP");
            // IDs are taken now, while the vehicles exist, since they are checked after the
            // airport is dropped.
            uint[] vehicles = aircraft.ManagedAirport.Vehicles.Select(n => n.AISimObject.ObjectID).ToArray();
            // Gives the controller a UserControls instance by setting the property's backing field
            // through reflection.
            typeof(SimConnectController).GetField("<UserControls>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(session.tcc.SimConnectController, new UserControls(session.tcc));

            // Latitude 40 puts the user about ten degrees south of the airport, out of the active
            // range.
            session.simulator.Set(session.simulator.UserObjectID, "PLANE LATITUDE", 40.0);
            session.oneSecond();
            // The private timer handler is invoked directly, with null sender and arguments,
            // instead of waiting for its timer.
            typeof(AirportManager).GetMethod("Timer_updateActiveAirports_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(session.trafficManager.AirportManager, new object[] { null, null });

            // None of the captured IDs is left among the simulator's objects, the stand's vehicles
            // included.
            Assert.DoesNotContain(session.simulator.Objects.Keys, vehicles.Contains);
        }

        /// <summary>
        /// The simulator also reports EDDZ, whose scenery is there but which AirportDB lacks: it gets
        /// no ground operations, EDDF still does. EDDM, which AirportDB holds but no scenery has, is
        /// managed all the same.
        /// </summary>
        [WpfFact]
        public void VehiclesRemovedAndSwitchedOnAgainAreCreatedAgain()
        {
            TrafficTests session = GroundOperationsTests.session(FSType.P3DV5);
            session.tcc.airportBGLInfos.Add(scenery("EDDZ"));
            session.simulator.AddAirport("EDDZ");
            session.simulator.AddAirport("EDDM");
            cycle(session);
            cycle(session);
            Assert.Contains(session.trafficManager.AirportManager.ManagedAirports, n => n.ID == "EDDM");
            QUAVELIN_Airport airport = session.trafficManager.AirportManager.ManagedAirports.Single(n => n.ID == "EDDF");
            // Seven vehicles with simulator objects, as in parked.
            Assert.Equal(7, airport.Vehicles.Count(n => n.AISimObject != null));

            // Off while RemoveGroundOpVehicles runs, as when the user switches vehicles off, then
            // on again before the next two cycles.
            Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES = false;
            session.tcc.RemoveGroundOpVehicles();
            Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES = true;
            cycle(session);
            cycle(session);

            // The list is back at seven and each vehicle's object is one the simulator holds, so
            // they were created anew rather than left pointing at removed objects.
            Assert.Equal(7, airport.Vehicles.Count);
            Assert.All(airport.Vehicles, n => Assert.True(session.simulator.Objects.ContainsKey(n.AISimObject.ObjectID)));
        }

        /// <summary>
        /// Reads the waypoint list the test Simulator stores on the vehicle's object as an object
        /// array, in the order it was sent.
        /// </summary>
        private static SIMCONNECT_DATA_WAYPOINT[] waypoints(Simulator simulator, QUAVELIN_AIGroundVehicle vehicle)
        {
            return ((object[])simulator.Objects[vehicle.AISimObject.ObjectID].Vars["AI WAYPOINT LIST"]).Cast<SIMCONNECT_DATA_WAYPOINT>().ToArray();
        }
    }
}
