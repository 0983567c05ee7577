using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Utilities.General;

namespace GaltaRa.Common.FlightSimulator.Airports
{
    /// <summary>
    /// A node of the taxi network.
    /// </summary>
    public class TaxiwayPoint
    {
        public TaxiwayPoint()
        {
        }

        /// <summary>
        /// BGL type 1 is a normal point; every other type is a hold-short point.
        /// </summary>
        public TaxiwayPoint(TaxiPointBGLEntry bgl)
        {
            this.Index = bgl.Index;
            this.Type = bgl.Type == 1 ? TaxiwayPointType.Normal : TaxiwayPointType.HoldShort;
            this.Location = new GeoPoint(bgl.Latitude, bgl.Longitude);
        }

        public int Index { get; set; }

        public TaxiwayPointType Type { get; set; }

        public GeoPoint Location { get; set; }
    }
}
