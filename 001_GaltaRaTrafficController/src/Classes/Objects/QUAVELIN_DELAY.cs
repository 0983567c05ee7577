using System;

namespace GaltaRa.TrafficController.Classes.Objects
{
    /// <summary>
    /// A departure delay: why, and by how much.
    /// </summary>
    class QUAVELIN_DELAY
    {
        public QUAVELIN_DELAY_REASON Reason { get; set; }

        public TimeSpan Timespan { get; set; }
    }
}
