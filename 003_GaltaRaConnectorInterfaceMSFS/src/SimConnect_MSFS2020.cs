namespace GaltaRa.Connector.Interface.MSFS
{
    /// <summary>
    /// The connection to MSFS 2020. Its messages are the _MSFS2020 kinds, so handlers can tell
    /// them from another simulator's.
    /// </summary>
    public class SimConnect_MSFS2020 : SimConnect_AIG
    {
        protected override RECV_EVENT NewRecvEvent()
        {
            return new RECV_EVENT_MSFS2020();
        }

        protected override RECV_ASSIGNED_OBJECT_ID NewRecvAssignedObjectID()
        {
            return new RECV_ASSIGNED_OBJECT_ID_MSFS2020();
        }

        protected override RECV_SIMOBJECT_DATA_BYTYPE NewRecvSimobjectDataBytype()
        {
            return new RECV_SIMOBJECT_DATA_BYTYPE_MSFS2020();
        }

        protected override RECV_AIRPORT_LIST NewRecvAirportList()
        {
            return new RECV_AIRPORT_LIST_MSFS2020();
        }

        protected override DATA_FACILITY_AIRPORT NewFacilityAirport()
        {
            return new DATA_FACILITY_AIRPORT_MSFS2020();
        }
    }
}
