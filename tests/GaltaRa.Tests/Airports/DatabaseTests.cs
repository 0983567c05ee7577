/*
 * Writes three small zipped CSV tables into a Resources folder beside the entry assembly, then
 * checks what the airport, combined and updater databases read from them: time-zone offsets by
 * season, case-insensitive lookups, a model title joined to aircraft data by ICAO code, what
 * happens when archives are missing, and which archives the updater downloads from a local HTTP
 * server. Each test calls WriteArchives first, and Dispose deletes the files afterwards, so the
 * tests share only the folder and the static DBUpdater.Server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GaltaRa.Common.Environment.DateTime;
using GaltaRa.Common.FlightSimulator.Airports;
using GaltaRa.Databases.Airports;
using GaltaRa.Databases.Combined;
using GaltaRa.Databases.Updater;
using GaltaRa.Utilities.General;
using Xunit;

namespace GaltaRa.Tests.Airports
{
    /// <summary>
    /// The archives are written to Resources beside the test host, where the databases look for
    /// them; the tests of this class run one after another.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Every test and Dispose use this one folder.
        /// </summary>
        private static readonly string Resources = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources");

        private static byte[] Archive(string table, string text)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(table).Open()))
            {
                writer.Write(text);
            }
            // The bytes are read only after the archive is disposed, because disposal is what
            // writes the zip's central directory; MemoryStream.ToArray still works on the closed
            // stream.
            return stream.ToArray();
        }

        /// <summary>
        /// Keys are file names, also used by the test server to pick a body. The model row's ICAO
        /// A20N links to the aircraft row's speed 450; C172 has no aircraft row.
        /// </summary>
        private static readonly Dictionary<string, byte[]> Archives = new Dictionary<string, byte[]>
        {
            { "AirportDB.zip", Archive("airports.csv", "ICAO,Latitude,Longitude,TimeZone\nEDDF,50.0333,8.5706,Europe/Berlin\nKJFK,40.6398,-73.7789,America/New_York\n") },
            { "AircraftDB.zip", Archive("aircraft.csv", "ICAO,Speed\nA20N,450\n") },
            { "ModelDB.zip", Archive("models.csv", "Title,ICAO,AvgPassengers,MinTurnaroundTime\nAirbus A320 Neo Asobo,A20N,165,35\nSmall Prop,C172,2,10\n") }
        };

        private static void WriteArchives()
        {
            Directory.CreateDirectory(Resources);
            foreach (KeyValuePair<string, byte[]> archive in Archives)
            {
                File.WriteAllBytes(Path.Combine(Resources, archive.Key), archive.Value);
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so every test
        /// starts from the files it writes; File.Delete on a file a test already removed does not
        /// throw.
        /// </summary>
        public void Dispose()
        {
            foreach (string archive in Archives.Keys)
            {
                File.Delete(Path.Combine(Resources, archive));
            }
        }

        [Fact]
        public void AirportTimeZoneOffsetShiftsAScheduledTime()
        {
            WriteArchives();
            AirportDB db = new AirportDB();
            db.Open();
            Airport_FlightSimulator frankfurt = new Airport_FlightSimulator("EDDF") { DBEntry = db["EDDF"].First() };
            // The lowercase code expects lookups to ignore case.
            Airport_FlightSimulator newYork = new Airport_FlightSimulator("KJFK") { DBEntry = db["kjfk"].First() };
            // At 10:00 in July, Frankfurt is expected at UTC+2 (12:00) and New York at UTC-4
            // (06:00), so the offsets follow daylight saving for the given date.
            DateTime summer = new DateTime(2024, 7, 1, 10, 0, 0);

            db.UpdateAirportTimeZones(summer);
            Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), summer + frankfurt.getUTCOffset(Timezones.Auto));
            Assert.Equal(new DateTime(2024, 7, 1, 6, 0, 0), summer + newYork.getUTCOffset(Timezones.Auto));

            // In January, Frankfurt is expected back at UTC+1.
            db.UpdateAirportTimeZones(new DateTime(2024, 1, 15, 10, 0, 0));
            Assert.Equal(TimeSpan.FromHours(1), frankfurt.getUTCOffset(Timezones.Auto));
            Assert.Equal(40.6398, newYork.DBEntry.Location.GetLocation().getLAT());

            Assert.Empty(db["XXXX"]);
            // Only Location is set on this airport, at (0, 29.6), and the test expects a two-hour
            // offset for it.
            Airport_FlightSimulator unknown = new Airport_FlightSimulator("XXXX") { Location = new GeoPoint(0, 29.6) };
            Assert.Equal(TimeSpan.FromHours(2), unknown.getUTCOffset(Timezones.Auto));
        }

        [Fact]
        public void ModelTitleGivesPassengersTurnaroundAndSpeed()
        {
            WriteArchives();
            CombinedDB db = new CombinedDB();

            // Lowercase title: 165 and 35 come from models.csv, 450 from aircraft.csv through the
            // shared ICAO code.
            CombinedDBEntry entry = db["airbus a320 neo asobo"];
            Assert.Equal(new[] { 165, 35, 450 }, new[] { entry.Title.AvgPassengers, entry.Title.MinTurnaroundTime, entry.AviationDBEntry.Speed });
            Assert.Null(db["Small Prop"].AviationDBEntry);
            Assert.Null(db["Unknown"]);
        }

        [Fact]
        public void MissingArchiveLeavesItsDatabaseUnloaded()
        {
            WriteArchives();
            // With the model and airport archives gone, the combined database is expected to keep
            // its aircraft table and leave the model table null, while opening the airport
            // database throws.
            File.Delete(Path.Combine(Resources, "ModelDB.zip"));
            File.Delete(Path.Combine(Resources, "AirportDB.zip"));

            CombinedDB db = new CombinedDB();
            Assert.NotNull(db.AircraftDB);
            Assert.Null(db.ModelDB);
            Assert.Throws<FileNotFoundException>(() => new AirportDB().Open());
        }

        [Fact]
        public void UpdateDownloadsMissingArchivesAndKeepsCurrentOnes()
        {
            WriteArchives();
            File.Delete(Path.Combine(Resources, "AirportDB.zip"));
            // ModelDB.zip gets junk content and a write time before the published time, so it
            // should count as stale; AircraftDB.zip, written just now, counts as current.
            File.WriteAllText(Path.Combine(Resources, "ModelDB.zip"), "old");
            File.SetLastWriteTimeUtc(Path.Combine(Resources, "ModelDB.zip"), new DateTime(2020, 1, 1));
            DateTime published = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            List<string> downloaded = new List<string>();

            // Binding port 0 yields a free port, which HttpListener cannot choose for itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/db/");
            server.Start();
            // Serves one request per archive; closing the listener ends a wait that gets none.
            Thread serving = new Thread(() =>
            {
                try
                {
                    // Each request with If-Modified-Since at or after the published time gets 304;
                    // any other request gets the archive and is recorded.
                    for (int request = 0; request < Archives.Count; request++)
                    {
                        HttpListenerContext context = server.GetContext();
                        string name = context.Request.Url.Segments.Last();
                        string since = context.Request.Headers["If-Modified-Since"];
                        // DateTime.Parse turns the header's GMT time into local time, and
                        // ToUniversalTime converts it back before the comparison.
                        if (since != null && DateTime.Parse(since).ToUniversalTime() >= published)
                        {
                            context.Response.StatusCode = 304;
                        }
                        else
                        {
                            downloaded.Add(name);
                            context.Response.OutputStream.Write(Archives[name], 0, Archives[name].Length);
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                DBUpdater.Server = "http://127.0.0.1:" + port + "/db/";
                DBUpdater.CheckOnline();
                // The timeout keeps the test from hanging. Closing the listener then makes a
                // pending GetContext throw, which the serving thread swallows.
                serving.Join(10000);
            }
            finally
            {
                server.Close();
            }

            // The current AircraftDB.zip should get 304 and so be absent. The order is the order
            // of the updater's requests.
            Assert.Equal(new[] { "ModelDB.zip", "AirportDB.zip" }, downloaded);
            // Both checks pass only if the downloads replaced the missing and junk files in
            // Resources.
            new AirportDB().Open();
            Assert.Equal(165, new CombinedDB()["Airbus A320 Neo Asobo"].Title.AvgPassengers);
        }
    }
}
