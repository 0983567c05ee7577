/*
 * Limits AI traffic to a departure and a destination airport. Enable sets the flags, fills in the
 * departure from the managed airport nearest the user if none is set, and then runs applyChanges.
 * applyChanges removes from SimConnect, and then from the traffic manager's collections, every
 * active AI airplane and ground vehicle not tied to either airport. The properties raise
 * PropertyChanged so bound views follow the state.
 */
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.General;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace GaltaRa.TrafficController.Classes.Manager.Moduls
{
    class TrafficLimiter : INotifyPropertyChanged
    {
        TrafficManager trafficManager;
        public bool IsActive { get => isactive;
            set
            {
                isactive = value;
                NotifyPropertyChanged("IsActive");
            }
        }
        bool isactive;

        /// <summary>
        /// Turning this on or off also turns IsActive the same way, so the two flags move together
        /// unless IsActive is set directly.
        /// </summary>
        public bool GroundTrafficOnlyAtDepDes { get => groundtrafficonlyatdepdes;
            set
            {
                groundtrafficonlyatdepdes = value;
                NotifyPropertyChanged("GroundTrafficOnlyAtDepDes");

                if (value)
                {
                    IsActive = true;
                }
                else
                {
                    IsActive = false;
                }
            }
        }
        bool groundtrafficonlyatdepdes;

        public string DepAptICAO { get => depapticao;
            set
            {
                // The value is upper-cased before it is stored, so applyChanges compares the
                // upper-cased text against the airport IDs. Because ToUpper is called on the
                // value, a null value cannot pass through this setter.
                depapticao = value.ToUpper();
                NotifyPropertyChanged("DepAptICAO");
            }
        }
        public string DesAptICAO { get => desapticao;
            set
            {
                desapticao = value.ToUpper();
                NotifyPropertyChanged("DesAptICAO");
            }
        }
        string depapticao;
        string desapticao;

        internal TrafficLimiter(TrafficManager trafficManager)
        {
            this.trafficManager = trafficManager;
        }

        internal void Enable()
        {
            TrafficControllerLogger.log("Enabled Traffic Limiter");
            GroundTrafficOnlyAtDepDes = true;
            IsActive = true;
            // The departure given on the Status page stays; without one it is the managed airport
            // nearest to the user when the limiter is switched on.
            GaltaRa.Utilities.General.GeoPoint user = new GaltaRa.Utilities.General.GeoPoint(trafficManager.TCController.SimConnectController.UserPosition.CurrentUserPosition.Latitude, trafficManager.TCController.SimConnectController.UserPosition.CurrentUserPosition.Longitude);
            // Airports without a Location are skipped. The nearest of the rest by distance to the
            // user is taken, and it is null when none remain.
            var departure = trafficManager.AirportManager.ManagedAirports.Where(n => n.Location != null).OrderBy(n => n.Location.distance(user)).FirstOrDefault();
            if (departure != null && string.IsNullOrEmpty(DepAptICAO))
            {
                DepAptICAO = departure.ID;
            }
            applyChanges();
        }

        /// <summary>
        /// Only the flags are cleared here. Traffic that applyChanges has already removed is not
        /// brought back.
        /// </summary>
        internal void Disable()
        {
            GroundTrafficOnlyAtDepDes = false;
            IsActive = false;
        }

        void applyChanges()
        {
            TrafficControllerLogger.logStackTrace("Dep: " + depapticao);
            TrafficControllerLogger.logStackTrace("Des: " + desapticao);
            // Matches are gathered first and removed in a second loop, because removing from a
            // collection while it is being enumerated with foreach throws.
            List<QUAVELIN_AIAirplane> airplanesToRemove = new List<QUAVELIN_AIAirplane>();
            foreach (QUAVELIN_AIAirplane airplane in trafficManager.AIAircraft.OfType<QUAVELIN_AIAirplane>())
            {
                // Only airplanes that have a sim object and a next leg and are in the ACTIVE state
                // are checked. All others are kept. For example, with Dep EDDF and Des KJFK, an
                // airplane whose next leg departs EGLL is removed, while one departing KJFK stays.
                if (airplane.AISimObject != null && airplane.NextLeg != null && airplane.AISimObject.AI_TRAFFIC_STATE == AI_TRAFFIC_STATE.ACTIVE)
                {
                    // A parked airplane stands at its next leg's departure airport.
                    if (DepAptICAO != airplane.NextLeg.Leg.DepartureAirport.ID &&
                    DesAptICAO != airplane.NextLeg.Leg.DepartureAirport.ID)
                    {
                        airplanesToRemove.Add(airplane);
                    }
                }
            }

            foreach (QUAVELIN_AIAirplane airplane in airplanesToRemove)
            {
                // The object is removed from the simulator first. The local list entry is then
                // removed through Dispatcher.Invoke, which blocks until the delegate has run on
                // the dispatcher's thread at Send priority.
                trafficManager.SimConnect.AIRemoveObject(airplane.AISimObject.ObjectID, RequestIdentifier.RAIN_RECT);
                trafficManager.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                {
                    trafficManager.AIAircraft.Remove(airplane);
                }));
            }

            List<QUAVELIN_AIGroundVehicle> vehiclesToRemove = new List<QUAVELIN_AIGroundVehicle>();
            foreach (QUAVELIN_AIGroundVehicle vehicle in trafficManager.AIGroundVehicles)
            {
                // A vehicle with no assigned airport is never removed.
                if (vehicle.AISimObject != null && vehicle.AssignedAirport != null && DepAptICAO != vehicle.AssignedAirport.ID && DesAptICAO != vehicle.AssignedAirport.ID)
                {
                    vehiclesToRemove.Add(vehicle);
                }
            }

            foreach (QUAVELIN_AIGroundVehicle vehicle in vehiclesToRemove)
            {
                trafficManager.SimConnect.AIRemoveObject(vehicle.AISimObject.ObjectID, RequestIdentifier.RAIN_RECT);
                // This is the same two-step removal as for airplanes, but queued at Background
                // priority. Invoke still waits for the delegate to finish.
                trafficManager.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
                {
                    trafficManager.AIGroundVehicles.Remove(vehicle);
                }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when no name is passed. The setters in this
        /// class always pass the name explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
