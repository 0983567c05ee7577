using System.Linq;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.FlightSimulator.Times;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Airports;
using GaltaRa.TrafficController.Classes.TrafficFiles;

namespace GaltaRa.TrafficController.Classes.Objects.Aviation
{
    /// <summary>
    /// An AI aircraft and the legs of its registration. Times are minutes in the registration's
    /// rotation. A placeholder holds the registration only, until the simulator reports the object;
    /// an object the simulator reports for no traffic pack has no registration.
    /// </summary>
    internal abstract class QUAVELIN_AISimObject_Aviation : QUAVELIN_AISimObject
    {
        private QUAVELIN_DELAY departure_Delay;

        protected QUAVELIN_AISimObject_Aviation(Registration registration)
        {
            this.Registration = registration;
        }

        protected QUAVELIN_AISimObject_Aviation(AISimObject_Aviation aiobject, Registration registration, SimConnect_AIG simConnect) : base(aiobject, simConnect)
        {
            this.Registration = registration;
            if (aiobject != null)
            {
                aiobject.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(AISimObject.CurrentLocation))
                        this.onLocationChange();
                };
            }
        }

        public new AISimObject_Aviation AISimObject
        {
            get { return base.AISimObject as AISimObject_Aviation; }
        }

        public Registration Registration { get; }

        public string Reg
        {
            get { return this.Registration?.Registration; }
        }

        internal Injection_TrafficManager Injection_TrafficManager { get; set; }

        public bool BlockedByClosedAirspace { get; set; }

        public QUAVELIN_Leg CurrentLeg { get; private set; }

        /// <summary>
        /// The leg the aircraft departs on next; set up on the ground, dropped when it starts.
        /// </summary>
        public QUAVELIN_Leg NextLeg { get; private set; }

        public FSTime ATA { get; set; }

        public FSTime ATD { get; set; }

        /// <summary>
        /// The airport whose ground operations serve the aircraft.
        /// </summary>
        public QUAVELIN_Airport ManagedAirport { get; set; }

        public QUAVELIN_DELAY Departure_Delay
        {
            get { return this.departure_Delay; }
            set { this.departure_Delay = value; this.NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The leg the aircraft flies or departs on next: the next leg once it is set up, else the
        /// current one.
        /// </summary>
        private Leg activeLeg
        {
            get { return (this.NextLeg ?? this.CurrentLeg)?.Leg; }
        }

        public string DepartureICAO
        {
            get { return this.activeLeg?.DepartureAirport.ID; }
        }

        public string DestinationICAO
        {
            get { return this.activeLeg?.ArrivalAirport.ID; }
        }

        public string Flightnumber
        {
            get { return this.activeLeg?.Flightnumber; }
        }

        /// <summary>
        /// Departure of that leg: the actual one once it has departed, else STD plus the departure
        /// delay.
        /// </summary>
        public FSTime ETD
        {
            get
            {
                Leg leg = this.activeLeg;
                if (leg == null)
                    return null;
                if (this.NextLeg == null && this.ATD != null)
                    return this.ATD;

                int delay = this.Departure_Delay == null ? 0 : (int)this.Departure_Delay.Timespan.TotalMinutes;
                return new FSTime(leg.STD.MinutesTotal + delay, this.Registration.Rotation, leg.STD.FSTimeFormat);
            }
        }

        /// <summary>
        /// Arrival of that leg: the actual one once it has arrived, else ETD plus the flight time.
        /// </summary>
        public FSTime ETA
        {
            get
            {
                if (this.NextLeg == null && this.ATA != null)
                    return this.ATA;

                FSTime etd = this.ETD;
                if (etd == null)
                    return null;
                return new FSTime(etd.MinutesTotal + this.activeLeg.Flighttime_Total_Minutes, this.Registration.Rotation, etd.FSTimeFormat);
            }
        }

        /// <summary>
        /// The leg in the air at the time: departed and not yet arrived. Null on the ground.
        /// </summary>
        internal Leg GetCurrentLeg(int timeInRotation)
        {
            return this.Registration.Flights.FirstOrDefault(n => GaltaRa.Utilities.General.Math.Mod(timeInRotation - n.STD.MinutesTotal, this.Registration.Rotation) < n.Flighttime_Total_Minutes);
        }

        /// <summary>
        /// The leg that departs first at or after the time.
        /// </summary>
        internal Leg GetNextLeg(int timeInRotation)
        {
            return this.Registration.Flights.OrderBy(n => GaltaRa.Utilities.General.Math.Mod(n.STD.MinutesTotal - timeInRotation, this.Registration.Rotation)).FirstOrDefault();
        }

        /// <summary>
        /// The aircraft starts the leg. The next leg, when it is this one, becomes the current one;
        /// the actual times and the departure delay, which belonged to the leg before, are dropped.
        /// </summary>
        internal void SetupCurrentLeg(Leg leg)
        {
            this.CurrentLeg = this.NextLeg != null && this.NextLeg.Leg == leg ? this.NextLeg : new QUAVELIN_Leg(leg);
            this.NextLeg = null;
            this.ATA = null;
            this.ATD = null;
            this.Departure_Delay = null;
        }

        internal void SetupNextLeg(Leg leg)
        {
            this.NextLeg = new QUAVELIN_Leg(leg);
        }

        /// <summary>
        /// Called when the simulator reports the aircraft at a new position.
        /// </summary>
        protected abstract void onLocationChange();

        /// <summary>
        /// Whether the aircraft is within distanceNM of the waypoint.
        /// </summary>
        protected bool reached(AI_Waypoint waypoint, double distanceNM)
        {
            return this.AISimObject.CurrentLocation.distance(waypoint.GeoPoint) < distanceNM;
        }
    }
}
