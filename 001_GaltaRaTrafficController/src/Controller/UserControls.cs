using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;

namespace GaltaRa.TrafficController.Controller
{
    /// <summary>
    /// The lists the program shows of what it manages.
    /// </summary>
    class UserControls
    {
        internal UserControls(TCController tcc)
        {
            this.Vehicle_ManagerControl = new VehicleManagerControl(tcc);
        }

        internal VehicleManagerControl Vehicle_ManagerControl { get; }
    }

    /// <summary>
    /// The ground vehicles the program manages: TrafficManager.AIGroundVehicles, which the map shows.
    /// </summary>
    class VehicleManagerControl
    {
        private readonly TCController tcc;

        internal VehicleManagerControl(TCController tcc)
        {
            this.tcc = tcc;
        }

        internal void RemoveVehicleFromList(QUAVELIN_AIGroundVehicle vehicle)
        {
            this.tcc.TrafficManager.AIGroundVehicles.Remove(vehicle);
        }
    }
}
