/*
 * Kinds of candidate flight, stored by name in a pack's Flighttype attribute.
 */
namespace GaltaRa.Common.Flightplans.ALRAZO
{
    public enum ALRAZO_FLIGHTTYPE
    {
        RevenueFlight,
        OtherFlight,
        ReliefFlight,
        ColdReliefFlight,
        ColdOtherFlight
    }
}
