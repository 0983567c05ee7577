namespace GaltaRa.Common.Flightplans.Database
{
    public class InstalledFlightplanDatabaseEntry
    {
        /// <summary>
        /// The pack's archive name, e.g. "airline.zip".
        /// </summary>
        public string Filename { get; set; }
    }
}
