/*
 * Drives the connector's SimConnect_AIG classes against the test Simulator, whose variables and
 * events the tests set and trigger by hand. connect opens a P3D or MSFS2020 connection and
 * subscribes the 1sec event; oneSecond triggers that event and calls ReceiveMessage once, which
 * dispatches the queued replies to the collectors and handlers registered beforehand. Each test
 * sets simulator variables, runs a second and checks what AICollector, SimTime, UserPosition,
 * FacilityCollector or the observer made of them, or what was written or sent to the simulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.Facilities;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.Interface.MSFS;
using GaltaRa.Connector.Interface.P3D;
using GaltaRa.Connector.SimObject;
using GaltaRa.Connector.Time;
using GaltaRa.Connector.View.Observers;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace GaltaRa.Tests.Connector
{
    /// <summary>
    /// The connector over the SimConnect stand-in, which the tests play as the simulator. Each test
    /// connects to a fresh Simulator.Current, so the tests that use it run one after another.
    /// </summary>
    [Collection("Simulator")]
    public class ConnectorTests
    {
        /// <summary>
        /// Made Current in the constructor, before connect runs, so every connection in a test goes
        /// to this instance.
        /// </summary>
        private readonly Simulator simulator = new Simulator();

        public ConnectorTests()
        {
            Simulator.Current = this.simulator;
        }

        /// <summary>
        /// Connects and subscribes the 1sec event, as SimConnectController does.
        /// </summary>
        private static T connect<T>() where T : SimConnect_AIG, new()
        {
            T simConnect = new T();
            simConnect.Connect(IntPtr.Zero, 0x4032);
            simConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_1sec, "1sec");
            return simConnect;
        }

        private void oneSecond(SimConnect_AIG simConnect)
        {
            // Nothing reaches the handlers until ReceiveMessage dispatches what the trigger
            // queued.
            this.simulator.TriggerEvent("1sec");
            simConnect.ReceiveMessage();
        }

        [Fact]
        public void CreatedAircraftGetsItsObjectIdAndFollowsTheReportedStateAndPosition()
        {
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            AICollector collector = new AICollector(simConnect);
            RECV_ASSIGNED_OBJECT_ID assigned = null;
            simConnect.RecvAssignedObjectId += (s, e) => assigned = e as RECV_ASSIGNED_OBJECT_ID;

            simConnect.AICreateParkedATCAircraft("Airbus A320 Lufthansa", "D-AIPA", "EDDF", RequestIdentifier.QUAVELIN_TrafficManager);
            // The assigned object ID arrives through ReceiveMessage, carrying the request ID of
            // this creation call.
            simConnect.ReceiveMessage();
            Assert.Equal((uint)RequestIdentifier.QUAVELIN_TrafficManager, assigned.RequestID);

            this.simulator.Set(assigned.ObjectID, "PLANE LATITUDE", 50.03);
            this.simulator.Set(assigned.ObjectID, "PLANE LONGITUDE", 8.57);
            this.simulator.Set(assigned.ObjectID, "SIM ON GROUND", 1);
            // State strings are the simulator's text, mapped to AI_TRAFFIC_STATE values: taxi out
            // becomes TAXI_OUT.
            this.simulator.Set(assigned.ObjectID, "AI TRAFFIC STATE", "taxi out");
            this.oneSecond(simConnect);

            // The created aircraft comes back as an AISimObject_Airplane with the title and tail
            // number it was created with.
            AISimObject_Airplane airplane = Assert.IsType<AISimObject_Airplane>(Assert.Single(collector.AIObjects));
            Assert.Equal(assigned.ObjectID, airplane.ObjectID);
            Assert.Equal("Airbus A320 Lufthansa", airplane.TITLE);
            Assert.Equal("D-AIPA", airplane.ATC_ID);
            Assert.Equal(AI_TRAFFIC_STATE.TAXI_OUT, airplane.AI_TRAFFIC_STATE);
            Assert.False(airplane.IsAirborn);

            List<string> changes = new List<string>();
            airplane.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // Latitude, altitude and ground flag change together with the state.
            this.simulator.Set(assigned.ObjectID, "PLANE LATITUDE", 50.05);
            this.simulator.Set(assigned.ObjectID, "PLANE ALTITUDE", 1200.0);
            this.simulator.Set(assigned.ObjectID, "SIM ON GROUND", 0);
            this.simulator.Set(assigned.ObjectID, "AI TRAFFIC STATE", "T&G depart");
            this.oneSecond(simConnect);

            // Three position variables raise a single CurrentLocation change and the state a
            // second one, while IsAirborn, though it flips, raises none; each second's update adds
            // one entry to Positions, two by now.
            Assert.Equal(new[] { "CurrentLocation", "AI_TRAFFIC_STATE" }, changes);
            Assert.Equal(AI_TRAFFIC_STATE.TG_DEPART, airplane.AI_TRAFFIC_STATE);
            Assert.True(airplane.IsAirborn);
            Assert.Equal(50.05, airplane.CurrentLocation.getLAT());
            Assert.Equal(1200.0, airplane.CurrentLocation.getELEV());
            Assert.Equal(2, airplane.Positions.Count);
        }

        [Fact]
        public void CollectorDropsObjectsNoLongerReportedAndKeepsTheOthers()
        {
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            AICollector collector = new AICollector(simConnect);
            simConnect.AICreateParkedATCAircraft("A", "D-AAAA", "EDDF", RequestIdentifier.QUAVELIN_TrafficManager);
            simConnect.AICreateNonATCAircraft("B", "D-BBBB", new DATA_INITPOSITION { Latitude = 50, Longitude = 8, OnGround = 1 }, RequestIdentifier.QUAVELIN_TrafficManager);
            // A ground object added by the simulator itself, not through the connector.
            uint vehicle = this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.GROUND, "Catering", "");
            this.oneSecond(simConnect);
            Assert.Equal(3, collector.AIObjects.Count);
            // Objects other than aircraft stay plain AISimObject; IsType checks the exact type.
            Assert.IsType<AISimObject>(collector.AIObjects.Single(n => n.ObjectID == vehicle));

            uint first = collector.AIObjects.Single(n => n.TITLE == "A").ObjectID;
            // After the removal request, the object leaves the collector once the next second's
            // report no longer has it.
            simConnect.AIRemoveObject(first, RequestIdentifier.QUAVELIN_TrafficManager_Remove);
            this.oneSecond(simConnect);
            Assert.Equal(new[] { "B", "Catering" }, collector.AIObjects.Select(n => n.TITLE).OrderBy(n => n));

            simConnect.AIRemoveObject(collector.AIObjects.Single(n => n.TITLE == "B").ObjectID, RequestIdentifier.QUAVELIN_TrafficManager_Remove);
            this.oneSecond(simConnect);
            // The ground vehicle survives both removals.
            Assert.Equal(vehicle, Assert.Single(collector.AIObjects).ObjectID);
        }

        [Fact]
        public void SimTimeRaisesCurrentSimTimeFromTheSimulatorsClock()
        {
            SimConnect_MSFS2020 simConnect = connect<SimConnect_MSFS2020>();
            SimTime simTime = new SimTime(simConnect);
            List<EventArgs> events = new List<EventArgs>();
            simConnect.RecvEvent += (s, e) => events.Add(e);
            string raised = null;
            simTime.PropertyChanged += (s, e) => raised = e.PropertyName;

            this.simulator.Set(this.simulator.UserObjectID, "ZULU YEAR", 2024);
            this.simulator.Set(this.simulator.UserObjectID, "ZULU MONTH OF YEAR", 2);
            this.simulator.Set(this.simulator.UserObjectID, "ZULU DAY OF MONTH", 29);
            // ZULU TIME is seconds since midnight: 12 × 3600 + 34 × 60 + 56 = 45296, read as
            // 12:34:56 UTC on 29 February 2024.
            this.simulator.Set(this.simulator.UserObjectID, "ZULU TIME", 12 * 3600 + 34 * 60 + 56.0);
            this.simulator.Set(this.simulator.UserObjectID, "TIME OF DAY", 3);
            this.oneSecond(simConnect);

            Assert.Equal("CurrentSimTime", raised);
            Assert.Equal(new DateTime(2024, 2, 29, 12, 34, 56, DateTimeKind.Utc), simTime.CurrentSimTime);
            Assert.Equal(3, simTime.CurrentTimeOfDay);
            // The 1sec event reaches RecvEvent once, as the MSFS2020 event type.
            Assert.IsType<RECV_EVENT_MSFS2020>(Assert.Single(events));
        }

        [Fact]
        public void PauseEventCarriesItsIdAndState()
        {
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            simConnect.SubscribeToSystemEvent(EventIdentifier.TrafficController_Pause, "Pause");
            RECV_EVENT received = null;
            simConnect.RecvEvent += (s, e) => received = e as RECV_EVENT;

            // The second argument arrives as the event's Data.
            this.simulator.TriggerEvent("Pause", 1);
            simConnect.ReceiveMessage();

            Assert.Equal((uint)EventIdentifier.TrafficController_Pause, received.EventID);
            Assert.Equal(1u, received.Data);
        }

        [Fact]
        public void UserPositionFollowsTheUsersAircraft()
        {
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            UserPosition userPosition = new UserPosition(simConnect);
            string raised = null;
            userPosition.PropertyChanged += (s, e) => raised = e.PropertyName;

            this.simulator.Set(this.simulator.UserObjectID, "PLANE LATITUDE", 47.46);
            this.simulator.Set(this.simulator.UserObjectID, "PLANE LONGITUDE", 8.55);
            this.simulator.Set(this.simulator.UserObjectID, "PLANE ALTITUDE", 1416.0);
            // All three coordinates come in one update that raises CurrentUserPosition.
            this.oneSecond(simConnect);

            Assert.Equal("CurrentUserPosition", raised);
            Assert.Equal(47.46, userPosition.CurrentUserPosition.Latitude);
            Assert.Equal(8.55, userPosition.CurrentUserPosition.Longitude);
            Assert.Equal(1416.0, userPosition.CurrentUserPosition.Altitude);
        }

        [Fact]
        public void SetDataWritesTheValueToTheObjectsVariable()
        {
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            uint objectID = this.simulator.AddObject(SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT, "A", "D-AAAA");

            // Values are stored as doubles under the variable name each SetDataIdentifier stands
            // for: 1 and 2 become 1.0 and 2.0.
            simConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_LANDING_ON, objectID, 0, 1);
            simConnect.SetDataOnSimObject(SetDataIdentifier.FLAPS_HANDLE_INDEX, objectID, 0, 2);

            Assert.Equal(1.0, this.simulator.Objects[objectID].Vars["LIGHT LANDING ON"]);
            Assert.Equal(2.0, this.simulator.Objects[objectID].Vars["FLAPS HANDLE INDEX"]);
        }

        [Fact]
        public void FacilityCollectorListsAirportsAndEndsOrFailsTheirDataRequest()
        {
            // An airport present before the connection is listed by the first ReceiveMessage;
            // LSZB, added later, by the next, after LSZH.
            this.simulator.AddAirport("LSZH");
            SimConnect_MSFS2020 simConnect = connect<SimConnect_MSFS2020>();
            FacilityCollector collector = new FacilityCollector(simConnect);
            List<EventArgs> ends = new List<EventArgs>();
            List<RECV_EXCEPTION> exceptions = new List<RECV_EXCEPTION>();
            simConnect.RecvFacilityDataEnd += (s, e) => ends.Add(e);
            simConnect.RecvException += (s, e) => exceptions.Add(e as RECV_EXCEPTION);
            simConnect.ReceiveMessage();
            this.simulator.AddAirport("LSZB");
            simConnect.ReceiveMessage();
            Assert.Equal(new[] { "LSZH", "LSZB" }, collector.ICAOCodes);

            // A known airport ends its data request with one end message and no exception.
            collector.requestFacilityDataForAirportMSFS("LSZH");
            simConnect.ReceiveMessage();
            Assert.Single(ends);
            Assert.Empty(exceptions);

            // An unknown ICAO brings an exception with code ERROR and no further end message.
            collector.requestFacilityDataForAirportMSFS("XXXX");
            simConnect.ReceiveMessage();
            Assert.Single(ends);
            Assert.Equal((uint)SIMCONNECT_EXCEPTION.ERROR, Assert.Single(exceptions).Code);
        }

        [Fact]
        public void WeatherObservationBringsTheStationsMetar()
        {
            // The test Simulator answers station observations from this table.
            this.simulator.Metars["EDDF"] = "EDDF 121250Z 25008KT 9999 FEW030 12/05 Q1015";
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            RECV_WEATHER_OBSERVATION observation = null;
            simConnect.RecvWeatherObservation += (s, e) => observation = e as RECV_WEATHER_OBSERVATION;

            simConnect.WeatherRequestObservationAtStation(RequestIdentifier.REQUEST_WEATHERUPDATE, "EDDF");
            simConnect.ReceiveMessage();

            // The METAR string is passed through unchanged.
            Assert.Equal("EDDF 121250Z 25008KT 9999 FEW030 12/05 Q1015", observation.Data);
        }

        [Fact]
        public void ObserverFollowsAnObjectAndZoomsInSteps()
        {
            SimConnect_P3D simConnect = connect<SimConnect_P3D>();
            Observer observer = new Observer_P3D(simConnect, "QUAVELIN Observer", 50, 8, 300);

            observer.FollowObject(42);
            // The zoom values sent are 2, 4 and 2: two steps in, one back.
            observer.ZoomIn();
            observer.ZoomIn();
            observer.ZoomOut();

            // Each entry in Sent is the call name followed by its arguments; the track call
            // carries the observer's name and the object ID as a uint.
            Assert.Equal(new object[] { "ObserverTrackEntityOn", "QUAVELIN Observer", 42u }, this.simulator.Sent.Single(n => (string)n[0] == "ObserverTrackEntityOn"));
            Assert.Equal(new[] { 2f, 4f, 2f }, this.simulator.Sent.Where(n => (string)n[0] == "SetObserverZoom").Select(n => (float)n[2]));
        }
    }
}
