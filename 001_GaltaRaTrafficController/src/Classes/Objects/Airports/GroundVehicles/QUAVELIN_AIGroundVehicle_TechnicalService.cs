/*
 * Technical service at the stand. StartService sets TechicalServiceInProgress on the turnaround.
 * The callback passed to runService with fifteen minutes clears it and sets TechicalServiceDone;
 * the truck's duty is left as it is.
 */
using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Objects.AirportOperations;

namespace GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles
{
    /// <summary>
    /// The technicians' truck, sent to an aircraft delayed for a technical reason.
    /// </summary>
    class QUAVELIN_AIGroundVehicle_TechnicalService : QUAVELIN_AIGroundVehicle
    {
        private const double ServiceMinutes = 15;

        internal QUAVELIN_AIGroundVehicle_TechnicalService(QUAVELIN_Airport airport, SimConnect_AIG simConnect) : base(VEHICLE_TYPE.SERVICE, airport, simConnect)
        {
        }

        internal void StartService()
        {
            // The spot's turnaround must be set. The callback captures it, so it marks the
            // turnaround that was serviced.
            QUAVELIN_Turnaround turnaround = this.ParkingSpot.Turnaround;
            turnaround.TechicalServiceInProgress = true;
            this.runService(ServiceMinutes, () =>
            {
                turnaround.TechicalServiceInProgress = false;
                turnaround.TechicalServiceDone = true;
            });
        }
    }
}
