namespace GaltaRa.Common.FlightSimulator.Airports
{
    /// <summary>
    /// The values are the scenery's parking type codes.
    /// </summary>
    public enum ParkingType
    {
        NONE,
        RAMP_GA,
        RAMP_GA_SMALL,
        RAMP_GA_MEDIUM,
        RAMP_GA_LARGE,
        RAMP_CARGO,
        RAMP_MIL_CARGO,
        RAMP_MIL_COMBAT,
        GATE_SMALL,
        GATE_MEDIUM,
        GATE_HEAVY,
        DOCK_GA,
        FUEL,
        /// <summary>
        /// Parking for ground vehicles.
        /// </summary>
        Service,
        DEICING_AREA
    }
}
