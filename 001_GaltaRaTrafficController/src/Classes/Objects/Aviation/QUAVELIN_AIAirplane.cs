using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.Objects.Airports.Humans;

namespace GaltaRa.TrafficController.Classes.Objects.Aviation
{
    /// <summary>
    /// An AI airplane under ATC, which flies its legs by flight plan. Its Waypoints are the route
    /// ahead up to the first waypoint with an operation; Waypoints[i] is route waypoint
    /// offset + 1 + i.
    /// </summary>
    internal class QUAVELIN_AIAirplane : QUAVELIN_AISimObject_Aviation
    {
        /// <summary>
        /// Fly-by turns cut the corner, so a waypoint counts as reached within this many NM.
        /// </summary>
        private const double WaypointReachedNM = 2;

        internal QUAVELIN_AIAirplane(Registration registration) : base(registration)
        {
        }

        internal QUAVELIN_AIAirplane(AISimObject_Airplane aiobject, Registration registration, SimConnect_AIG simConnect) : base(aiobject, registration, simConnect)
        {
        }

        public QUAVELIN_ParkingSpot AssingedParking { get; set; }

        public QUAVELIN_AIHuman_Pilot Pilot { get; set; }

        internal QUAVELIN_AIRCRAFT_TRAFFIC_STATUS QUAVELIN_AircraftStatus { get; set; }

        /// <summary>
        /// True from ETD of the next leg on: once the minutes left until ETD, counted in the
        /// rotation, exceed the time the leg allows on the ground before it.
        /// </summary>
        internal bool IsReadyForDeparture(int timeInRotation)
        {
            int rotation = this.Registration.Rotation;
            int minutesLeft = GaltaRa.Utilities.General.Math.Mod(this.ETD.MinutesTotal - timeInRotation, rotation);
            int groundTime = GaltaRa.Utilities.General.Math.Mod(this.ETD.MinutesTotal - this.NextLeg.Leg.STD.MinutesTotal, rotation) + this.NextLeg.Leg.Groundtime_Previous;
            return minutesLeft == 0 || minutesLeft > groundTime;
        }

        /// <summary>
        /// At the waypoint with an operation the status asks the traffic manager to perform it, and
        /// nextWaypointIndex is the route waypoint after it. An index below 0 means the airplane
        /// started past that waypoint.
        /// </summary>
        protected override void onLocationChange()
        {
            if (this.QUAVELIN_AircraftStatus != QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.DEFAULT_ENGINE)
                return;

            QUAVELIN_AIRCRAFT_TRAFFIC_STATUS status;
            switch (this.WaypointOperation)
            {
                case LANVORARoute_Waypoint_Operation.AIR2AIR_REFUELING_TANKER_DEPLOY:
                    status = QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.FLYING_DEPLOY_AIR2AIRBOOM;
                    break;
                case LANVORARoute_Waypoint_Operation.AIR2AIR_REFUELING_TANKER_RETRACT:
                    status = QUAVELIN_AIRCRAFT_TRAFFIC_STATUS.FLYING_RETRACT_AIR2AIRBOOM;
                    break;
                default:
                    return;
            }

            if (this.waypointIDWithSpecialOperation >= 0 && !this.reached(this.Waypoints[this.waypointIDWithSpecialOperation], WaypointReachedNM))
                return;

            this.nextWaypointIndex = this.offset + this.waypointIDWithSpecialOperation + 2;
            this.QUAVELIN_AircraftStatus = status;
        }
    }
}
