using GaltaRa.Connector.Interface;
using GaltaRa.TrafficController.Classes.Cache;
using GaltaRa.Utilities.General;

namespace GaltaRa.TrafficController.Classes.Objects
{
    /// <summary>
    /// A door or service point of a live object, from its model's interaction points.
    /// </summary>
    class QUAVELIN_InteractivePoint
    {
        internal InteractionPointInfo Info { get; private set; }

        private readonly QUAVELIN_AISimObject owner;

        public QUAVELIN_InteractivePoint(InteractionPointInfo info, QUAVELIN_AISimObject owner, SimConnect_AIG simConnect)
        {
            this.Info = info;
            this.owner = owner;
        }

        /// <summary>
        /// Where the point is now: OffsetZ metres ahead of the object's position along its heading,
        /// OffsetX metres to its right (negative: left).
        /// </summary>
        internal GeoPoint GetLocation()
        {
            return Airports.QUAVELIN_ParkingSpot.Offset(this.owner.AISimObject.CurrentLocation, this.owner.AISimObject.PLANE_HEADING_DEGREES_TRUE, this.Info.OffsetZ, this.Info.OffsetX);
        }
    }
}
