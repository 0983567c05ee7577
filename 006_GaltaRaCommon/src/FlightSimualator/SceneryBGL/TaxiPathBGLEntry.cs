namespace GaltaRa.Common.FlightSimualator.SceneryBGL
{
    /// <summary>
    /// A taxi path between two taxi points, or from a taxi point to a parking (type 3).
    /// </summary>
    public class TaxiPathBGLEntry
    {
        public int StartIndex { get; internal set; }

        /// <summary>
        /// A taxi point index, or a parking index for a type 3 path.
        /// </summary>
        public int EndIndex { get; internal set; }

        /// <summary>
        /// 1 taxi, 2 runway, 3 parking, 4 path, 5 closed, 6 vehicle.
        /// </summary>
        public int Type { get; internal set; }

        /// <summary>
        /// Metres.
        /// </summary>
        public float Width { get; internal set; }
    }
}
