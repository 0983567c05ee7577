using GaltaRa.Connector.Interface;
using GaltaRa.Connector.Interface.P3D;

namespace GaltaRa.Connector.View.Observers
{
    /// <summary>
    /// A Prepar3D observer camera. It starts at zoom 1; each zoom step doubles or halves it.
    /// </summary>
    public class Observer_P3D : Observer
    {
        private readonly SimConnect_P3D simConnect;
        private float zoom = 1;

        /// <summary>
        /// Creates the camera at the position; the altitude is in metres.
        /// </summary>
        public Observer_P3D(SimConnect_P3D simConnect, string name, double latitude, double longitude, double altitude)
        {
            this.simConnect = simConnect;
            this.Name = name;
            this.simConnect.CreateObserver(name, new DATA_LATLONALT { Latitude = latitude, Longitude = longitude, Altitude = altitude });
        }

        public override void FollowObject(uint objectID)
        {
            this.simConnect.ObserverTrackEntityOn(this.Name, objectID);
        }

        public override void ZoomIn()
        {
            this.zoom *= 2;
            this.simConnect.SetObserverZoom(this.Name, this.zoom);
        }

        public override void ZoomOut()
        {
            this.zoom /= 2;
            this.simConnect.SetObserverZoom(this.Name, this.zoom);
        }
    }
}
