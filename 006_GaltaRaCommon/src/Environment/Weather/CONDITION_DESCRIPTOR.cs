namespace GaltaRa.Common.Environment.Weather
{
    /// <summary>
    /// The METAR descriptors MI, PR, BC, DR, BL, SH, TS and FZ, in that order.
    /// </summary>
    public enum CONDITION_DESCRIPTOR
    {
        NONE,
        MINIMAL_SHALLOW,
        PARTIAL,
        PATCHES,
        LOW_DRIFTING,
        BLOWING,
        SHOWERS,
        THUNDERSTORM,
        FREEZING
    }
}
