/*
 * The constructor attaches two handlers to connection-wide events of the shared SimConnect_AIG, so
 * asking and answering are split: the event handler sends a by-type request for the user's
 * aircraft, and the data handler picks out the matching reply by RequestID, stores it and notifies
 * listeners.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using Microsoft.FlightSimulator.SimConnect;

namespace GaltaRa.Connector.SimObject
{
    /// <summary>
    /// The user's aircraft position, asked for on each 1sec event. Every answer raises
    /// PropertyChanged for CurrentUserPosition; until the first one all values are 0.
    /// </summary>
    public class UserPosition : INotifyPropertyChanged
    {
        private readonly SimConnect_AIG simConnect;

        /// <summary>
        /// Each reply replaces this with a new object rather than changing it, so a reference a
        /// listener kept still shows the earlier values.
        /// </summary>
        public UserPostionInformation CurrentUserPosition { get; private set; } = new UserPostionInformation();

        public UserPosition(SimConnect_AIG simConnect)
        {
            this.simConnect = simConnect;
            this.simConnect.RecvEvent += this.SimConnect_RecvEvent;
            this.simConnect.RecvSimobjectDataBytype += this.SimConnect_RecvSimobjectDataBytype;
        }

        private void SimConnect_RecvEvent(object sender, EventArgs e)
        {
            // The 0 radius with the USER type limits the request to the user's own aircraft.
            if ((e as RECV_EVENT).EventID == (uint)EventIdentifier.TrafficController_1sec)
                this.simConnect.RequestDataOnSimObjectType(RequestIdentifier.USERPOSITION, DataIdentifier.USERPOSITION, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
        }

        private void SimConnect_RecvSimobjectDataBytype(object sender, EventArgs e)
        {
            RECV_SIMOBJECT_DATA_BYTYPE message = e as RECV_SIMOBJECT_DATA_BYTYPE;
            // Replies to every by-type request arrive here, so other RequestIDs are left to their
            // own handlers; OutOf 0 means no object was returned, and the last position stays.
            if (message.RequestID != (uint)RequestIdentifier.USERPOSITION || message.OutOf == 0)
                return;

            DATA_LATLONALT position = (DATA_LATLONALT)message.Data;
            this.CurrentUserPosition = new UserPostionInformation { Latitude = position.Latitude, Longitude = position.Longitude, Altitude = position.Altitude };
            this.NotifyPropertyChanged(nameof(CurrentUserPosition));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Degrees; the altitude in feet.
    /// </summary>
    public class UserPostionInformation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }
}
