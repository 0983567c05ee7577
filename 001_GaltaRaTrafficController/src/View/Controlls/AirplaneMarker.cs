/*
 * Places a simulated aircraft on a GMap.NET map and keeps the marker's position in step with the
 * aviation object it wraps. The constructor subscribes to that object's property changes. The
 * handler ignores them until OnMap is set, and after that moves the marker on the UI thread
 * whenever the location changes. Selected swaps the icon image between an orange resource and a
 * yellow one.
 */
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Threading;

namespace GaltaRa.TrafficController.View.Controlls
{
    class AirplaneMarker : GMapMarker
    {
        internal QUAVELIN_AISimObject_Aviation AviationObject { get; private set; }
        private bool selected = false;

        internal bool OnMap { get; set; } = false;

        internal bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Shape must stay the AircraftIcon set in the constructor; any other shape makes
                // the cast yield null and this assignment throw.
                if (value)
                {
                    (base.Shape as AircraftIcon).Image.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("../../Resources/Icons/AicraftIcon_orange.png", UriKind.Relative));
                    return;
                }
                (base.Shape as AircraftIcon).Image.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("../../Resources/Icons/AicraftIcon_yellow.png", UriKind.Relative));
            }
        }

        internal AirplaneMarker(PointLatLng pointLatLng, QUAVELIN_AISimObject_Aviation vehicle) : base(pointLatLng)
        {
            this.AviationObject = vehicle;
            AviationObject.AISimObject.PropertyChanged += AISimObject_PropertyChanged;
            this.Shape = new AircraftIcon(this);
        }

        private void AISimObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!OnMap)
                return;

            // Position is set through the application dispatcher, and Invoke blocks the thread
            // that raised the change until the UI thread has finished.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                // Changes to any other property are marshalled to the UI thread but do nothing.
                if (e.PropertyName == "CurrentLocation")
                    this.Position = new PointLatLng(AviationObject.AISimObject.CurrentLocation.getLAT(),
                        AviationObject.AISimObject.CurrentLocation.getLON());
            }));
        }
    }
}
