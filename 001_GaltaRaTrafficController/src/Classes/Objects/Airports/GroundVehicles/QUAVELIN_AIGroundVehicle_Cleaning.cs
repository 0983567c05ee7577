/*
 * Runs the cabin cleaning of the turnaround on the truck's stand. StartCleaning marks cleaning in
 * progress. The callback given to runService with the ten minutes marks it done, clears the
 * turnaround's CleaningCrew and sets the truck inactive.
 */
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The cleaning crew's truck: it cleans the cabin, then leaves.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_Cleaning : QUAVELIN_AIGroundVehicle
    {
        private const double CleaningMinutes = 10;

        internal QUAVELIN_AIGroundVehicle_Cleaning(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.CLEANING, airport, simConnect)
        {
        }

        internal void StartCleaning()
        {
            // ParkingSpot and its Turnaround must be set here. The callback captures this
            // turnaround, so it updates the same one even if the spot changes later.
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            turnaround.CleaningInProgress = true;
            this.runService(CleaningMinutes, () =>
            {
                turnaround.CleaningInProgress = false;
                turnaround.CleaningDone = true;
                turnaround.CleaningCrew = null;
                this.SetInactiveDuty();
            });
        }
    }
}
