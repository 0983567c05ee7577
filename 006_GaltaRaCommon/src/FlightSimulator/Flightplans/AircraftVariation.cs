/*
 * A concrete aircraft variation; building one adds it to the schedule's variations.
 */
namespace GaltaRa.Common.FlightSimulator.Flightplans
{
    public class AircraftVariation : Variation
    {
        public AircraftVariation(string title, Schedule schedule)
            : base(title, schedule)
        {
        }
    }
}
