/*
 * Declares a WCF service contract with one operation returning installed airline flightplan
 * records.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GaltaRa.WCF.Services.AIGAIM
{
    [ServiceContract]
    public interface IInstalledFlightplanDataService
    {
        [OperationContract]
        List<InstalledFlightplanData> GetInstalledAirlines();
    }
}
