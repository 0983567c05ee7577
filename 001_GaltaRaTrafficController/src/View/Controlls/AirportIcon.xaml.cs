/*
 * WPF user control tied to one QUAVELIN_Airport, held as its DataContext so XAML bindings and the
 * Airport property read the same object.
 */
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Controlls
{
    /// <summary>
    /// Interaction logic for AirportIcon.xaml
    /// </summary>
    public partial class AirportIcon : UserControl
    {
        /// <summary>
        /// Gives null rather than throwing if DataContext is later replaced by something that is
        /// not a QUAVELIN_Airport.
        /// </summary>
        internal QUAVELIN_Airport Airport => DataContext as QUAVELIN_Airport;

        internal AirportIcon(QUAVELIN_Airport airport)
        {
            InitializeComponent();
            DataContext = airport;            
        }
    }
}
