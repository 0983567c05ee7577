using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// An apron bus: at the aircraft it takes up to Capacity passengers off, or brings them, and
    /// then leaves the turnaround and drives back.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_Bus : QUAVELIN_AIGroundVehicle
    {
        internal const int Capacity = 110;

        internal QUAVELIN_AIGroundVehicle_Bus(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.BUS, airport, simConnect)
        {
        }

        /// <summary>
        /// Passengers at the aircraft, being taken off or brought.
        /// </summary>
        internal bool ActiveAtGate { get; private set; }

        /// <summary>
        /// Minutes to get the passengers through one door: 15 a minute, plus 2.
        /// </summary>
        internal static int CalcuateDeBoardingTimeInMinutes(int pax)
        {
            return (pax + 14) / 15 + 2;
        }

        internal void StartDeboarding()
        {
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            this.ActiveAtGate = true;
            turnaround.DeboardingInProgress = true;
            this.runService(CalcuateDeBoardingTimeInMinutes(Capacity), () =>
            {
                turnaround.TotalPaxDeboarded = turnaround.TotalPaxDeboarded + Capacity;
                turnaround.DeboardingInProgress = false;
                this.leave(turnaround);
            });
        }

        internal void StartBoarding()
        {
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            this.ActiveAtGate = true;
            turnaround.BoardingInProgress = true;
            this.runService(CalcuateDeBoardingTimeInMinutes(Capacity), () =>
            {
                turnaround.TotalPaxBoarded = turnaround.TotalPaxBoarded + Capacity;
                turnaround.BoardingInProgress = false;
                this.leave(turnaround);
            });
        }

        private void leave(QUAVELIN_Turnaround turnaround)
        {
            this.ActiveAtGate = false;
            if (turnaround.FrontBus == this)
                turnaround.FrontBus = null;
            if (turnaround.BackBus == this)
                turnaround.BackBus = null;
            this.SetInactiveDuty();
        }
    }
}
