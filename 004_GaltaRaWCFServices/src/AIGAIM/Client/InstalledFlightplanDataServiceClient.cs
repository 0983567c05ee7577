/*
 * Client-side WCF proxy for the installed flightplan contract. Each constructor hands its endpoint
 * configuration name, address or binding to ClientBase, which builds the channel.
 * GetInstalledAirlines forwards to that channel, so the call reaches the service and returns its
 * deserialized list.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GaltaRa.WCF.Services.AIGAIM.Client
{
    public class InstalledFlightplanDataServiceClient : ClientBase<IInstalledFlightplanDataService>, IInstalledFlightplanDataService
    {
        public InstalledFlightplanDataServiceClient() : base()
        {
        }

        public InstalledFlightplanDataServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public InstalledFlightplanDataServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public InstalledFlightplanDataServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public InstalledFlightplanDataServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public List<InstalledFlightplanData> GetInstalledAirlines()
        {
            // Channel opens on first use if the client has not been opened explicitly.
            return Channel.GetInstalledAirlines();
        }
    }
}
