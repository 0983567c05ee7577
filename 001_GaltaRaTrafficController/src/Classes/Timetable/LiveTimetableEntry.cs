/*
 * Represents one board row: a schedule leg, its fixed direction, display strings for scheduled and
 * estimated times, and a TimetableState. Assigning LiveObject moves event subscriptions from the
 * old aircraft wrapper and its AISimObject to the new ones, then recomputes the state. After that,
 * a new AISimObject, a Departure_Delay change or an AI_TRAFFIC_STATE change each recompute it.
 * ChangeTimetableState maps the simulator's traffic states onto board states, and several of them
 * depend on the row's direction. Change notifications are raised for Flight, LiveObject and
 * TimetableState only; the computed time strings raise none of their own.
 */
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaRa.TrafficController.Classes.Timetable
{
    class LiveTimetableEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor; selects STA/STD and ETA/ETD for the public strings and
        /// splits several state mappings.
        /// </summary>
        private TimetableEntryType type;

        /// <summary>
        /// Shows the registration unless Flightnumber differs from an empty string, in which case
        /// the flight number is shown instead.
        /// </summary>
        public string FlightIdentification 
        { 
            get 
            {
                string identification = Flight.Aircraft.Registration;
                if (Flight.Flightnumber != "")
                {
                    identification = Flight.Flightnumber.ToString();
                }
                return identification;
            }
        }
        /// <summary>
        /// Linked aircraft wrapper; null until LiveTimetable assigns one or after it is detached.
        /// </summary>
        private QUAVELIN_AISimObject_Aviation quavelin_aiobject;
        /// <summary>
        /// Requires the leg's variation to be Variation_Installed and its schedule
        /// Schedule_Installed; otherwise an as cast yields null and the access throws.
        /// </summary>
        public GaltaRa.Common.Flightplans.Database.InstalledFlightplanDatabaseEntry DBEntry
        {
            get
            {
                return ((Flight.Aircraft.Variation as Common.FlightSimulator.Flightplans.Variation_Installed).Schedule as Common.FlightSimulator.Flightplans.Schedule_Installed).Airline.DBEntry;
            }
        }

        private Leg flight;

        /// <summary>
        /// Only "Flight" is raised; bindings on the derived time strings are not notified.
        /// </summary>
        public Leg Flight { get => flight; 
            set
            {
                this.flight = value;
                this.NotifyPropertyChanged("Flight");
            }
        }

        /// <summary>
        /// The state is computed immediately either way. Without an AISimObject it is EXPECTED. The
        /// wrapper is always watched, so the entry attaches once an AISimObject appears and follows
        /// its delay; a replaced object is no longer watched.
        /// </summary>
        public QUAVELIN_AISimObject_Aviation LiveObject
        {
            get => quavelin_aiobject;
            set
            {
                // The old wrapper and its current AISimObject are unsubscribed before the field is
                // replaced, so a detached aircraft no longer drives this row.
                if (quavelin_aiobject != null)
                {
                    quavelin_aiobject.PropertyChanged -= Quavelin_aiobject_PropertyChanged;
                    if (quavelin_aiobject.AISimObject != null)
                        quavelin_aiobject.AISimObject.PropertyChanged -= OnLiveObjectPropertyChange;
                }
                quavelin_aiobject = value;
                if(value != null)
                {
                    // The two branches differ only in whether AISimObject is watched;
                    // ChangeTimetableState returns EXPECTED when it is null.
                    if(quavelin_aiobject.AISimObject != null)
                    {
                        quavelin_aiobject.AISimObject.PropertyChanged += OnLiveObjectPropertyChange;
                        ChangeTimetableState();
                        quavelin_aiobject.PropertyChanged += Quavelin_aiobject_PropertyChanged;
                    }
                    else
                    {
                        ChangeTimetableState();
                        quavelin_aiobject.PropertyChanged += Quavelin_aiobject_PropertyChanged;
                    }
                }

                this.NotifyPropertyChanged("LiveObject");
            }
        }

        /// <summary>
        /// A newly set AISimObject is subscribed and the state recomputed; a null replacement
        /// leaves the state as it was. Departure_Delay matters because it decides ONTIME versus
        /// DELAYED.
        /// </summary>
        private void Quavelin_aiobject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AISimObject"))
            {
                if(quavelin_aiobject.AISimObject != null)
                {
                    quavelin_aiobject.AISimObject.PropertyChanged += OnLiveObjectPropertyChange;
                    ChangeTimetableState();
                }
            }
            else if (e.PropertyName.Equals("Departure_Delay"))
            {
                ChangeTimetableState();
            }
        }

        /// <summary>
        /// NONE until a live object is linked or LiveTimetable marks the row LANDED or DEPARTED.
        /// </summary>
        private LiveTimetableTrafficState timetablestate = LiveTimetableTrafficState.NONE;

        public LiveTimetableTrafficState TimetableState { get => timetablestate; set {
                timetablestate = value;
                this.NotifyPropertyChanged("TimetableState");
            } 
        }
        //UTC
        private string STALocal { get => Flight.STA.ToLocal(Flight.ArrivalAirport.getUTCOffset(Common.Environment.DateTime.Timezones.Auto)).TwentyfourHourFormat; }
        private string STDLocal { get => Flight.STD.ToLocal(Flight.DepartureAirport.getUTCOffset(Common.Environment.DateTime.Timezones.Auto)).TwentyfourHourFormat; }
        /// <summary>
        /// Zero-padded from the time's own hour and minute, e.g. hour 7 minute 5 gives "07:05".
        /// </summary>
        private string STAUTC { get => Flight.STA.Hour.ToString().PadLeft(2, '0') + ":" + Flight.STA.Minute.ToString().PadLeft(2, '0');  }
        private string STDUTC { get => Flight.STD.Hour.ToString().PadLeft(2, '0') + ":" + Flight.STD.Minute.ToString().PadLeft(2, '0');  }

        /// <summary>
        /// Read only after ET_UTC has checked that a live object is linked.
        /// </summary>
        private string ETAUTC { get => quavelin_aiobject.ETA.Hour.ToString().PadLeft(2, '0') + ":" + quavelin_aiobject.ETA.Minute.ToString().PadLeft(2, '0');  }
        private string ETDUTC { get => quavelin_aiobject.ETD.Hour.ToString().PadLeft(2, '0') + ":" + quavelin_aiobject.ETD.Minute.ToString().PadLeft(2, '0');  }

        /// <summary>
        /// Arrivals show STA, every other type shows STD.
        /// </summary>
        public string ST_UTC { get {
                if(type == TimetableEntryType.ARRIVING) { return STAUTC; }
                return STDUTC;
            }
        }
        /// <summary>
        /// Uses the live aircraft's estimate when one is linked, otherwise falls back to the
        /// scheduled time for the same direction.
        /// </summary>
        public string ET_UTC
        {
            get
            {
                if (type == TimetableEntryType.ARRIVING)
                {
                    if (quavelin_aiobject != null) { return ETAUTC; }
                    return STAUTC;
                }
                if (quavelin_aiobject != null) { return ETDUTC; }
                return STDUTC;
            }
        }
        /// <summary>
        /// Local time uses the UTC offset of the arrival or departure airport, obtained with
        /// Timezones.Auto.
        /// </summary>
        public string ST_LOCAL
        {
            get
            {
                if (type == TimetableEntryType.ARRIVING) { return STALocal; }
                return STDLocal;
            }
        }

        /// <summary>
        /// Flight is set through its property, so the notification fires before any listener can be
        /// attached.
        /// </summary>
        internal LiveTimetableEntry(Leg flight, TimetableEntryType type)
        {
            this.Flight = flight;
            this.type = type;
            return;
        }

        /// <summary>
        /// Ignores all other property changes of the simulator object.
        /// </summary>
        private void OnLiveObjectPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AI_TRAFFIC_STATE"))
            {
                ChangeTimetableState();
            }
        }

        /// <summary>
        /// Runs only while a wrapper is linked, since each caller is reached through a non-null
        /// wrapper. Any state without a case below falls to EXPECTED.
        /// </summary>
        private void ChangeTimetableState()
        {
            if(this.quavelin_aiobject.AISimObject == null)
            {
                this.TimetableState = LiveTimetableTrafficState.EXPECTED;
                return;
            }
            switch (this.quavelin_aiobject.AISimObject.AI_TRAFFIC_STATE)
            {
                case Connector.AITraffic.AI_TRAFFIC_STATE.ASSIGN_GATE_COMPLETED:
                    // More than five minutes of departure delay means DELAYED; a missing delay or
                    // exactly 5:00 stays ONTIME, e.g. a 6-minute delay gives DELAYED.
                    if (this.quavelin_aiobject.Departure_Delay != null && this.quavelin_aiobject.Departure_Delay.Timespan > new System.TimeSpan(0,5,0))
                    {
                        TimetableState = LiveTimetableTrafficState.DELAYED;
                    }
                    else
                    {
                        TimetableState = LiveTimetableTrafficState.ONTIME;
                    }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.DOORS_OPEN:
                    TimetableState = LiveTimetableTrafficState.BOARDING;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.PUSHBACK:
                    TimetableState = LiveTimetableTrafficState.BOARDING;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.DOORS_CLOSED:
                    TimetableState = LiveTimetableTrafficState.GATECLOSED;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.PLAYER_REQUESTED_PUSHBACK:
                    TimetableState = LiveTimetableTrafficState.GATECLOSED;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.POWER_GROUND:
                    TimetableState = LiveTimetableTrafficState.GATECLOSED;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.USER_REQUESTED_PUSHACK:
                    TimetableState = LiveTimetableTrafficState.GATECLOSED;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.BLOCKS_REMOVED:
                    TimetableState = LiveTimetableTrafficState.TAXIING;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.BLOCKS_PLACED:
                    TimetableState = LiveTimetableTrafficState.TAXIING;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.LIVETRAFFIC_EXIT:
                    TimetableState = LiveTimetableTrafficState.TAKEOFF;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.START_TAXI:
                    TimetableState = LiveTimetableTrafficState.TAKEOFF;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.PLAYER_START_TAXI:
                    TimetableState = LiveTimetableTrafficState.DEPARTED;
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.TOWER_GIVEN_TAKEOFF:
                    // From here on, arrivals map to EXPECTED, LANDING or LANDED depending on the
                    // state, while departures always map to DEPARTED.
                    if(type == TimetableEntryType.ARRIVING) {
                        TimetableState = LiveTimetableTrafficState.EXPECTED;
                    }
                    else
                    {
                        TimetableState = LiveTimetableTrafficState.DEPARTED;
                    }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.ENROUTE:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDING; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.TOWER_GIVEN_LANDING:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDING; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.VISUAL_APPROACH:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDED; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.TOWER_TAKING_RUNWAY:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDED; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.TOWER_EXIT_RUNWAY:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDED; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.START_TAXI_AFTER_TAXIPATH_RESETED:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDED; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                case Connector.AITraffic.AI_TRAFFIC_STATE.INCOMING:
                    if (type == TimetableEntryType.ARRIVING) { TimetableState = LiveTimetableTrafficState.LANDED; }
                    else { TimetableState = LiveTimetableTrafficState.DEPARTED; }
                    break;
                default:
                    TimetableState = LiveTimetableTrafficState.EXPECTED;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The CallerMemberName default is unused here because every caller passes the property
        /// name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
