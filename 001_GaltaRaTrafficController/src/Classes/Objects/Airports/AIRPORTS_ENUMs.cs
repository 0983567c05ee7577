/*
 * Airport enumerations: flight instruction kinds, weather status steps from CLOSED to OPEN, and
 * runway versus helipad.
 */
namespace GaltaRa.TrafficController.Classes.Objects.Airports
{
    public enum FlightInstructionType
    {
        Approach,
        Departure,
        Taxi
    }

    public enum AIRPORT_WEATHER_STATUS
    {
        CLOSED, CAT_I, CAT_II, CAT_IIIa, CAT_IIIb, CAT_IIIc, OPEN
    }
    public enum RunwayType
    {
        RUNWAY,
        HELIPAD
    }
}
