using GaltaRa.TrafficController.Classes.Objects.Aviation;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Controlls
{
    /// <summary>
    /// An aircraft on the map: its symbol and a box with registration, flight number and route.
    /// </summary>
    public partial class AircraftIcon : UserControl
    {
        internal QUAVELIN_AISimObject_Aviation AIAircraft { get; }

        internal AircraftIcon(AirplaneMarker marker)
        {
            this.InitializeComponent();
            this.AIAircraft = marker.AviationObject;
            this.DataContext = marker.AviationObject;
        }
    }
}
