// Stand-in for the simulator's SimConnect client library: the message, data and option types that
// the connector uses, with only the fields it reads or fills.
namespace Microsoft.FlightSimulator.SimConnect
{
    /// <summary>
    /// The library declares many more data types, so these members' numeric values differ from its
    /// own.
    /// </summary>
    public enum SIMCONNECT_DATATYPE
    {
        FLOAT64,
        STRING256,
        WAYPOINT
    }

    public enum SIMCONNECT_WAYPOINT_FLAGS : uint
    {
        NONE = 0,
        SPEED_REQUESTED = 0x04,
        ON_GROUND = 0x00100000
    }

    public enum SIMCONNECT_PERIOD
    {
        ONCE = 1
    }

    public enum SIMCONNECT_DATA_REQUEST_FLAG
    {
        DEFAULT
    }

    public enum SIMCONNECT_DATA_SET_FLAG
    {
        DEFAULT
    }

    /// <summary>
    /// Lacks the library's ALL and BOAT members, so AIRCRAFT onward are numbered lower here.
    /// </summary>
    public enum SIMCONNECT_SIMOBJECT_TYPE
    {
        USER,
        AIRCRAFT,
        HELICOPTER,
        GROUND
    }

    public enum SIMCONNECT_FACILITY_LIST_TYPE
    {
        AIRPORT
    }

    public struct SIMCONNECT_DATA_INITPOSITION
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double Pitch;
        public double Bank;
        public double Heading;
        public uint OnGround;
        public uint Airspeed;
    }

    public struct SIMCONNECT_DATA_LATLONALT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    public struct SIMCONNECT_DATA_WAYPOINT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public uint Flags;
        public double ktsSpeed;
        public double percentThrottle;
    }

    public struct SIMCONNECT_DATA_XYZ
    {
        public double x;
        public double y;
        public double z;
    }

    public struct SIMCONNECT_DATA_FACILITY_AIRPORT
    {
        public string Icao;
    }

    /// <summary>
    /// Empty here; the library's receive header carries size, version and message ID.
    /// </summary>
    public class SIMCONNECT_RECV
    {
    }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
    }

    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        public uint uEventID;
        public uint dwData;
    }

    public class SIMCONNECT_RECV_ASSIGNED_OBJECT_ID : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
        public uint dwentrynumber;
        public uint dwoutof;
        public object[] dwData;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
        public object[] dwData;
    }

    public class SIMCONNECT_RECV_AIRPORT_LIST : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public object[] rgData;
    }

    public class SIMCONNECT_RECV_WEATHER_OBSERVATION : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public string szMetar;
    }
}
