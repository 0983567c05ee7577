namespace GaltaRa.Connector.Interface.P3D
{
    /// <summary>
    /// The connection to Prepar3D (v3 to v5), which also offers observer cameras.
    /// </summary>
    public class SimConnect_P3D : SimConnect_AIG
    {
        /// <summary>
        /// Places a new camera named name at the position (metres).
        /// </summary>
        internal void CreateObserver(string name, DATA_LATLONALT position)
        {
            this.Client.CreateObserver(name, latLonAlt(position));
        }

        internal void ObserverTrackEntityOn(string name, uint objectID)
        {
            this.Client.ObserverTrackEntityOn(name, objectID);
        }

        internal void SetObserverZoom(string name, float zoom)
        {
            this.Client.SetObserverZoom(name, zoom);
        }
    }
}
