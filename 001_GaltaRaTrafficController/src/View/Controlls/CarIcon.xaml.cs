/*
 * Holds one ground vehicle for the map in AICar; unlike AircraftIcon, this constructor sets no
 * DataContext.
 */
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Controlls
{
    /// <summary>
    /// A ground vehicle on the map.
    /// </summary>
    public partial class CarIcon : UserControl
    {
        internal QUAVELIN_AIGroundVehicle AICar { get; }

        internal CarIcon(QUAVELIN_AIGroundVehicle vehicle)
        {
            this.InitializeComponent();
            this.AICar = vehicle;
        }
    }
}
