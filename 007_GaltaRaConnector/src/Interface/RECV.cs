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

    /// <summary>
    /// The simulator refused or failed a request.
    /// </summary>
    public class RECV_EXCEPTION : EventArgs
    {
        public uint Code { get; set; }
    }

    /// <summary>
    /// Numbered as the simulator numbers its exceptions.
    /// </summary>
    public enum SIMCONNECT_EXCEPTION
    {
        ERROR = 1
    }

    /// <summary>
    /// The id the simulator gave the object that a create request made.
    /// </summary>
    public class RECV_ASSIGNED_OBJECT_ID : EventArgs
    {
        public uint RequestID { get; set; }
        public uint ObjectID { get; set; }
    }

    /// <summary>
    /// One object's data in the answer to a request for all objects of a type. The answer is one
    /// message per object, numbered EntryNumber 1 to OutOf; OutOf is 0 when there is none.
    /// </summary>
    public class RECV_SIMOBJECT_DATA_BYTYPE : EventArgs
    {
        public uint RequestID { get; set; }
        public uint ObjectID { get; set; }
        public uint EntryNumber { get; set; }
        public uint OutOf { get; set; }
        /// <summary>
        /// The struct registered for the requested data definition.
        /// </summary>
        public object Data { get; set; }
    }

    /// <summary>
    /// One object's data asked for with RequestDataOnSimObject.
    /// </summary>
    public class RECV_SIMOBJECT_DATA : EventArgs
    {
        public uint RequestID { get; set; }
        public uint ObjectID { get; set; }
        public object Data { get; set; }
    }

    /// <summary>
    /// Airports the simulator reports near the user.
    /// </summary>
    public class RECV_AIRPORT_LIST : EventArgs
    {
        public DATA_FACILITY_AIRPORT[] Airports { get; set; }
    }

    public class DATA_FACILITY_AIRPORT
    {
        public string Icao { get; set; }
    }

    public class RECV_WEATHER_OBSERVATION : EventArgs
    {
        /// <summary>
        /// The METAR the simulator reports for the station.
        /// </summary>
        public string Data { get; set; }
    }
}
