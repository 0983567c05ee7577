/*
 * Declares five MSFS2020-named subclasses of receive and facility data types; none adds fields,
 * methods or overrides, so each instance behaves as its base type apart from having a public
 * parameterless constructor.
 */
using Microsoft.FlightSimulator.SimConnect;
using System.Windows.Threading;

namespace GaltaRa.Connector.Interface.MSFS
{
    public class RECV_EVENT_MSFS2020 : RECV_EVENT
    {
        /// <summary>
        /// The empty body still runs the base type's parameterless constructor implicitly, so each
        /// base must expose one to these subclasses.
        /// </summary>
        public RECV_EVENT_MSFS2020()
        {
        }
    }

    public class RECV_ASSIGNED_OBJECT_ID_MSFS2020 : RECV_ASSIGNED_OBJECT_ID
    {
        public RECV_ASSIGNED_OBJECT_ID_MSFS2020()
        {
        }
    }


    public class RECV_SIMOBJECT_DATA_BYTYPE_MSFS2020 : RECV_SIMOBJECT_DATA_BYTYPE
    {
        public RECV_SIMOBJECT_DATA_BYTYPE_MSFS2020()
        {
        }
    }

    public class RECV_AIRPORT_LIST_MSFS2020 : RECV_AIRPORT_LIST
    {
        public RECV_AIRPORT_LIST_MSFS2020()
        {
        }
    }

    public class DATA_FACILITY_AIRPORT_MSFS2020 : DATA_FACILITY_AIRPORT
    {
        public DATA_FACILITY_AIRPORT_MSFS2020()
        {
        }
    }
}
