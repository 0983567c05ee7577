namespace GaltaRa.Databases.Aircraft.Models
{
    /// <summary>
    /// One simulator model, named by its title.
    /// </summary>
    public class ModelDBEntry
    {
        internal ModelDBEntry(string title, string icao, int avgPassengers, int minTurnaroundTime)
        {
            this.Title = title;
            this.ICAO = icao;
            this.AvgPassengers = avgPassengers;
            this.MinTurnaroundTime = minTurnaroundTime;
        }

        public string Title { get; }

        /// <summary>
        /// ICAO type designator of the modelled aircraft.
        /// </summary>
        public string ICAO { get; }

        public int AvgPassengers { get; }

        /// <summary>
        /// Shortest turnaround in minutes.
        /// </summary>
        public int MinTurnaroundTime { get; }
    }
}
