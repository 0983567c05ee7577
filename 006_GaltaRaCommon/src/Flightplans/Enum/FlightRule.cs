/*
 * The two flight rules; route files hold this choice as text.
 */
namespace GaltaRa.Common.Flightplans.Enum
{
    public enum FlightRule
    {
        VFR,
        IFR
    }
}
