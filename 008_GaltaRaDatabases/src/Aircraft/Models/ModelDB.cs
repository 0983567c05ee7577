using System;
using System.Collections.Generic;
using System.Globalization;

namespace GaltaRa.Databases.Aircraft.Models
{
    /// <summary>
    /// The models of Resources/ModelDB.zip: title, ICAO type, average passengers and minimum
    /// turnaround time in minutes.
    /// </summary>
    public class ModelDB
    {
        private readonly Dictionary<string, ModelDBEntry> entries = new Dictionary<string, ModelDBEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Throws when the archive is missing or unreadable.
        /// </summary>
        public ModelDB()
        {
            foreach (string[] row in ResourceArchive.ReadRows("ModelDB.zip"))
            {
                this.entries[row[0]] = new ModelDBEntry(row[0], row[1], int.Parse(row[2], CultureInfo.InvariantCulture), int.Parse(row[3], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Null when no model has this title.
        /// </summary>
        public ModelDBEntry this[string title]
        {
            get
            {
                ModelDBEntry entry;
                return title != null && this.entries.TryGetValue(title.Trim(), out entry) ? entry : null;
            }
        }
    }
}
