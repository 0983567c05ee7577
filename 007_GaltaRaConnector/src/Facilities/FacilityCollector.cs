using System;
using System.Collections.ObjectModel;
using GaltaRa.Connector.General;
using GaltaRa.Connector.Interface;

namespace GaltaRa.Connector.Facilities
{
    /// <summary>
    /// The airports the simulator reports near the user, by ICAO code, and the request for one
    /// airport's facility data, whose end comes as SimConnect_AIG.RecvFacilityDataEnd (an unknown
    /// airport as RecvException).
    /// </summary>
    public class FacilityCollector
    {
        private readonly SimConnect_AIG simConnect;

        public ObservableCollection<string> ICAOCodes { get; } = new ObservableCollection<string>();

        public FacilityCollector(SimConnect_AIG simConnect)
        {
            this.simConnect = simConnect;
            this.simConnect.RecvAirportList += this.SimConnect_RecvAirportList;
            this.simConnect.SubscribeToAirports(RequestIdentifier.FACILITY_AIRPORT_LIST);
        }

        public void requestFacilityDataForAirportMSFS(string icao)
        {
            this.simConnect.RequestAirportFacilityData(RequestIdentifier.FACILITY_DATA_AIRPORT, icao);
        }

        private void SimConnect_RecvAirportList(object sender, EventArgs e)
        {
            foreach (DATA_FACILITY_AIRPORT airport in (e as RECV_AIRPORT_LIST).Airports)
            {
                if (!this.ICAOCodes.Contains(airport.Icao))
                    this.ICAOCodes.Add(airport.Icao);
            }
        }
    }
}
