using System;
using System.IO;
using System.Linq;
using GaltaRa.Common.Aviation.Weather;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.Interface.P3D;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.AirportTraffic;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Controller;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace GaltaRa.Tests.Airports
{
    /// <summary>
    /// Airport EDDX from a scenery file made here: a vehicle road from point 1 east over 2 to 5
    /// and south to 6, where the parking path of stand PARKING 1 (a ramp without jetway, facing
    /// south) starts; a taxiway 1-0-6, shorter than the road; a vehicle parking place right in
    /// front of the stand.
    /// </summary>
    [Collection("Simulator")]
    public class GroundOperationsTests
    {
        private static readonly double[,] points = { { 50.0000, 8.0000 }, { 50.0010, 8.0000 }, { 50.0010, 8.0010 }, { 50.0010, 8.0020 }, { 50.0010, 8.0030 }, { 50.0010, 8.0040 }, { 50.0000, 8.0030 } };

        private static QUAVELIN_Airport airport()
        {
            byte[] taxiPoints = SceneryBGLTests.Subrecord(0x001A, 7, w =>
            {
                for (int i = 0; i < 7; i++)
                {
                    w.Write(1);
                    w.Write(SceneryBGLTests.Lon(points[i, 1]));
                    w.Write(SceneryBGLTests.Lat(points[i, 0]));
                }
            });
            byte[] stands = SceneryBGLTests.Subrecord(0x003D, 2, w =>
            {
                // PARKING 1, RAMP_GA_MEDIUM, and PARKING 2, vehicle parking.
                foreach (var stand in new[] { (1 | (3 << 8) | (1 << 12), 20f, 49.9996, 8.0030), (1 | (13 << 8) | (2 << 12), 5f, 49.9995, 8.0029) })
                {
                    w.Write((uint)stand.Item1);
                    w.Write(stand.Item2);
                    w.Write(new byte[20]);
                    w.Write(SceneryBGLTests.Lon(stand.Item4));
                    w.Write(SceneryBGLTests.Lat(stand.Item3));
                }
            });
            byte[] paths = SceneryBGLTests.Subrecord(0x001C, 8, w =>
            {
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
            AirportBGLInfo info = AirportBGLInfo.Read(SceneryBGLTests.WriteFile(SceneryBGLTests.AirportRecord(taxiPoints.Concat(stands).Concat(paths).ToArray())), true).Single();
            QUAVELIN_Airport airport = new QUAVELIN_Airport(info.ICAO);
            airport.AddBGL(info);
            airport.ReadAirportBGLRecord();
            AirportManager.convertAirportClassesToQUAVELINClasses(airport);
            return airport;
        }

        private static QUAVELIN_TaxiwayPoint point(QUAVELIN_Airport airport, int index)
        {
            return airport.TaxiwayPoints.OfType<QUAVELIN_TaxiwayPoint>().Single(n => n.Index == index && !(n is QUAVELIN_TaxiwayPoint_Parking));
        }

        [Fact]
        public void TaxiRouteFollowsTheSceneryGraphAndKeepsToVehiclePaths()
        {
            QUAVELIN_Airport airport = GroundOperationsTests.airport();
            QUAVELIN_ParkingSpot stand = airport.ParkingSpots.OfType<QUAVELIN_ParkingSpot>().Single(n => n.Number == 1);

            var route = airport.GetShortestPathAstar(point(airport, 1), stand.TaxiwayPoint, false, true);

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 0 }, route.Select(n => n.Index));
            Assert.Same(stand.TaxiwayPoint, route.Last());
            Assert.Equal(180, stand.Heading, 0);
        }

        [Fact]
        public void MetarSetsTheAirportsWeatherStatus()
        {
            QUAVELIN_Airport airport = new QUAVELIN_Airport("EDDX");

            // 300 m visibility: a runway visual range of 450 m.
            airport.METAR = new METAR_NOAA("EDDX 121050Z 24012KT 0300 FG 12/09 Q1012");
            Assert.Equal(AIRPORT_WEATHER_STATUS.CAT_II, airport.AirportWeatherStatus);
            Assert.False(airport.IsClosed);

            airport.METAR = new METAR_NOAA("EDDX 121150Z 24012KT 6000 +TSRA 12/09 Q1012");
            Assert.Equal(AIRPORT_WEATHER_STATUS.CLOSED, airport.AirportWeatherStatus);
            Assert.True(airport.IsClosed);
        }

        /// <summary>
        /// ManageGroundOperations needs WPF's dispatcher, which does not run here, so the test takes
        /// the steps of its cycles for one stand: the aircraft gets its stand, a turnaround and the
        /// vehicles it needs 45 minutes before departure; the vehicles left at the pushback go home.
        /// </summary>
        [Fact]
        public void AircraftOnItsStandGetsItsVehiclesWhichGoHomeAfterThePushback()
        {
            Simulator simulator = new Simulator();
            Simulator.Current = simulator;
            SimConnect_P3D simConnect = new SimConnect_P3D();
            simConnect.Connect(IntPtr.Zero, 0x4032);
            simConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_1sec, "1sec");
            AICollector collector = new AICollector(simConnect);
            simConnect.RecvAssignedObjectId += (s, e) => AirportManager.BindCreatedObject(simConnect, collector, e as RECV_ASSIGNED_OBJECT_ID);
            Action oneSecond = () =>
            {
                simulator.TriggerEvent("1sec");
                simConnect.ReceiveMessage();
            };
            QUAVELIN_Airport airport = GroundOperationsTests.airport();
            QUAVELIN_ParkingSpot stand = airport.ParkingSpots.OfType<QUAVELIN_ParkingSpot>().Single(n => n.Number == 1);

            // The fleet at the start of the road, created as the spawn loop creates it.
            QUAVELIN_AIGroundVehicle_Stairs stairs = new QUAVELIN_AIGroundVehicle_Stairs(airport, simConnect) { Title = "VEH_Stairs" };
            QUAVELIN_AIGroundVehicle_Fuerltruck fuel = new QUAVELIN_AIGroundVehicle_Fuerltruck(airport, simConnect) { Title = "VEH_Fuel_Truck" };
            QUAVELIN_AIGroundVehicle_RampAgent car = new QUAVELIN_AIGroundVehicle_RampAgent(airport, simConnect) { Title = "VEH_Ramp_Agent_Car" };
            string agent = MSFSFltsimTitleBuilder.GetTitle(HUMAN_TYPE.RAMP_AGENT, "Summer", "EDDX", new Random(1));
            car.RampAgent_Human = new QUAVELIN_AIHuman_RampAgent(car, simConnect) { Title = agent };
            foreach (QUAVELIN_AIGroundVehicle vehicle in new QUAVELIN_AIGroundVehicle[] { stairs, fuel, car })
            {
                vehicle.InjectionLocation = point(airport, 1).Location;
                airport.Vehicles.Add(vehicle);
                QUAVELIN_GroundVehicle.Requested(vehicle, simConnect);
                simConnect.AICreateSimulatedObject(vehicle.Title, new DATA_INITPOSITION { Latitude = points[1, 0], Longitude = points[1, 1], OnGround = 1 }, REQUEST_IDENTIFIER_QUAVELIN.REQUEST_ADD_SIMOBJECT_GROUNDVEHICLE);
            }

            // An aircraft on the stand after its arrival; on the ground for 60 minutes, so it needs fuel.
            uint objectID = simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, "A320 Lufthansa", "D-AIPA");
            simulator.Set(objectID, "PLANE LATITUDE", 49.9996);
            simulator.Set(objectID, "PLANE LONGITUDE", 8.0030);
            simulator.Set(objectID, "PLANE HEADING DEGREES TRUE", 180.0);
            simulator.Set(objectID, "SIM ON GROUND", 1);
            simulator.Set(objectID, "AI TRAFFIC STATE", "ENGINE_SHUTDOWN");
            simulator.Set(objectID, "AI TRAFFIC ASSIGNED PARKING", "Ramp 1, medium");
            oneSecond();
            Registration_Schedule registration = new Registration_Schedule("D-AIPA", new Variation_Installed("A320 Lufthansa", null, null, new Flightplan_Installed().Schedule)) { Rotation = 1440 };
            Leg arrival = new Leg(registration) { STD = new FSTime(480, 1440), STA = new FSTime(540, 1440) };
            Leg departure = new Leg(registration) { STD = new FSTime(600, 1440), STA = new FSTime(660, 1440), Flight_Prevoius = arrival };
            QUAVELIN_AIAirplane aircraft = new QUAVELIN_AIAirplane(collector.AIObjects.OfType<AISimObject_Airplane>().Single(), registration, simConnect);

            AirportManager.AssignParkingSpots(airport, new[] { aircraft }.ToList<QUAVELIN_AISimObject_Aviation>());
            Assert.Same(aircraft, stand.AssignedSimObject);
            stand.Turnaround = new QUAVELIN_Turnaround(aircraft, new QUAVELIN_Leg(arrival), new QUAVELIN_Leg(departure), TURNAROUND_TYPE.FULL_SERVIVE);
            airport.SetupVehicleCount(1);
            Assert.True(stand.Turnaround.RequiresRampAgent(45) && stand.Turnaround.RequiresFrontStairs() && stand.Turnaround.RequiresFuel(45) && stand.Turnaround.IsReadyForFuel(45));
            AirportManager.SendRampAgentToGate(aircraft);
            AirportManager.SendFirstFrontStairsToGate(aircraft);
            AirportManager.SendFuelTruckToGate(aircraft);

            // Each drives along the road and the stand's entry to its place at the aircraft.
            Assert.Equal(new object[] { car, stairs, fuel }, new object[] { stand.Turnaround.RampAgent_Vehicle, stand.Turnaround.FirstFrontStairs, stand.Turnaround.Fuerltruck });
            foreach (QUAVELIN_AIGroundVehicle vehicle in new QUAVELIN_AIGroundVehicle[] { stairs, fuel, car })
            {
                SIMCONNECT_DATA_WAYPOINT[] route = waypoints(simulator, vehicle);
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }.Select(n => points[n, 1]), route.Take(6).Select(n => Math.Round(n.Longitude, 4)));
                Assert.Equal(vehicle.FinalPosition.getLAT(), route.Last().Latitude);
                Assert.Same(stand, vehicle.ParkingSpot);
            }
            Assert.True(stand.VehicleParkingSpot_InnerRight.Location.distance(car.FinalPosition) < QUAVELIN_ParkingSpot.Metre);
            Assert.Same(car, stand.VehicleParkingSpot_InnerRight.Vehicle);

            // At its place the ramp agent gets out.
            foreach (QUAVELIN_AIGroundVehicle vehicle in new QUAVELIN_AIGroundVehicle[] { stairs, car })
            {
                simulator.Set(vehicle.AISimObject.ObjectID, "PLANE LATITUDE", vehicle.FinalPosition.getLAT());
                simulator.Set(vehicle.AISimObject.ObjectID, "PLANE LONGITUDE", vehicle.FinalPosition.getLON());
            }
            oneSecond();
            Assert.True(car.RampAgent_Human.Spawned);
            Assert.Same(car.RampAgent_Human, stand.Turnaround.RampAgent_Human);
            Assert.Contains(simulator.Sent, n => (string)n[0] == "AICreateSimulatedObject" && (string)n[1] == agent);

            // Pushback: the stairs go home, the agent back to the car; then the stand is free.
            simulator.Set(objectID, "AI TRAFFIC STATE", "AIRCRAFT_PUSHBACK");
            oneSecond();
            AirportManager.AssignParkingSpots(airport, new[] { aircraft }.ToList<QUAVELIN_AISimObject_Aviation>());
            stand.Turnaround.FirstFrontStairs.SetInactiveDuty();
            AirportManager.ReturnRampAgentToCar(stand);
            Assert.Equal(VEHICLE_OPERTAION_STATE.RETURNING, stairs.Operateion_State);
            Assert.Equal(new[] { 6, 5, 4, 3, 2, 1, 1 }.Select(n => points[n, 1]), waypoints(simulator, stairs).Select(n => Math.Round(n.Longitude, 4)));
            Assert.Equal(VEHICLE_OPERTAION_STATE.STAND_BY, car.Operateion_State);
            Assert.Same(stand, aircraft.AssingedParking);

            simulator.Set(objectID, "AI TRAFFIC STATE", "START_TAXI");
            oneSecond();
            AirportManager.AssignParkingSpots(airport, new[] { aircraft }.ToList<QUAVELIN_AISimObject_Aviation>());
            Assert.Null(stand.AssignedSimObject);
            Assert.Null(aircraft.AssingedParking);
        }

        private static SIMCONNECT_DATA_WAYPOINT[] waypoints(Simulator simulator, QUAVELIN_AIGroundVehicle vehicle)
        {
            return ((object[])simulator.Objects[vehicle.AISimObject.ObjectID].Vars["AI WAYPOINT LIST"]).Cast<SIMCONNECT_DATA_WAYPOINT>().ToArray();
        }
    }
}
