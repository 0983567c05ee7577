/*
 * Delay reasons with explicit values 0 to 11; NONE is 0 and so the default.
 */
namespace GaltaRa.TrafficController.Classes.Objects
{
    public enum QUAVELIN_DELAY_REASON
    {
        NONE = 0,
        AIRLINE_OPERATIONS = 1,
        BOARDING = 2,
        DEBOARDING = 3,
        TECHNICAL = 4,
        AIRPORT_OPERATIONS = 5,
        RAMP_HANDLING = 6,
        SECURITY = 7,
        ATC = 8,
        WEATHER = 9,
        DEICE = 10,
        LATE_ARRIVAL = 11
    }
}
