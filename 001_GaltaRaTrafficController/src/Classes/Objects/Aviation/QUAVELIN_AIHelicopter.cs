using System;
using System.Collections.Generic;
using System.Linq;
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects.Aviation
{
    /// <summary>
    /// An AI helicopter outside ATC, flown by the waypoint lists it is handed: from its pad along
    /// the airport's departure, along its leg's route (landing or hovering where the route says),
    /// and along the approach to a free pad. The traffic manager starts each step; the helicopter
    /// reports in HelicopterStatus when it has flown its list.
    /// </summary>
    internal class QUAVELIN_AIHelicopter : QUAVELIN_AISimObject_Aviation
    {
        /// <summary>
        /// A waypoint counts as reached within this many NM, as in the traffic manager's takeoff
        /// check.
        /// </summary>
        private const double WaypointReachedNM = 0.5;

        internal QUAVELIN_AIHelicopter(Registration registration) : base(registration)
        {
        }

        internal QUAVELIN_AIHelicopter(AISimObject_Helicopter aiobject, Registration registration, SimConnect_AIG simConnect) : base(aiobject, registration, simConnect)
        {
        }

        public Airport_Helicopter_Parking HeliPad { get; set; }

        public AI_HELICOPTER_TRAFFIC_STATUS HelicopterStatus { get; set; }

        /// <summary>
        /// Sim time at which the helicopter leaves the waypoint where it waits.
        /// </summary>
        internal DateTime waypointTakeoffTime { get; set; }

        internal int waypointWaitTimeInSec { get; set; }

        /// <summary>
        /// The departure flown from the pad at the last takeoff.
        /// </summary>
        internal Airport_FlightInstruction Departure { get; private set; }

        internal void PreparForParking()
        {
            this.SetBeaconLights(0);
            this.SetStrobeLights(0);
            this.SetLandingLights(0);
        }

        internal void PreparForTakeoff()
        {
            this.SetBeaconLights(1);
            this.SetStrobeLights(1);
            this.SetLandingLights(1);
        }

        /// <summary>
        /// Flies the current leg's route from the waypoint after fromWaypointIndex up to the first
        /// waypoint where it lands or hovers, or to the route's end.
        /// </summary>
        internal void SetFlightplanForHelicopter_Flight(int fromWaypointIndex)
        {
            LANVORARouteFile route = this.CurrentLeg.Leg.LANVORARoute;
            int speed = this.Registration.DBEntry?.AviationDBEntry?.Speed ?? 0;

            this.Waypoints = new List<AI_Waypoint>();
            this.waypointWithSpecialOperation = false;
            this.WaypointOperation = LANVORARoute_Waypoint_Operation.NONE;
            for (int i = fromWaypointIndex + 1; i < route.Waypoints.Count && !this.waypointWithSpecialOperation; i++)
            {
                LANVORARoute_Waypoint waypoint = route.Waypoints[i];
                LANVORARoute_Waypoint_Operation operation = waypoint.WaypointOption.Operation;
                bool lands = operation == LANVORARoute_Waypoint_Operation.LAND_IN_SECONDS || operation == LANVORARoute_Waypoint_Operation.LAND_UNTIL_TIME;

                GeoPoint location = new GeoPoint(waypoint.Latitude, waypoint.Longitude);
                location.setELEV(waypoint.Altitude);
                this.Waypoints.Add(new AI_Waypoint { ID = waypoint.ID, GeoPoint = location, WP_Speed_KTS = speed, WP_OnGround = lands });

                if (lands || operation == LANVORARoute_Waypoint_Operation.HOVER_IN_SECONDS)
                {
                    this.waypointWithSpecialOperation = true;
                    this.WaypointOperation = operation;
                    this.waypointIDWithSpecialOperation = i;
                    this.waypointWaitTimeInSec = waypoint.WaypointOption.TotalSeconds;
                }
            }

            this.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.FLYING_ENROUTE;
            this.sendWaypoints();
        }

        /// <summary>
        /// Starts the leg: the helicopter leaves its pad along the airport's current departure.
        /// </summary>
        internal void SetFlightplanForHelicopter_Takeoff(Leg leg, QUAVELIN_Airport airport)
        {
            this.SetupCurrentLeg(leg);
            this.Departure = airport.GetCurrentDepartures(this.HeliPad);
            this.Waypoints = airport.GetWayPointsForParkingAndDepartures(this.Departure.ID, this.HeliPad);
            this.HeliPad.InUse = false;
            this.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.FLYING_TAKEOFF;
            this.sendWaypoints();
        }

        /// <summary>
        /// Takes a free pad of the airport and flies the current approach to it.
        /// </summary>
        internal void SetFlightplanForHelicopter_Landing(QUAVELIN_Airport airport)
        {
            this.HeliPad = airport.GetFreeHelicopterPlatform("");
            this.HeliPad.InUse = true;
            this.Waypoints = airport.GetWayPointsForApproachAndParking(airport.GetCurrentApproach(this.HeliPad).ID, this.HeliPad);
            this.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.FLYING_APPROCH;
            this.sendWaypoints();
        }

        /// <summary>
        /// At the end of its route list the helicopter lands or hovers there, or, at the route's end,
        /// asks for the approach; at the end of the approach it has landed once it is on the ground.
        /// </summary>
        protected override void onLocationChange()
        {
            if (this.Waypoints.Count == 0 || !this.reached(this.Waypoints.Last(), WaypointReachedNM))
                return;

            if (this.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.FLYING_ENROUTE)
            {
                this.HelicopterStatus = this.waypointWithSpecialOperation ? AI_HELICOPTER_TRAFFIC_STATUS.LANDING_WAYPOINT : AI_HELICOPTER_TRAFFIC_STATUS.FLYING_LAST_WAYPOINT;
            }
            else if (this.HelicopterStatus == AI_HELICOPTER_TRAFFIC_STATUS.FLYING_APPROCH && !this.AISimObject.IsAirborn)
            {
                this.HelicopterStatus = AI_HELICOPTER_TRAFFIC_STATUS.ON_GROUND_RUNNING_AFTER_LANDING;
            }
        }

        private void sendWaypoints()
        {
            this.SimConnect.AISetWaypoints(this.AISimObject.ObjectID, this.Waypoints.Select(n => new DATA_WAYPOINT
            {
                Latitude = n.GeoPoint.getLAT(),
                Longitude = n.GeoPoint.getLON(),
                Altitude = n.GeoPoint.getELEV(),
                OnGround = n.WP_OnGround,
                Speed = n.WP_Speed_KTS
            }));
        }
    }
}
