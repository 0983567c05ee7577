using System;
using GaltaRa.Databases.Aircraft;
using GaltaRa.Databases.Aircraft.Models;

namespace GaltaRa.Databases.Combined
{
    /// <summary>
    /// The aircraft and model databases. A database that cannot be read is logged and left null.
    /// </summary>
    public class CombinedDB
    {
        public CombinedDB()
        {
            try
            {
                this.AircraftDB = new AircraftDB();
            }
            catch (Exception e)
            {
                DatabaseLogger.logStackTrace("Unable to read the aircraft database: " + e.Message);
            }
            try
            {
                this.ModelDB = new ModelDB();
            }
            catch (Exception e)
            {
                DatabaseLogger.logStackTrace("Unable to read the model database: " + e.Message);
            }
        }

        public AircraftDB AircraftDB { get; }

        public ModelDB ModelDB { get; }

        /// <summary>
        /// The entry of the model with this simulator title; null when the title is unknown.
        /// </summary>
        public CombinedDBEntry this[string title]
        {
            get
            {
                ModelDBEntry model = this.ModelDB?[title];
                return model == null ? null : new CombinedDBEntry(model, this.AircraftDB?[model.ICAO]);
            }
        }
    }
}
