using System;
using System.IO;
using System.Net;

namespace GaltaRa.Databases.Updater
{
    /// <summary>
    /// Brings the database archives in the Resources folder up to date from the update server.
    /// </summary>
    public static class DBUpdater
    {
        private static readonly string[] Archives = { "AircraftDB.zip", "ModelDB.zip", "AirportDB.zip" };

        /// <summary>
        /// The folder on the update server that holds the archives by name.
        /// </summary>
        public static string Server { get; set; } = "http://fleetdata.example/files/Resources/TC_data/Databases/";

        /// <summary>
        /// Downloads every archive that is missing or older than the server's copy. A server that
        /// cannot be reached throws a WebException.
        /// </summary>
        public static void CheckOnline()
        {
            Directory.CreateDirectory(ResourceArchive.Folder);
            foreach (string archive in Archives)
            {
                string path = Path.Combine(ResourceArchive.Folder, archive);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Server), archive));
                if (File.Exists(path))
                {
                    request.IfModifiedSince = File.GetLastWriteTimeUtc(path);
                }
                try
                {
                    using (WebResponse response = request.GetResponse())
                    using (Stream body = response.GetResponseStream())
                    using (FileStream file = File.Create(path))
                    {
                        body.CopyTo(file);
                    }
                    DatabaseLogger.logStackTrace("Updated " + archive);
                }
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotModified)
                {
                }
            }
        }
    }
}
