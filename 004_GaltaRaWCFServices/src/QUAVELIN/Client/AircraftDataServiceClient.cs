/*
 * Client-side WCF proxy for the aircraft data contract, built through the same ClientBase
 * constructors as the other client. Each operation forwards unchanged to the channel. One fetches
 * injected traffic records, one asks the service to remove an object by ID, and one resets the
 * removed object IDs.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GaltaRa.WCF.Services.QUAVELIN.Client
{
    public class AircraftDataServiceClient : ClientBase<IAircraftDataService>, IAircraftDataService
    {
        public AircraftDataServiceClient() : base()
        {
        }

        public AircraftDataServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public AircraftDataServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public AircraftDataServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public AircraftDataServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public List<AircraftData> GetALRAZOInjectedTraffic()
        {
            return Channel.GetALRAZOInjectedTraffic();
        }

        public void RemoveALRAZOSimObject(uint objectID)
        {
            // Returns nothing; failures surface as exceptions from the channel.
            Channel.RemoveALRAZOSimObject(objectID);
        }

        public void ResetRemovedObjectIDs()
        {
            Channel.ResetRemovedObjectIDs();
        }
    }
}
