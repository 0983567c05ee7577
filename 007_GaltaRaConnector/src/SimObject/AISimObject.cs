using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.Interface;
using GaltaRa.Utilities.General;

namespace GaltaRa.Connector.SimObject
{
    /// <summary>
    /// An object the simulator reports, kept up to date from the data it sends for it.
    /// </summary>
    public class AISimObject : INotifyPropertyChanged
    {
        public uint ObjectID { get; private set; }
        public string TITLE { get; private set; }
        public string ATC_ID { get; private set; }

        /// <summary>
        /// The last reported position; its elevation is PLANE_ALTITUDE in feet.
        /// </summary>
        public GeoPoint CurrentLocation { get; private set; }

        /// <summary>
        /// The track: every reported position that differed from the one before, oldest first.
        /// </summary>
        public List<GeoPoint> Positions { get; } = new List<GeoPoint>();

        /// <summary>
        /// When the position last changed (local clock).
        /// </summary>
        public DateTime LastPositionUpdate { get; private set; }

        public double PLANE_ALTITUDE { get; private set; }
        public double PLANE_HEADING_DEGREES_TRUE { get; private set; }
        public double AIRSPEED_TRUE { get; private set; }

        public AISimObject(uint objectID)
        {
            this.ObjectID = objectID;
        }

        internal virtual void Update(DATA_AIOBJECT data)
        {
            this.TITLE = data.Title;
            this.ATC_ID = data.AtcID;
            this.PLANE_ALTITUDE = data.Altitude;
            this.PLANE_HEADING_DEGREES_TRUE = data.Heading;
            this.AIRSPEED_TRUE = data.Airspeed;

            if (this.CurrentLocation == null || this.CurrentLocation.getLAT() != data.Latitude || this.CurrentLocation.getLON() != data.Longitude || this.CurrentLocation.getELEV() != data.Altitude)
            {
                GeoPoint location = new GeoPoint(data.Latitude, data.Longitude);
                location.setELEV(data.Altitude);
                this.CurrentLocation = location;
                this.Positions.Add(location);
                this.LastPositionUpdate = DateTime.Now;
                this.NotifyPropertyChanged(nameof(CurrentLocation));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// An aircraft: it also follows the simulator's traffic state and whether it is on the ground.
    /// </summary>
    public class AISimObject_Aviation : AISimObject
    {
        public AI_TRAFFIC_STATE AI_TRAFFIC_STATE { get; private set; }
        public bool IsAirborn { get; private set; }

        /// <summary>
        /// The stand the simulator gave the aircraft, e.g. "GATE A 12"; empty when it has none.
        /// </summary>
        public string AI_TRAFFIC_ASSIGNED_PARKING { get; private set; }

        public AISimObject_Aviation(uint objectID) : base(objectID)
        {
        }

        /// <summary>
        /// A reported state that names no AI_TRAFFIC_STATE leaves the state as it was.
        /// </summary>
        internal override void Update(DATA_AIOBJECT data)
        {
            base.Update(data);
            this.IsAirborn = data.OnGround == 0;
            this.AI_TRAFFIC_ASSIGNED_PARKING = data.AssignedParking;

            string name = new string(data.TrafficState.Where(n => char.IsLetterOrDigit(n) || n == ' ' || n == '_').ToArray()).Trim().Replace(' ', '_');
            AI_TRAFFIC_STATE state;
            if (Enum.TryParse(name, true, out state) && Enum.IsDefined(typeof(AI_TRAFFIC_STATE), state) && state != this.AI_TRAFFIC_STATE)
            {
                this.AI_TRAFFIC_STATE = state;
                this.NotifyPropertyChanged(nameof(AI_TRAFFIC_STATE));
            }
        }
    }

    public class AISimObject_Airplane : AISimObject_Aviation
    {
        public AISimObject_Airplane(uint objectID) : base(objectID)
        {
        }
    }

    public class AISimObject_Helicopter : AISimObject_Aviation
    {
        public AISimObject_Helicopter(uint objectID) : base(objectID)
        {
        }
    }

    /// <summary>
    /// The Prepar3D kind of aircraft, whose AI_TRAFFIC_STATE carries Prepar3D's states; the
    /// collector reports aircraft by their airplane or helicopter kind.
    /// </summary>
    public class AISimObject_P3D : AISimObject_Aviation
    {
        public AISimObject_P3D(uint objectID) : base(objectID)
        {
        }
    }
}
