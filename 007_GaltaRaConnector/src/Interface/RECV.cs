using System;

namespace GaltaRa.Connector.Interface
{
    /// <summary>
    /// A system event the simulator sent for a subscribed event id.
    /// </summary>
    public class RECV_EVENT : EventArgs
    {
        public uint EventID { get; set; }
        /// <summary>
        /// The event's value, e.g. 0 for a pause event while the simulation runs.
        /// </summary>
        public uint Data { get; set; }
    }

    public class RECV_ASSIGNED_OBJECT_ID : EventArgs
    {
    }

    public class RECV_SIMOBJECT_DATA_BYTYPE : EventArgs
    {
    }

    public class RECV_AIRPORT_LIST : EventArgs
    {
    }

    public class DATA_FACILITY_AIRPORT
    {
    }
}
