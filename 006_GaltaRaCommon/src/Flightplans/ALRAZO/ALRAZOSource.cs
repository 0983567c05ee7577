using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace GaltaRa.Common.Flightplans.ALRAZO
{
    /// <summary>
    /// A pack's flight plan as written to its archive: one XML document, Flightplan.xml (see
    /// FlightplanExporter for the layout).
    /// </summary>
    public class ALRAZOSource
    {
        internal const string EntryName = "Flightplan.xml";

        internal ALRAZOSource(XDocument document)
        {
            this.Document = document;
        }

        internal XDocument Document { get; }

        /// <summary>
        /// Lays the pack's files out in workFolder, emptied first, packs them into the archive
        /// zipPath and removes workFolder again.
        /// </summary>
        public void Save(string zipPath, string workFolder)
        {
            if (Directory.Exists(workFolder))
            {
                Directory.Delete(workFolder, true);
            }
            Directory.CreateDirectory(workFolder);
            this.Document.Save(Path.Combine(workFolder, EntryName));
            ZipFile.CreateFromDirectory(workFolder, zipPath);
            Directory.Delete(workFolder, true);
        }
    }
}
