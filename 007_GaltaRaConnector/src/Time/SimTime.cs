using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;
using Microsoft.FlightSimulator.SimConnect;

namespace GaltaRa.Connector.Time
{
    /// <summary>
    /// The simulator's clock, asked for on each 1sec event. Every answer raises PropertyChanged
    /// for CurrentSimTime, also when the time stood still, so it serves as the program's tick.
    /// </summary>
    public class SimTime : INotifyPropertyChanged
    {
        private readonly SimConnect_AIG simConnect;

        /// <summary>
        /// The simulator's date and time in UTC.
        /// </summary>
        public DateTime CurrentSimTime { get; private set; }

        /// <summary>
        /// The simulator's TIME OF DAY: 0 dawn, 1 day, 2 dusk, 3 night.
        /// </summary>
        public int CurrentTimeOfDay { get; private set; }

        public SimTime(SimConnect_AIG simConnect)
        {
            this.simConnect = simConnect;
            this.simConnect.RecvEvent += this.SimConnect_RecvEvent;
            this.simConnect.RecvSimobjectDataBytype += this.SimConnect_RecvSimobjectDataBytype;
        }

        private void SimConnect_RecvEvent(object sender, EventArgs e)
        {
            if ((e as RECV_EVENT).EventID == (uint)EventIdentifier.TrafficController_1sec)
                this.simConnect.RequestDataOnSimObjectType(RequestIdentifier.SIMTIME, DataIdentifier.SIMTIME, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
        }

        private void SimConnect_RecvSimobjectDataBytype(object sender, EventArgs e)
        {
            RECV_SIMOBJECT_DATA_BYTYPE message = e as RECV_SIMOBJECT_DATA_BYTYPE;
            if (message.RequestID != (uint)RequestIdentifier.SIMTIME || message.OutOf == 0)
                return;

            DATA_SIMTIME time = (DATA_SIMTIME)message.Data;
            this.CurrentTimeOfDay = (int)time.TimeOfDay;
            this.CurrentSimTime = new DateTime((int)time.Year, (int)time.Month, (int)time.Day, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time.ZuluTime);
            this.NotifyPropertyChanged(nameof(CurrentSimTime));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
