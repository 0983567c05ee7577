using GaltaRa.Utilities.FlightSimulator;

namespace GaltaRa.Common.FlightSimulator
{
    /// <summary>
    /// A simulator found on this machine.
    /// </summary>
    public class InstalledFSVersion
    {
        public InstalledFSVersion(FSType fsType, string location, string packageLocation = null)
        {
            this.FSType = fsType;
            this.Location = location;
            this.PackageLocation = packageLocation;
        }

        public FSType FSType { get; }

        /// <summary>
        /// The install folder; for MSFS 2020 the folder of its UserCfg.opt.
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// MSFS 2020's packages folder (Official and Community); null for the others.
        /// </summary>
        public string PackageLocation { get; }

        public override string ToString()
        {
            return this.FSType + " (" + (this.PackageLocation ?? this.Location) + ")";
        }
    }
}
