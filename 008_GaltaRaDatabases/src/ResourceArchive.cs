using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace GaltaRa.Databases
{
    /// <summary>
    /// The database archives shipped in the Resources folder beside the entry executable. Each
    /// archive holds one comma-separated table whose first line names the columns.
    /// </summary>
    internal static class ResourceArchive
    {
        internal static string Folder
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources"); }
        }

        internal static List<string[]> ReadRows(string archiveName)
        {
            List<string[]> rows = new List<string[]>();
            using (ZipArchive archive = new ZipArchive(File.OpenRead(Path.Combine(Folder, archiveName))))
            using (StreamReader reader = new StreamReader(archive.Entries[0].Open()))
            {
                reader.ReadLine();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        rows.Add(line.Split(','));
                    }
                }
            }
            return rows;
        }
    }
}
