/*
 * Points a simulator observer camera at AI aircraft and, in automatic mode, switches it to another
 * aircraft whenever the watched one leaves the traffic states chosen on the spotting page. The
 * constructor fills that page's state filter for the simulator type and starts a five-second timer
 * that refocuses when nothing is watched or the watched aircraft's state has left the filter.
 * SetObserver, FollowObject and setNextFocusSimObject all end in FollowObject, which creates the
 * observer on first use, moves the PropertyChanged subscription to the new target and tells the
 * observer to follow it. The candidate list comes from the traffic manager, narrowed by
 * AirportFilter and by the selected states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Controller;
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.View.Observers;
using GaltaRa.Utilities.General;
using System.Globalization;
using GaltaRa.Connector.Interface.P3D;
using GaltaRa.Connector.SimObject;
using GaltaRa.Connector.Interface;

namespace GaltaRa.TrafficController.Classes.Manager
{
    public class SpotterManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Controller reached on every call for the SimConnect wrapper, the spotting page's
        /// controls and the traffic manager, so it must be set before any other member runs.
        /// </summary>
        private TCController tcc;
        
        internal Observer Observer { get; private set; }
        /// <summary>
        /// Set by StartAutoSpotter and cleared by StopAutoSpotter; only the aircraft
        /// property-change handler reads it.
        /// </summary>
        private bool inAutomaticSpottingMode;
        private AISimObject currentlyFocused;
        private string airportfilter;
        

        /// <summary>
        /// Fires every 5000 ms, that is every five seconds, once the constructor has started it.
        /// </summary>
        private System.Timers.Timer inactiveTimer = new System.Timers.Timer(5000);
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same object is
        /// assigned again.
        /// </summary>
        public AISimObject CurrentlyFocused { get 
            { 
                return currentlyFocused; 
            } 
            set 
            { 
              
                currentlyFocused = value;
                NotifyPropertyChanged(nameof(CurrentlyFocused));
            } 
        }

        public string AirportFilter { 
            get { 
                return airportfilter; 
            } 
            set 
            { 
                airportfilter = value; 
                NotifyPropertyChanged(nameof(AirportFilter));
            } 
        }
        private SimConnectController scc { get { return tcc.SimConnectController; } }

        /// <summary>
        /// Each read builds a new list from the combo box's selected strings, parsed
        /// case-insensitively into AI_TRAFFIC_STATE. If one string fails to parse, the catch keeps
        /// the states parsed before it and drops the rest.
        /// </summary>
        public List<AI_TRAFFIC_STATE> TrafficState_Filter_P3D
        {
            get
            {
                List<AI_TRAFFIC_STATE> res = new List<AI_TRAFFIC_STATE>();
                try
                {
                    foreach (String s in tcc.SpottingPage.comboBoxSpottingManagerFilterState.SelectedItems)
                    {
                        AI_TRAFFIC_STATE state = (AI_TRAFFIC_STATE)Enum.Parse(typeof(AI_TRAFFIC_STATE), s, true);
                        res.Add(state);
                    }
                }
                catch { }
                return res;
            }
        }

       

        internal SpotterManager(TCController tcc)
        {
            this.tcc = tcc;
            // Simulator types other than these three get no filter list, and the combo box keeps
            // whatever source it had.
            switch (tcc.FSType)
            {
                case Utilities.FlightSimulator.FSType.P3DV4:
                    setupForP3D();
                    break;
                case Utilities.FlightSimulator.FSType.P3DV5:
                    setupForP3D();
                    break;
                case Utilities.FlightSimulator.FSType.MSFS2020:
                    setupForMSFS();
                    break;
            }
            
    
            // No SynchronizingObject is set, so Elapsed is raised on a thread-pool thread rather
            // than the UI thread.
            inactiveTimer.Elapsed += new System.Timers.ElapsedEventHandler(InactiveTimer_Elapsed);
            inactiveTimer.AutoReset = true;
            inactiveTimer.Start();
        }

        private void setupForP3D()
        {
          
            // These strings are parsed back into AI_TRAFFIC_STATE by TrafficState_Filter_P3D, so
            // each must match a member name of that enum, ignoring case.
            tcc.SpottingPage.comboBoxSpottingManagerFilterState.ItemsSource =  new List<String>()
            {
                "INIT",
                "SLEEP",
                "FLT_PLAN",
                "STARTUP",
                "PREFLIGHT_SUPPORT",
                "CLEARANCE",
                "PUSH_BACK_1",
                "PUSH_BACK_2",
                "PRE_TAXI_OUT",
                "TAXI_OUT",
                "TAKEOFF_1",
                "TAKEOFF_2",
                "TG_DEPART",
                "ENROUTE",
                "PATTERN",
                "LANDING",
                "ROLLOUT",
                "GO_AROUND",
                "TAXI_IN",
                "SHUTDOWN",
                "POSTFLIGHT_SUPPORT",
            };
         
        }

        

        private void setupForMSFS()
        {
        
            // An empty source leaves nothing to select, so the state filter that
            // TrafficState_Filter_P3D builds from the selection is empty.
            tcc.SpottingPage.comboBoxSpottingManagerFilterState.ItemsSource = new List<String>();
        }

            /// <summary>
            /// Creates the observer at the location on the first call and moves the existing one on
            /// later calls, then follows the object either way.
            /// </summary>
            internal void SetObserver(AISimObject simObject, GeoPoint location)
        {
            if (Observer == null)
            {
                CreateObserver(location);
            }
            else
            {
                UpdateLocation(location);
            }

            FollowObject(simObject);
        }

        internal void CreateObserver(GeoPoint location)
        {
            // Elevation is converted from feet to metres; 1000 ft gives 1000 × 0.3048 = 304.8 m.
            Observer = new Observer_P3D(scc.SimConnect as SimConnect_P3D, "QUAVELIN Observer", location.getLAT(), location.getLON(), location.getELEV() * 0.3048);
        }

        internal void  UpdateLocation(GeoPoint location)
        {
            // Unlike CreateObserver, this adds 3 m after the conversion, so 1000 ft gives 304.8 +
            // 3 = 307.8 m.
            scc.SimConnect.SetObserverPosition(Observer.Name, new DATA_LATLONALT() { Latitude = location.getLAT(), Longitude = location.getLON(), Altitude = location.getELEV() * 0.3048 + 3 });
        }

        internal void FollowObject(AISimObject simObject)
        {
            if(Observer == null)
            {
                // With no observer yet, it starts at the user's aircraft; coordinates are
                // formatted with the invariant culture so the decimal separator is a dot whatever
                // the locale.
                CreateObserver(new GeoPoint(scc.UserPosition.CurrentUserPosition.Latitude.ToString(CultureInfo.InvariantCulture), scc.UserPosition.CurrentUserPosition.Longitude.ToString(CultureInfo.InvariantCulture), scc.UserPosition.CurrentUserPosition.Altitude.ToString(CultureInfo.InvariantCulture)));

            }
            // Unsubscribes from the previous target so only the watched aircraft's state changes
            // reach the handler. A new delegate over the same method and instance compares equal,
            // so the removal matches the earlier subscription.
            if (CurrentlyFocused != null)
            {
                CurrentlyFocused.PropertyChanged -= new PropertyChangedEventHandler(AISimObject_PropertyChanged);
            }
            CurrentlyFocused = simObject;
            CurrentlyFocused.PropertyChanged += new PropertyChangedEventHandler(AISimObject_PropertyChanged);
             Observer.FollowObject(simObject.ObjectID);

        }

        internal void StartAutoSpotter()
        {
            inAutomaticSpottingMode = true;


            tcc.SpottingPage.buttonEnableAutoSpotting.IsEnabled = false;
            tcc.SpottingPage.buttonDisableAutoSpotting.IsEnabled = true;
            // Picks a target at once instead of waiting up to five seconds for the timer.
            setNextFocusSimObject();

        }

        private void InactiveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer refocuses when the watched object's traffic state is missing from the
            // current filter, or when nothing is watched.
            if (currentlyFocused != null && !TrafficState_Filter_P3D.Contains((currentlyFocused as AISimObject_Aviation).AI_TRAFFIC_STATE))
            {
                setNextFocusSimObject();
                return;
            }

            if(currentlyFocused == null)
            {
                setNextFocusSimObject();
            
            }
        }

        private void setNextFocusSimObject()
        {
            List<QUAVELIN_AISimObject_Aviation> aircrafts = new List<QUAVELIN_AISimObject_Aviation>();
            // Entries with no AISimObject are dropped because their state and object ID are read
            // below.
            aircrafts.AddRange(tcc.TrafficManager.AIAircraft.Where(N => N.AISimObject != null).ToList());

            // An aircraft qualifies when either its departure or its destination ICAO equals
            // AirportFilter exactly.
            List<QUAVELIN_AISimObject_Aviation> atFilteredAirport = aircrafts.Where(n => n.DepartureICAO == AirportFilter || n.DestinationICAO == AirportFilter).ToList();
            List<QUAVELIN_AISimObject_Aviation> AIObjects = new List<QUAVELIN_AISimObject_Aviation>();
            foreach (QUAVELIN_AISimObject_Aviation a in atFilteredAirport)
            {
                // TrafficState_Filter_P3D rebuilds its list from the combo box on every pass of
                // this loop.
                if (TrafficState_Filter_P3D.Contains(a.AISimObject.AI_TRAFFIC_STATE))
                {
                    AIObjects.Add(a);
                }
            }
       
            // With no candidate the current focus stays as it is.
            if (AIObjects.Count == 0)
                return;
            
            int max = AIObjects.Count;
            Random rand = new Random();
            // Next(0, max) returns 0 to max − 1; with 4 candidates the index is 0, 1, 2 or 3. The
            // choice may land on the aircraft already watched.
            int randomNumber = rand.Next(0,max);

            FollowObject(AIObjects[randomNumber].AISimObject);
        }

        internal void StopAutoSpotter()
        {
            inAutomaticSpottingMode = false;
            tcc.SpottingPage.buttonEnableAutoSpotting.IsEnabled = true;
            tcc.SpottingPage.buttonDisableAutoSpotting.IsEnabled = false;

        }

        private void AISimObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In manual mode a state change never moves the camera.
            if(inAutomaticSpottingMode == false)
            {
                return;
            }

            // Only AI_TRAFFIC_STATE changes are acted on; other property changes of the watched
            // aircraft are ignored.
            if (e.PropertyName.Equals(nameof(AISimObject_P3D.AI_TRAFFIC_STATE)))
            {
                if(TrafficState_Filter_P3D.Contains((sender as AISimObject_Aviation).AI_TRAFFIC_STATE) == false)
                {
                    setNextFocusSimObject();
                }
            }

            
        }

        

      

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The caller's member name fills propertyName when none is given; the properties above
        /// pass nameof explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
