/*
 * Keeps a GMap marker on one ground vehicle's position. The constructor subscribes to the
 * vehicle's sim-object change events and sets a CarIcon as the shape. Once OnMap is true, each
 * CurrentLocation change moves Position.
 */
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace GaltaRa.TrafficController.View.Controlls
{
    /// <summary>
    /// A map marker tied to one ground vehicle; it moves with the vehicle as AirplaneMarker does with
    /// its aircraft.
    /// </summary>
    class CarMarker : GMapMarker
    {
        internal QUAVELIN_AIGroundVehicle Vehicle { get; private set; }

        /// <summary>
        /// Starts false, so location changes are ignored until other code sets it.
        /// </summary>
        internal bool OnMap { get; set; } = false;

        internal CarMarker(PointLatLng pointLatLng, QUAVELIN_AIGroundVehicle vehicle) : base(pointLatLng)
        {
            this.Vehicle = vehicle;
            this.Vehicle.AISimObject.PropertyChanged += AISimObject_PropertyChanged;
            this.Shape = new CarIcon(vehicle);
        }

        private void AISimObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!OnMap || e.PropertyName != "CurrentLocation")
                return;

            // Invoke runs the move on the application's dispatcher and waits, so the raising
            // thread blocks until Position is set.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                this.Position = new PointLatLng(Vehicle.AISimObject.CurrentLocation.getLAT(), Vehicle.AISimObject.CurrentLocation.getLON());
            }));
        }
    }
}
