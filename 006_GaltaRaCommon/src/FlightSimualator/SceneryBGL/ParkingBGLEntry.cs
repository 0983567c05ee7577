namespace GaltaRa.Common.FlightSimualator.SceneryBGL
{
    /// <summary>
    /// A parking; parking paths refer to it by its Index, its place in the airport's list.
    /// </summary>
    public class ParkingBGLEntry
    {
        public int Index { get; internal set; }

        /// <summary>
        /// 0 none, 1 PARKING, 2-9 N_PARKING to NW_PARKING clockwise, 10 GATE, 11 DOCK, 12-37 GATE_A to GATE_Z.
        /// </summary>
        public int Name { get; internal set; }

        public int Number { get; internal set; }

        /// <summary>
        /// 1 RAMP_GA, 2-4 RAMP_GA_SMALL to _LARGE, 5 RAMP_CARGO, 6 RAMP_MIL_CARGO, 7 RAMP_MIL_COMBAT,
        /// 8-10 GATE_SMALL to _HEAVY, 11 DOCK_GA, 12 FUEL, 13 vehicles, 14 de-icing.
        /// </summary>
        public int Type { get; internal set; }

        /// <summary>
        /// Metres.
        /// </summary>
        public float Radius { get; internal set; }

        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        /// <summary>
        /// True when a jetway record serves this parking.
        /// </summary>
        public bool HasJetway { get; internal set; }
    }
}
