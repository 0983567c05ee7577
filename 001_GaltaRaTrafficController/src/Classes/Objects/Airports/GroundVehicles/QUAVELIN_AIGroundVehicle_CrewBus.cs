using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The crew bus: it takes the arriving crew off and brings the departing crew. Each trip ends
    /// with the bus leaving the aircraft; a start that does not fit the turnaround's crew change
    /// does nothing.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_CrewBus : QUAVELIN_AIGroundVehicle
    {
        private const double CrewMinutes = 3;

        internal QUAVELIN_AIGroundVehicle_CrewBus(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.CREWBUS, airport, simConnect)
        {
        }

        internal void StartCrewDeboarding()
        {
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            if (turnaround.CrewDeboarded || turnaround.CrewDebordingInProgress)
                return;

            turnaround.CrewDebordingInProgress = true;
            this.runService(CrewMinutes, () =>
            {
                turnaround.CrewDebordingInProgress = false;
                turnaround.CrewDeboarded = true;
                this.leave(turnaround);
            });
        }

        internal void StartCrewBoarding()
        {
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            if (!turnaround.CrewDeboarded || turnaround.CrewBoarded || turnaround.CrewBordingInProgress)
                return;

            turnaround.CrewBordingInProgress = true;
            this.runService(CrewMinutes, () =>
            {
                turnaround.CrewBordingInProgress = false;
                turnaround.CrewBoarded = true;
                this.leave(turnaround);
            });
        }

        private void leave(QUAVELIN_Turnaround turnaround)
        {
            turnaround.CrewBus = null;
            this.SetInactiveDuty();
        }
    }
}
