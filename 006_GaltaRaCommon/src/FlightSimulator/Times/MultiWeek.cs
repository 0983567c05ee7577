using System;

namespace GaltaRa.Common.FlightSimulator.Times
{
    /// <summary>
    /// Schedules repeat every rotation (10080 minutes is one week). Every rotation is counted from
    /// Monday 1 January 2001 00:00 UTC, so minute 0 of a weekly rotation is Monday 00:00.
    /// </summary>
    public static class MultiWeek
    {
        private static readonly DateTime Epoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The day within the rotation that simTime falls on, from 0.
        /// </summary>
        public static int CalculateRepeatDay(DateTime simTime, int rotation)
        {
            return (int)(simTime - RotationStart(simTime, rotation)).TotalMinutes / 1440;
        }

        /// <summary>
        /// The start of the rotation that holds simTime.
        /// </summary>
        internal static DateTime RotationStart(DateTime simTime, int rotation)
        {
            long minutes = (long)System.Math.Floor((simTime - Epoch).TotalMinutes);
            return Epoch.AddMinutes(minutes - (((minutes % rotation) + rotation) % rotation));
        }
    }
}
