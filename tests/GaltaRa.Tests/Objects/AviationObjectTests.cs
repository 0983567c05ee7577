/*
 * Runs the program's AI aircraft and timetable objects against a scripted simulator. The
 * constructor makes a new Simulator the Current one, connects SimConnect_P3D, subscribes the 1sec
 * event and builds an AICollector over the connection. moveTo writes a position, fires 1sec and
 * pumps one message, so the collector and the aircraft objects see the new state. Each test then
 * checks the simulator's variables or the objects' properties.
 */
using System;
using System.Linq;
using GaltaRa.Common.Aviation.Airports;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface.P3D;
using GaltaRa.Connector.SimObject;
using GaltaRa.Tests.Flightplans;
using GaltaRa.TrafficController.Classes.Objects;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Timetable;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace GaltaRa.Tests.Objects
{
    /// <summary>
    /// The program's AI aircraft over the SimConnect stand-in, which the tests play as the simulator.
    /// </summary>
    [Collection("Simulator")]
    public class AviationObjectTests
    {
        /// <summary>
        /// Simulator.Current is static, so these tests share the xUnit collection Simulator, which
        /// stops them from running in parallel with each other.
        /// </summary>
        private readonly Simulator simulator = new Simulator();
        private readonly SimConnect_P3D simConnect = new SimConnect_P3D();
        private readonly AICollector collector;

        public AviationObjectTests()
        {
            Simulator.Current = this.simulator;
            this.simConnect.Connect(IntPtr.Zero, 0x4032);
            // moveTo fires this event by the name 1sec; that is how reports reach the collector.
            this.simConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_1sec, "1sec");
            this.collector = new AICollector(this.simConnect);
        }

        private static Registration_Schedule registration(int rotation)
        {
            // The rotation is the same 1440 passed to every FSTime here; the variation wraps a new
            // flightplan's schedule, with its other arguments null.
            return new Registration_Schedule("D-HABC", new Variation_Installed("EC135", null, null, new Flightplan_Installed().Schedule)) { Rotation = rotation };
        }

        /// <summary>
        /// A helicopter the simulator reports at the position, airborne.
        /// </summary>
        private QUAVELIN_AIHelicopter helicopter(Registration_Schedule registration)
        {
            // The object must be reported once before the collector lists it. Single throws unless
            // there is exactly one AI object, so each test creates only one.
            uint objectID = this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.HELICOPTER, "EC135", "D-HABC");
            this.moveTo(objectID, 0, 0);
            return new QUAVELIN_AIHelicopter((AISimObject_Helicopter)this.collector.AIObjects.Single(), registration, this.simConnect);
        }

        private void moveTo(uint objectID, double lat, double lon)
        {
            // Both coordinates are written before the event, so one report carries the whole
            // position; tests assert right after moveTo returns.
            this.simulator.Set(objectID, "PLANE LATITUDE", lat);
            this.simulator.Set(objectID, "PLANE LONGITUDE", lon);
            this.simulator.TriggerEvent("1sec");
            this.simConnect.ReceiveMessage();
        }

        [Fact]
        public void LightChangeSetsTheLightOnTheSimulatorsObject()
        {
            QUAVELIN_AIHelicopter helicopter = this.helicopter(registration(1440));
            // Reads the variable straight from the simulator's object, so the test checks what was
            // sent rather than the helicopter's own state.
            Func<string, object> light = name => this.simulator.Objects[helicopter.AISimObject.ObjectID].Vars[name];

            helicopter.PreparForTakeoff();
            // Compared as boxed objects, so the lights must be written as the doubles 1.0 and 0.0;
            // an int 1 would not be equal.
            Assert.Equal(new object[] { 1.0, 1.0, 1.0 }, new[] { light("LIGHT BEACON ON"), light("LIGHT STROBE ON"), light("LIGHT LANDING ON") });

            helicopter.PreparForParking();
            Assert.Equal(new object[] { 0.0, 0.0, 0.0 }, new[] { light("LIGHT BEACON ON"), light("LIGHT STROBE ON"), light("LIGHT LANDING ON") });
        }

        [Fact]
        public void AirplaneAdvancesFromItsLegToTheNextAtTheDelayedDeparture()
        {
            Airport frankfurt = FlightplanPackTests.Airport("EDDF", 50, 8.5);
            Airport munich = FlightplanPackTests.Airport("EDDM", 48.3, 11.8);
            Registration_Schedule registration = AviationObjectTests.registration(1440);
            // Times are in minutes: outbound runs 600–700 and inbound 760–860. Each names the
            // other as previous, closing the rotation into a loop.
            Leg outbound = new Leg(registration) { DepartureAirport = frankfurt, ArrivalAirport = munich, STD = new FSTime(600, 1440), STA = new FSTime(700, 1440), Flightnumber = "100" };
            Leg inbound = new Leg(registration) { DepartureAirport = munich, ArrivalAirport = frankfurt, STD = new FSTime(760, 1440), STA = new FSTime(860, 1440), Flightnumber = "101", Flight_Prevoius = outbound };
            outbound.Flight_Prevoius = inbound;
            QUAVELIN_AIAirplane airplane = new QUAVELIN_AIAirplane(registration);
            string raised = null;
            airplane.PropertyChanged += (s, e) => raised = e.PropertyName;

            // 650 lies inside outbound's 600–700 window. 720 lies in the gap between the legs, so
            // once outbound is current there is no current leg.
            Assert.Same(outbound, airplane.GetCurrentLeg(650));
            airplane.SetupCurrentLeg(outbound);
            Assert.Null(airplane.GetCurrentLeg(720));

            // GetNextLeg(720) yields inbound, as the ICAO and flight number checks below show.
            airplane.SetupNextLeg(airplane.GetNextLeg(720));
            airplane.Departure_Delay = new QUAVELIN_DELAY() { Reason = QUAVELIN_DELAY_REASON.AIRLINE_OPERATIONS, Timespan = new TimeSpan(0, 15, 0) };
            // raised keeps only the last name, so the delay setter's notification must be the last
            // one raised.
            Assert.Equal("Departure_Delay", raised);
            // The 15-minute delay shifts both times: ETD 760 + 15 = 775 and ETA 860 + 15 = 875.
            Assert.Equal(new object[] { "EDDM", "EDDF", "101", 775, 875 }, new object[] { airplane.DepartureICAO, airplane.DestinationICAO, airplane.Flightnumber, airplane.ETD.MinutesTotal, airplane.ETA.MinutesTotal });
            Assert.False(airplane.IsReadyForDeparture(720));
            // Readiness starts exactly at the delayed ETD: 774 is false, 775 is true, and later
            // times stay true.
            Assert.False(airplane.IsReadyForDeparture(774));
            Assert.True(airplane.IsReadyForDeparture(775));
            Assert.True(airplane.IsReadyForDeparture(800));

            airplane.SetupCurrentLeg(inbound);
            // Making the next leg current also clears NextLeg and the delay.
            Assert.Same(inbound, airplane.CurrentLeg.Leg);
            Assert.Null(airplane.NextLeg);
            Assert.Null(airplane.Departure_Delay);
        }

        [Fact]
        public void HelicopterFliesItsRouteToTheLandingWaypointThenOnToTheEnd()
        {
            Registration_Schedule registration = AviationObjectTests.registration(1440);
            // A, B and C lie on the equator at longitudes 0, 0.1 and 0.3; B carries a 120-second
            // landing.
            LANVORARouteFile route = FlightplanPackTests.Route(FlightplanPackTests.Airport("A", 0, 0), FlightplanPackTests.Airport("B", 0, 0.1), FlightplanPackTests.Airport("C", 0, 0.3));
            route.Waypoints[1].WaypointOption = new LANVORARoute_Waypoint_Option() { Operation = LANVORARoute_Waypoint_Operation.LAND_IN_SECONDS, TotalSeconds = 120 };
            QUAVELIN_AIHelicopter helicopter = this.helicopter(registration);
            helicopter.SetupCurrentLeg(new Leg(registration) { STD = new FSTime(600, 1440), STA = new FSTime(630, 1440), LANVORARoute = route });

            // Starting from waypoint 0, the plan is cut at the landing waypoint. Only B is sent,
            // flagged ON_GROUND, and its index 1 and wait time are kept on the helicopter.
            helicopter.SetFlightplanForHelicopter_Flight(0);
            Assert.Equal(new[] { "B" }, helicopter.Waypoints.Select(n => n.ID));
            Assert.Equal(new object[] { 1, 120, LANVORARoute_Waypoint_Operation.LAND_IN_SECONDS }, new object[] { helicopter.waypointIDWithSpecialOperation, helicopter.waypointWaitTimeInSec, helicopter.WaypointOperation });
            SIMCONNECT_DATA_WAYPOINT sent = Assert.IsType<SIMCONNECT_DATA_WAYPOINT>(Assert.Single((object[])this.simulator.Objects[helicopter.AISimObject.ObjectID].Vars["AI WAYPOINT LIST"]));
            // The flags are compared inside a double array, so the enum is cast and the sent flags
            // converted to double.
            Assert.Equal(new[] { 0, 0.1, (double)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND }, new[] { sent.Latitude, sent.Longitude, sent.Flags });

            // Halfway to B the status is en route; arriving at B's position switches it to the
            // landing state.
            this.moveTo(helicopter.AISimObject.ObjectID, 0, 0.05);
            Assert.Equal(AI_HELICOPTER_TRAFFIC_STATUS.FLYING_ENROUTE, helicopter.HelicopterStatus);
            this.moveTo(helicopter.AISimObject.ObjectID, 0, 0.1);
            Assert.Equal(AI_HELICOPTER_TRAFFIC_STATUS.LANDING_WAYPOINT, helicopter.HelicopterStatus);

            // Resuming from the landing waypoint's index sends the rest of the route, here only C.
            // Reaching C gives the last-waypoint status.
            helicopter.SetFlightplanForHelicopter_Flight(helicopter.waypointIDWithSpecialOperation);
            Assert.Equal(new[] { "C" }, helicopter.Waypoints.Select(n => n.ID));
            this.moveTo(helicopter.AISimObject.ObjectID, 0, 0.3);
            Assert.Equal(AI_HELICOPTER_TRAFFIC_STATUS.FLYING_LAST_WAYPOINT, helicopter.HelicopterStatus);
        }

        /// <summary>
        /// A departure on the board whose aircraft is at its gate: the entry follows the aircraft's
        /// delay, and once the aircraft is taken off the board its reports no longer reach it.
        /// </summary>
        [Fact]
        public void BoardEntryFollowsItsAircraftsDelayUntilTheAircraftLeavesIt()
        {
            Registration_Schedule registration = AviationObjectTests.registration(1440);
            Leg leg = new Leg(registration) { DepartureAirport = FlightplanPackTests.Airport("EDDF", 50, 8.5), ArrivalAirport = FlightplanPackTests.Airport("EDDM", 48.3, 11.8), STD = new FSTime(600, 1440), STA = new FSTime(700, 1440) };
            uint objectID = this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, "EC135", "D-HABC");
            // The gate state is set before the first report, so the collector's first view of the
            // object already has it.
            this.simulator.Set(objectID, "AI TRAFFIC STATE", "ASSIGN_GATE_COMPLETED");
            this.moveTo(objectID, 50, 8.5);
            QUAVELIN_AIAirplane airplane = new QUAVELIN_AIAirplane((AISimObject_Airplane)this.collector.AIObjects.Single(), registration, this.simConnect);
            LiveTimetableEntry entry = new LiveTimetableEntry(leg, TimetableEntryType.DEPARTING) { LiveObject = airplane };
            // Setting the 20-minute delay on the aircraft alone turns the entry DELAYED, with no
            // call on the entry.
            Assert.Equal(LiveTimetableTrafficState.ONTIME, entry.TimetableState);

            airplane.Departure_Delay = new QUAVELIN_DELAY() { Reason = QUAVELIN_DELAY_REASON.TECHNICAL, Timespan = new TimeSpan(0, 20, 0) };
            Assert.Equal(LiveTimetableTrafficState.DELAYED, entry.TimetableState);

            // After detaching, a PUSHBACK state is reported and pumped; the entry must still read
            // DELAYED.
            entry.LiveObject = null;
            this.simulator.Set(objectID, "AI TRAFFIC STATE", "PUSHBACK");
            this.moveTo(objectID, 50, 8.5);
            Assert.Equal(LiveTimetableTrafficState.DELAYED, entry.TimetableState);
        }
    }
}
