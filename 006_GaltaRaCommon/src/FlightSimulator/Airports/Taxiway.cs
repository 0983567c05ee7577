using GaltaRa.Common.FlightSimualator.SceneryBGL;

namespace GaltaRa.Common.FlightSimulator.Airports
{
    /// <summary>
    /// An edge of the taxi network between two taxiway points, named by their indexes.
    /// </summary>
    public class Taxiway
    {
        public Taxiway()
        {
        }

        public Taxiway(TaxiPathBGLEntry bgl)
        {
            this.StartIndex = bgl.StartIndex;
            this.EndIndex = bgl.EndIndex;
            this.Type = bgl.Type;
            this.Width = bgl.Width;
        }

        public int StartIndex { get; set; }

        /// <summary>
        /// For a parking path (Type 3) the index of the parking.
        /// </summary>
        public int EndIndex { get; set; }

        /// <summary>
        /// 1 taxi, 2 runway, 3 parking, 4 path, 5 closed, 6 vehicle.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Metres.
        /// </summary>
        public float Width { get; set; }
    }
}
