namespace GaltaRa.Common.Environment.Weather
{
    /// <summary>
    /// The METAR phenomena DZ RA SN SG IC PL GR GS UP BR FG FU VA DU SA HZ PY PO SQ FC SS DS, in
    /// that order, and a thunderstorm (descriptor TS).
    /// </summary>
    public enum WEATHER_PHENOMENA
    {
        NONE,
        DRIZZLE,
        RAIN,
        SNOW,
        SNOW_GRAINS,
        ICE_CRYSTALS,
        ICE_PELLETS,
        HAIL,
        SMALL_HAIL,
        UNKNOWN_PRECIPITATION,
        MIST,
        FOG,
        SMOKE,
        VOLCANIC_ASH,
        DUST,
        SAND,
        HAZE,
        SPRAY,
        DUST_WHIRLS,
        SQUALLS,
        FUNNEL_CLOUD,
        SANDSTORM,
        DUSTSTORM,
        THUNDERSTORM
    }
}
