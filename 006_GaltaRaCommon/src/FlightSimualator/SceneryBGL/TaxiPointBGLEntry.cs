namespace GaltaRa.Common.FlightSimualator.SceneryBGL
{
    /// <summary>
    /// A taxi point; paths refer to it by its Index, its place in the airport's list.
    /// </summary>
    public class TaxiPointBGLEntry
    {
        public int Index { get; internal set; }

        /// <summary>
        /// 1 normal, 2 hold short, 3 ILS hold short, 4 and 5 the same without markings.
        /// </summary>
        public byte Type { get; internal set; }

        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }
    }
}
