namespace GaltaRa.Common.Aviation.Airlines
{
    /// <summary>
    /// How ATC calls the aircraft: by the airline's ICAO callsign, or (NULL) by its flight number alone.
    /// </summary>
    public enum CALLSIGN_TYPE
    {
        ICAO_AIRLINE,
        NULL
    }
}
