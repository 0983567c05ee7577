using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Cache;

namespace GaltaRa.TrafficController.Classes.Objects
{
    /// <summary>
    /// A ground contact point (wheel, skid) of a live object, from its model.
    /// </summary>
    class QUAVELIN_ContactPoint
    {
        internal ContactPointInfo Info { get; private set; }

        public QUAVELIN_ContactPoint(ContactPointInfo info, QUAVELIN_AISimObject owner, SimConnect_AIG simConnect)
        {
            this.Info = info;
        }
    }
}
