using GaltaRa.Databases.Aircraft;
using GaltaRa.Databases.Aircraft.Models;

namespace GaltaRa.Databases.Combined
{
    /// <summary>
    /// A model with the performance of its aircraft type.
    /// </summary>
    public class CombinedDBEntry
    {
        internal CombinedDBEntry(ModelDBEntry title, AviationDBEntry aviationDBEntry)
        {
            this.Title = title;
            this.AviationDBEntry = aviationDBEntry;
        }

        public ModelDBEntry Title { get; }

        /// <summary>
        /// Null when the model's type is not in the aircraft database.
        /// </summary>
        public AviationDBEntry AviationDBEntry { get; }
    }
}
