/*
 * Declares the WCF contract for reading injected traffic as AircraftData records, removing an
 * object by ID, and resetting removed IDs.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GaltaRa.WCF.Services.QUAVELIN
{
    [ServiceContract]
    public interface IAircraftDataService
    {
        [OperationContract]
        List<AircraftData> GetALRAZOInjectedTraffic();
        [OperationContract]
        void RemoveALRAZOSimObject(uint objectID);
        [OperationContract]
        void ResetRemovedObjectIDs();
    }
}
