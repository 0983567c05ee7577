namespace GaltaRa.Common.Flightplans.Database.Local
{
    public class LANVORAFlightplanDatabaseLocalEntry : InstalledFlightplanDatabaseEntry
    {
        /// <summary>
        /// The operator's country, whose closed airspace its routes avoid.
        /// </summary>
        public string Country { get; set; }
    }
}
