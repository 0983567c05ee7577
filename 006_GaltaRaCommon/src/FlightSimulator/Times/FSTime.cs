using System;

namespace GaltaRa.Common.FlightSimulator.Times
{
    /// <summary>
    /// A time in a schedule that repeats every rotation: minutes since the rotation's start.
    /// </summary>
    public class FSTime
    {
        private readonly int rotation;

        public FSTime(int minutesInRotation, int rotationMinutes)
            : this(minutesInRotation, rotationMinutes, FSTimeFormat.UTC)
        {
        }

        public FSTime(int minutesInRotation, int rotationMinutes, FSTimeFormat format)
        {
            this.rotation = rotationMinutes;
            this.MinutesTotal = Utilities.General.Math.Mod(minutesInRotation, rotationMinutes);
            this.FSTimeFormat = format;
        }

        public int MinutesTotal { get; }
        public FSTimeFormat FSTimeFormat { get; }
        public int Day => this.MinutesTotal / 1440;
        public int Hour => this.MinutesTotal % 1440 / 60;
        public int Minute => this.MinutesTotal % 60;
        public string TwentyfourHourFormat => this.Hour.ToString("00") + ":" + this.Minute.ToString("00");

        /// <summary>
        /// This time in the rotation that holds reference (see MultiWeek).
        /// </summary>
        public DateTime AsDateTimeUTC(DateTime reference)
        {
            return MultiWeek.RotationStart(reference, this.rotation).AddMinutes(this.MinutesTotal);
        }

        /// <summary>
        /// The same moment on a clock offset from UTC by utcOffset.
        /// </summary>
        public FSTime ToLocal(TimeSpan utcOffset)
        {
            return new FSTime(this.MinutesTotal + (int)utcOffset.TotalMinutes, this.rotation, this.FSTimeFormat);
        }
    }
}
