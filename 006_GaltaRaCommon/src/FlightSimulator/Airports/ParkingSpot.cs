using GaltaRa.Utilities.General;

namespace GaltaRa.Common.FlightSimulator.Airports
{
    /// <summary>
    /// A stand, named as the simulator names it: "GATE A" 12, "PARKING" 5.
    /// </summary>
    public class ParkingSpot
    {
        public string Name { get; set; }

        public int Number { get; set; }

        public string Suffix { get; set; } = "";

        public GeoPoint Location { get; set; }

        /// <summary>
        /// The stand's place in the airport's list; parking paths end at this index.
        /// </summary>
        public int Index { get; set; }
    }
}
