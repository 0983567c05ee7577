/*
 * Wraps one simulator AI object for the traffic controller. It holds the connector's AISimObject,
 * the SimConnect_AIG channel used to write to it, route-progress fields, and the interactive and
 * contact points built from its SimObjectInfo. The flap, light and speed setters address
 * AISimObject.ObjectID through SimConnect, so they need both to be set. SimObjectInfo should be
 * assigned once SimConnect holds a value, because each point is created with whatever channel is
 * held at that moment. IsInfrontOf compares two wrapped objects by position and heading, and
 * changes are reported through INotifyPropertyChanged.
 */
using GaltaRa.Common.Flightplans.ALRAZO.LANVORARoute;
using GaltaRa.Connector.AITraffic;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Cache;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.Utilities.General;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaRa.TrafficController.Classes.Objects
{
    abstract class QUAVELIN_AISimObject : INotifyPropertyChanged
    {
        private AISimObject aisimObject;

        public AISimObject AISimObject
        {
            get { return aisimObject; }
            // Raises a change notification on every assignment, even when the same object is set
            // again.
            protected set { aisimObject = value; NotifyPropertyChanged("AISimObject"); }
        }
        
        /// <summary>
        /// Of the constructors shown, only the parameterless one sets this to true; the other
        /// leaves it false.
        /// </summary>
        public bool IsQUAVELINControlled
        {
            get; protected set;
        }

        public DateTime Injected { get; set; }

        public List<AI_Waypoint> Waypoints = new List<AI_Waypoint>();
        internal List<QUAVELIN_InteractivePoint> InteractivePoints { get; private set; } = new List<QUAVELIN_InteractivePoint>();
        internal List<QUAVELIN_ContactPoint> ContactPoints { get; private set; } = new List<QUAVELIN_ContactPoint>();

        /// <summary>
        /// Used by every setter method and handed to each point created in the SimObjectInfo
        /// setter. The parameterless constructor leaves it unassigned, so a subclass must fill it
        /// before those are used.
        /// </summary>
        protected SimConnect_AIG SimConnect;

        private string title;
        public string Title {
            get {
                // While an AISimObject is attached, its TITLE is reported and the stored value is
                // ignored. The stored value only shows when AISimObject is null, as after the
                // parameterless constructor.
                if (AISimObject == null)
                    return title;

                return AISimObject.TITLE;
            }
            set { title = value; }
        }
        internal int nextWaypointIndex;
        internal bool waypointWithSpecialOperation;
        internal int waypointIDWithSpecialOperation;
        internal LANVORARoute_Waypoint_Operation WaypointOperation;
        internal int offset;
        public bool ReinjectionBlocked = false;

        private SimObjectInfo simObjectInfo;

        public SimObjectInfo SimObjectInfo
        {
            get
            {
                return simObjectInfo;
            }

            set
            {
                // A null value is stored and then throws at value.InteractionPoints. Each
                // assignment appends to the point lists without clearing them, so assigning twice
                // keeps the earlier points as well.
                simObjectInfo = value;

                foreach (InteractionPointInfo interactionPoint in value.InteractionPoints)
                {
                    InteractivePoints.Add(new QUAVELIN_InteractivePoint(interactionPoint, this, SimConnect));
                }

                foreach (ContactPointInfo contactPoint in value.ContactPoints)
                {
                    ContactPoints.Add(new QUAVELIN_ContactPoint(contactPoint, this, SimConnect));
                }

                NotifyPropertyChanged("SimObjectInfo");
            }
        }

        public QUAVELIN_AISimObject(AISimObject aiobject, SimConnect_AIG simConnect)
        {
            AISimObject = aiobject;
            SimConnect = simConnect;
        }

        public QUAVELIN_AISimObject()
        {
            IsQUAVELINControlled = true;
            NotifyPropertyChanged("IsQUAVELINControlled");
        }

        /// <summary>
        /// Returns true when the other object lies outside the 180-degree sector centred on this
        /// object's PLANE_HEADING_DEGREES_TRUE, that is, behind it. The heading() result from this
        /// location to the other's is tested against bounds 90 degrees either side of that heading.
        /// Both objects need an AISimObject.
        /// </summary>
        public bool IsInfrontOf(QUAVELIN_AISimObject otherSimObject)
        {
            double headingToOtherObject = AISimObject.CurrentLocation.heading(otherSimObject.AISimObject.CurrentLocation);
            double leftBound = GaltaRa.Utilities.General.Math.Mod(AISimObject.PLANE_HEADING_DEGREES_TRUE - 90, 360);
            double rightBound = GaltaRa.Utilities.General.Math.Mod(AISimObject.PLANE_HEADING_DEGREES_TRUE + 90, 360);

            // Headings from 180 up to 270 use this branch, those from 90 up to 180 the next one.
            // Exactly 270 falls through to the default test below.
            if (AISimObject.PLANE_HEADING_DEGREES_TRUE < 270 && AISimObject.PLANE_HEADING_DEGREES_TRUE >= 180)
            {
                // Example: heading 200 gives bounds 110 and 290, so a value of 300 or 50 returns
                // true and 200 returns false.
                if (headingToOtherObject > rightBound)
                    return true;

                if (headingToOtherObject > 0 && headingToOtherObject < leftBound)
                    return true;

                return false;
            }
            else if (AISimObject.PLANE_HEADING_DEGREES_TRUE >= 90 && AISimObject.PLANE_HEADING_DEGREES_TRUE < 180)
            {
                // Example: heading 120 gives bounds 30 and 210, so 250 or 10 returns true and 120
                // returns false.
                if (headingToOtherObject > rightBound)
                    return true;

                if (headingToOtherObject < 360 && headingToOtherObject < leftBound)
                    return true;

                return false;
            }

            // Here leftBound exceeds rightBound, as heading 300 gives 210 and 30, so true means a
            // value strictly between 30 and 210.
            if (headingToOtherObject < leftBound && headingToOtherObject > rightBound)
                return true;

            return false;
        }

        internal void setFlaps(double value)
        {
            // The same value is written to both the percent and the index identifier.
            SimConnect.SetDataOnSimObject(SetDataIdentifier.FLAPS_HANDLE_PERCENT, AISimObject.ObjectID, 0, value);
            SimConnect.SetDataOnSimObject(SetDataIdentifier.FLAPS_HANDLE_INDEX, AISimObject.ObjectID, 0, value);
        }

        internal void setFuel(double value)
        {
        }

        internal void SetHeadlights(int value)
        {
        }

        /// <summary>
        /// Each light setter writes the given int unchanged to one light identifier on this
        /// object's ObjectID.
        /// </summary>
        internal void SetStrobeLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_STROBE_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetPanalLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_PANEL_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetLandingLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_LANDING_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetTaxiLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_TAXI_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetBeaconLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_BEACON_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetNavLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_NAV_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetLogoLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_LOGO_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetWingLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_WING_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetRecognitation(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_RECOGNITION, AISimObject.ObjectID, 0, value);
        }

        internal void SetCabinLights(int value)
        {
            SimConnect.SetDataOnSimObject(SetDataIdentifier.LIGHT_CABIN_ON, AISimObject.ObjectID, 0, value);
        }

        internal void SetSpeed(double value)
        {
            // Writes the speed, then asks once for SIM_ON_GROUND under the SPEED_ACCORDING_TO
            // request identifier, so the reply arrives tagged with that identifier.
            SimConnect.SetDataOnSimObject(SetDataIdentifier.ACCORDING_TO, AISimObject.ObjectID, 0, value);
            SimConnect.RequestDataOnSimObject(RequestIdentifier.SPEED_ACCORDING_TO, DataIdentifier.SIM_ON_GROUND, AISimObject.ObjectID, Connector.Interface.PERIOD.ONCE);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Does nothing when no handler is attached. Callers in this class pass the property
            // name explicitly instead of relying on CallerMemberName.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            // Gives object's default text, which is the full type name of the concrete subclass.
            return base.ToString();
        }
    }
}
