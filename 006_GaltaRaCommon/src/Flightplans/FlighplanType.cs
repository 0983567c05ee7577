namespace GaltaRa.Common.Flightplans
{
    public enum FlighplanType
    {
        /// <summary>
        /// Fixed legs.
        /// </summary>
        SCHEDULE,
        /// <summary>
        /// Candidate flights per registration, from which the program draws a weekly schedule.
        /// </summary>
        FLIGHTPHASE
    }
}
