using System.Runtime.InteropServices;

namespace GaltaRa.Connector.Interface
{
    /// <summary>
    /// Where a new object is placed: degrees, feet, knots; OnGround 1 or 0.
    /// </summary>
    public struct DATA_INITPOSITION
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

    /// <summary>
    /// Degrees; the altitude in metres for the observer, in feet where the user's position is read.
    /// </summary>
    public struct DATA_LATLONALT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    /// <summary>
    /// A point of an object's route: degrees, feet, knots.
    /// </summary>
    public struct DATA_WAYPOINT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double Speed;
        public bool OnGround;
    }

    public struct DATA_XYZ
    {
        public double X;
        public double Y;
        public double Z;
    }

    public enum PERIOD
    {
        ONCE = 1
    }

    /// <summary>
    /// One value written to an object.
    /// </summary>
    internal struct DATA_VALUE
    {
        public double Value;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    internal struct DATA_SIMTIME
    {
        public double Year;
        public double Month;
        public double Day;
        /// <summary>
        /// Seconds since midnight UTC.
        /// </summary>
        public double ZuluTime;
        public double TimeOfDay;
    }

    /// <summary>
    /// What is followed of each AI object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    internal struct DATA_AIOBJECT
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Title;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string AtcID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string TrafficState;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double Heading;
        public double Airspeed;
        public double OnGround;
        public double IsUser;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string AssignedParking;
    }
}
