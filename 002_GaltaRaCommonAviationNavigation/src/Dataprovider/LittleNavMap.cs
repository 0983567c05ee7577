/*
 * Builds the navigation dataset from a SQLite navigation database, either by loading a cache file
 * named after the database's cycle or by rebuilding it from the database tables. The constructor
 * reads the cycle first; loadBasicNavData then chooses between cache and rebuild and finally
 * applies FIR rules from an XML file. A rebuild reads FIRs, airports, waypoints and airways in
 * that order, because each step uses what earlier ones stored: V waypoints search for airports,
 * and airway segments look up waypoints by ID and are placed in FIR polygons. UpdateData repeats
 * the rebuild on a live instance after resetting the collections it fills.
 */
using GaltaRa.Utilities.General;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Windows.Threading;

namespace GaltaRa.Common.Aviation.Navigation.Dataprovider
{
    /// <summary>
    /// Access LittleNavMap Database with C# wrappings.
    /// Contains FIRs, Airports, NavPoints and Routes (all IATA, VOR, NDB, DCT) in 3 classes NAV_FIR, NAV_WAYPOINT and NAV_AIRWAY.
    /// </summary>
    public class LittleNavMap : NavigationData
    {
        /// <summary>
        /// Path of the SQLite database file. Every read method opens its own connection with a "URI
        /// = file:" connection string built from it.
        /// </summary>
        private string pathLittleNavMap;

        /// <summary>
        /// Init
        /// </summary>
        public LittleNavMap(string pathToLittleNavMap, bool autoupdate)
        {
            // The path must be stored before readCycleInfo opens the database. The cycle must be
            // known before loadBasicNavData, which names the cache file after it.
            this.pathLittleNavMap = pathToLittleNavMap;

            NavigationLogger.logStackTrace("Load Navigraph-Data");
            NavigationLogger.logStackTrace("\t" + pathLittleNavMap);

            this.readCycleInfo();

            this.loadBasicNavData(autoupdate);
        }

        /// <summary>
        /// Reads airac_cycle from the metadata table into Cycle. With several rows the last one
        /// wins; with none, Cycle keeps its prior value. Nothing here catches errors, so a missing
        /// metadata table makes the constructor throw.
        /// </summary>
        private void readCycleInfo()
        {
            using SQLiteConnection m_dbConnection = new SQLiteConnection("URI = file:" + pathLittleNavMap);
            m_dbConnection.Open();

            using (SQLiteDataReader sqlite_datareader1 = new SQLiteCommand("SELECT airac_cycle FROM metadata", m_dbConnection).ExecuteReader())
            {
                while (sqlite_datareader1.Read())
                {
                    Cycle = sqlite_datareader1.GetString(0);
                }
            }

            m_dbConnection.Close();

            NavigationLogger.logStackTrace("Installed Cycle: " + Cycle);
        }

        /// <summary>
        /// Takes one of three paths: a cache file for the current cycle exists; exactly one cache
        /// file for another cycle exists; or neither, which includes the case of two or more stale
        /// files. Any exception is logged and swallowed, so the constructor returns even when no
        /// data was loaded, and IsUpToDate keeps whatever value it had reached.
        /// </summary>
        private void loadBasicNavData(bool autoupdate)
        {
            try
            {
                if (!System.IO.Directory.Exists(NAV_CACHE_DIRECTORY))
                {
                    if (!Directory.Exists(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("PROGRAMDATA"), "GaltaRa")))
                    {
                        Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("PROGRAMDATA"), "GaltaRa"));
                    }

                    if (!Directory.Exists(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("PROGRAMDATA"), @"GaltaRa\Nav")))
                    {
                        Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("PROGRAMDATA"), @"GaltaRa\Nav"));
                    }

                    System.IO.Directory.CreateDirectory(NavigationData.NAV_CACHE_DIRECTORY);
                }

                // For a Cycle of X the expected cache is X.lanvora inside NAV_CACHE_DIRECTORY.
                var filename = System.IO.Path.Combine(NavigationData.NAV_CACHE_DIRECTORY, this.Cycle + ".lanvora");
                if (System.IO.File.Exists(filename))
                {
                    NavigationLogger.logStackTrace(DateTime.Now.ToString() + " : Load from cache");
                    try
                    {
                        loadFromCache(filename);
                        NavigationLogger.logStackTrace(DateTime.Now.ToString() + " : Loaded from cache");
                        // IsUpToDate is set only after loadFromCache returned without throwing.
                        IsUpToDate = true;
                    }
                    catch (Exception ex)
                    {
                        IsUpToDate = false;
                        NavigationLogger.logStackTrace("Unable to load from cache - Building new cache");
                        NavigationLogger.logStackTrace(ex.Message);
                        NavigationLogger.logStackTrace(ex.StackTrace);
                        // The broken cache is removed before the data is read again from the
                        // database tables.
                        System.IO.File.Delete(filename);

                        readFIR();
                        readAPT();
                        readWaypoints();
                        readRTE();

                        IsUpToDate = true;
                    }
                }
                else if (System.IO.Directory.Exists(NavigationData.NAV_CACHE_DIRECTORY) && System.IO.Directory.EnumerateFiles(NavigationData.NAV_CACHE_DIRECTORY, "*.lanvora").Count<string>() == 1)
                {
                    // Reached when the current cycle has no cache but exactly one other .lanvora
                    // file exists. With two or more stale files, the final else branch rebuilds
                    // and leaves those files in place.
                    NavigationLogger.logStackTrace("Outdated");
                    if (autoupdate)
                    {
                        // With autoupdate the stale cache is deleted and the data is rebuilt for
                        // the database's cycle. Without it, the stale data is loaded as it is.
                        IsUpToDate = false;
                        NavigationLogger.logStackTrace("Create new cache");
                        System.IO.File.Delete(System.IO.Directory.EnumerateFiles(NavigationData.NAV_CACHE_DIRECTORY, "*.lanvora").First<string>());

                        readFIR();
                        readAPT();
                        readWaypoints();
                        readRTE();

                        NavigationLogger.logStackTrace("Created new cache");
                        saveCache();
                        NavigationLogger.logStackTrace("Saved");

                        IsUpToDate = true;
                    }
                    else
                    {
                        // The old cycle's data is used but flagged as out of date, so UpdateData
                        // can be called later. Cycle names the cycle of the data loaded.
                        IsUpToDate = false;
                        NavigationLogger.logStackTrace("Load from cache");
                        string cache = System.IO.Directory.EnumerateFiles(NavigationData.NAV_CACHE_DIRECTORY, "*.lanvora").First<string>();
                        loadFromCache(cache);
                        // For a stale cache named X.lanvora, Cycle becomes X.
                        Cycle = System.IO.Path.GetFileNameWithoutExtension(cache);
                        NavigationLogger.logStackTrace("Loaded from cache");
                    }
                }
                else
                {
                    NavigationLogger.logStackTrace("Create new cache");

                    readFIR();
                    readAPT();
                    readWaypoints();
                    readRTE();

                    NavigationLogger.logStackTrace("Created new cache");
                    saveCache();
                    NavigationLogger.logStackTrace("Saved");
                    IsUpToDate = true;
                }

                // setupFIRRules matches rules to FIRs by name, so it must run after the FIRs are
                // loaded or read. If it throws, the catch below logs the error like any other load
                // failure.
                setupFIRRules();
            }
            catch (Exception ex)
            {
                NavigationLogger.logStackTrace("Error while loading");
                NavigationLogger.logStackTrace(ex.StackTrace);
                NavigationLogger.logStackTrace(ex.Message);
            }
        }

        /// <summary>
        /// Update Navigationdata
        /// </summary>
        public void UpdateData()
        {
            // Rebuilds from the database whatever cache exists. At least one .lanvora file must
            // exist, because First throws on an empty sequence before anything is reset. Cycle is
            // read again first, and the dataset and airways are replaced because the read methods
            // only add. Unlike the constructor path, exceptions propagate to the caller.
            NavigationLogger.logStackTrace("Create new cache");
            System.IO.File.Delete(System.IO.Directory.EnumerateFiles(NavigationData.NAV_CACHE_DIRECTORY, "*.lanvora").First<string>());
            this.readCycleInfo();
            this.NavigationDataSet = new NavigationDataSet();
            this.Airways = new ConcurrentBag<NAV_AIRWAY>();
            // Cleared because setupFIRRules only adds rules and would otherwise give every FIR a
            // second rule.
            this.AvoidanceRules_FIR.Clear();

            readFIR();
            readAPT();
            readWaypoints();
            readRTE();

            NavigationLogger.logStackTrace("Created new cache");
            saveCache();
            NavigationLogger.logStackTrace("Saved");

            setupFIRRules();

            IsUpToDate = true;
        }

        /// <summary>
        /// Builds avoidance rules from LANVORA_FIRRulesDB.xml in Resources\Navigation next to the
        /// entry assembly. A first pass creates one rule per listed FIR and records each country's
        /// COUNTRY_FROM and COUNTRY_TO lists. A second pass turns those country lists into FIR
        /// lists once all rules exist. A last pass gives every FIR without a rule a rule with an
        /// empty country. A missing or malformed file throws from Load.
        /// </summary>
        private void setupFIRRules()
        {
            var dir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string filePath = System.IO.Path.Combine(dir, "Resources", "Navigation", "LANVORA_FIRRulesDB.xml");

            var country_data = new List<Tuple<string, List<string>, List<string>>>();

            var xml = new XmlDocument();
            xml.Load(filePath);

            foreach (XmlNode node in xml.GetElementsByTagName("Version"))
            {
                // With several Version elements, the trimmed text of the last one is kept.
                LANVORAAirspaceDB = node.InnerText.Trim();
            }

            foreach (XmlNode node in xml.GetElementsByTagName("Country"))
            {
                try
                {
                    // A Country without a name attribute throws here, and the catch skips the
                    // whole country, including its country_data entry.
                    string country = node.Attributes["name"].Value;

                    var blocked_ops = new List<string>();
                    var country_from = new List<string>();
                    var country_to = new List<string>();
                    foreach (XmlNode node2 in node.ChildNodes)
                    {
                        switch (node2.Name.ToUpper())
                        {
                            case "BLOCKED_OPS":
                                {
                                    // Comma lists are split and trimmed, dropping only entries
                                    // that are empty before trimming. "AB, CD,," gives AB and CD,
                                    // while "AB, ,CD" also keeps an empty string from the " "
                                    // entry. The two lists below are parsed the same way.
                                    var text = node2.InnerText.Split(',').ToList();

                                    for (int i = 0; i < text.Count; i++)
                                    {
                                        var entry = text[i];
                                        if (entry != "")
                                        {
                                            blocked_ops.Add(entry.Trim());
                                        }
                                    }
                                    break;
                                }
                            case "COUNTRY_FROM":
                                {
                                    var text = node2.InnerText.Split(',').ToList();

                                    for (int i = 0; i < text.Count; i++)
                                    {
                                        var entry = text[i];
                                        if (entry != "")
                                        {
                                            country_from.Add(entry.Trim());
                                        }
                                    }
                                    break;
                                }
                            case "COUNTRY_TO":
                                {
                                    var text = node2.InnerText.Split(',').ToList();

                                    for (int i = 0; i < text.Count; i++)
                                    {
                                        var entry = text[i];
                                        if (entry != "")
                                        {
                                            country_to.Add(entry.Trim());
                                        }
                                    }
                                    break;
                                }
                            case "FIRS":
                                {
                                    foreach (XmlNode node3 in node2.ChildNodes)
                                    {
                                        if (node3.Name.ToUpper() == "FIR")
                                        {
                                            // A FIR element without id or name throws outside the
                                            // inner try. The country-level catch then skips the
                                            // rest of that country and its country_data entry, but
                                            // rules already added for it stay.
                                            var FIR_Code = node3.Attributes["id"].Value.ToUpper();
                                            var FIR_Name = node3.Attributes["name"].Value.ToUpper();

                                            try
                                            {
                                                // The XML name is upper-cased but compared exactly
                                                // with the stored FIR name. Single throws unless
                                                // exactly one FIR matches, and the catch then skips
                                                // this FIR. On a match, the FIR's Code is
                                                // overwritten with the XML id.
                                                var rule = new AvoidanceRule_FIR(FIRs.Where(n => n.Name == FIR_Name).Single(), country);
                                                FIRs.Where(n => n.Name == FIR_Name).Single().Code = FIR_Code;

                                                try
                                                {
                                                    // A missing or unparsable closed attribute leaves
                                                    // Closed_Always at its initial value.
                                                    rule.Closed_Always = bool.Parse(node3.Attributes["closed"].Value);
                                                }
                                                catch { }
                                                // blocked_ops is copied at this point, so it holds
                                                // only entries from BLOCKED_OPS elements that come
                                                // before FIRS among the country's children.
                                                rule.ClosedForOperatorsFrom.AddRange(blocked_ops);

                                                AvoidanceRules_FIR.Add(rule);
                                            }
                                            catch { }
                                        }
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }

                    // The tuple holds the country name, its COUNTRY_FROM list and its COUNTRY_TO
                    // list for the second pass.
                    country_data.Add(new Tuple<string, List<string>, List<string>>(country, country_from, country_to));
                }
                catch (Exception)
                {
                }
            }

            // Runs after all countries are read, so a list can name any country. If country A
            // lists B in COUNTRY_FROM and B's rules cover FIRs X and Y, every rule of A gets X and
            // Y in NotAllowedToEnterWhenFrom. COUNTRY_TO fills NotAllowedToEnterWhenTo the same
            // way.
            foreach (var rule in AvoidanceRules_FIR)
            {
                // Single throws if the rule's country has no tuple, for example after a failure
                // past its FIRS element, or has two, for example with a repeated Country name.
                // Nothing in this method catches that exception.
                var country = country_data.Where(n => n.Item1 == rule.Country).Single();

                foreach (var c_country in country.Item2)
                {
                    foreach (var s in AvoidanceRules_FIR.Where(n => n.Country == c_country))
                    {
                        rule.NotAllowedToEnterWhenFrom.Add(s.FIR);
                    }
                }

                foreach (var c_country in country.Item3)
                {
                    foreach (var s in AvoidanceRules_FIR.Where(n => n.Country == c_country))
                    {
                        rule.NotAllowedToEnterWhenTo.Add(s.FIR);
                    }
                }
            }

            // Runs after the second pass, so these default rules with an empty country get no
            // entry lists. Afterwards every FIR has at least one rule.
            foreach (var fir in FIRs)
            {
                if (AvoidanceRules_FIR.Where(n => n.FIR == fir).Count() == 0)
                {
                    AvoidanceRules_FIR.Add(new AvoidanceRule_FIR(fir, ""));
                }
            }
        }

        /// <summary>
        /// Loads boundary rows of type C, skipping names that contain UIR or CTA, and strips
        /// "(FIR)" from the rest, so "NAME (FIR)" becomes "NAME". Nothing here catches errors: a
        /// blob shorter than its point count promises makes BitConverter throw and aborts the read.
        /// </summary>
        private void readFIR()
        {
            NavigationLogger.logStackTrace("\tRead FIRs");

            using SQLiteConnection m_dbConnection = new SQLiteConnection("URI = file:" + pathLittleNavMap);
            m_dbConnection.Open();

            using (SQLiteDataReader sqlite_datareader1 = new SQLiteCommand("SELECT name,geometry FROM boundary WHERE type is 'C'", m_dbConnection).ExecuteReader())
            {
                while (sqlite_datareader1.Read())
                {
                    if (!sqlite_datareader1.GetString(0).Contains("UIR") && !sqlite_datareader1.GetString(0).Contains("CTA"))
                    {
                        var new_FIR = new NAV_FIR();
                        new_FIR.Name = sqlite_datareader1.GetString(0).Replace("(FIR)", "").Trim();

                        // The geometry blob is decoded as a big-endian point count, followed by
                        // 8-byte pairs with the longitude float first and the latitude float
                        // second. Each 4-byte group is reversed before BitConverter, which assumes
                        // a little-endian host. Point i starts at byte 4 + 8*i, so point 1 has lon
                        // at 12 and lat at 16.
                        byte[] line = (byte[])sqlite_datareader1[1];

                        var anzahl_coordinates = System.BitConverter.ToUInt32(line.Take(4).Reverse().ToArray(), 0);

                        for (int i = 0; i < anzahl_coordinates; i++)
                        {
                            var lat_pos = 4 + i * 8 + 4;
                            var lon_pos = 4 + i * 8;

                            var lat = System.BitConverter.ToSingle(line.Skip(lat_pos).Take(4).Reverse().ToArray(), 0);
                            var lon = System.BitConverter.ToSingle(line.Skip(lon_pos).Take(4).Reverse().ToArray(), 0);

                            // GeoPoint takes latitude first, the reverse of the order stored in
                            // the blob.
                            new_FIR.Polygon.Add(new GeoPoint(lat, lon));
                        }

                        this.NavigationDataSet.FIRs.Add(new_FIR);
                    }
                }
            }

            m_dbConnection.Close();

            NavigationLogger.logStackTrace("\tAdded FIRs");
        }

        /// <summary>
        /// Adds every airport as a NAV_WAYPOINT_AIRPORT with Type APT. Later steps rely on that
        /// type string to cast back to NAV_WAYPOINT_AIRPORT, to find airports for V waypoints, and
        /// to keep airports when unconnected waypoints are removed.
        /// </summary>
        private void readAPT()
        {
            NavigationLogger.logStackTrace("\tRead Airports");

            using SQLiteConnection m_dbConnection = new SQLiteConnection("URI = file:" + pathLittleNavMap);
            m_dbConnection.Open();

            using (SQLiteDataReader sqlite_datareader1 = new SQLiteCommand("SELECT ident,region,laty,lonx FROM airport", m_dbConnection).ExecuteReader())
            {
                while (sqlite_datareader1.Read())
                {
                    this.NavigationDataSet.Waypoints.Add(new NAV_WAYPOINT_AIRPORT()
                    {
                        Code = sqlite_datareader1.GetString(0),
                        Type = "APT",
                        ICAORegion = sqlite_datareader1.GetString(1),
                        Latitude = sqlite_datareader1.GetDouble(2),
                        Longitude = sqlite_datareader1.GetDouble(3)
                    });
                }
            }

            m_dbConnection.Close();

            NavigationLogger.logStackTrace("\tAdded Airports");
        }

        /// <summary>
        /// Adds each waypoint row as a NAV_WAYPOINT carrying its ID, which readRTE later uses to
        /// resolve airway endpoints. For rows with an airport_id, a second parameterized query on
        /// the same connection fetches that airport's ident while the outer reader stays open.
        /// </summary>
        private void readWaypoints()
        {
            NavigationLogger.logStackTrace("\tRead Waypoints");

            using SQLiteConnection m_dbConnection = new SQLiteConnection("URI = file:" + pathLittleNavMap);
            m_dbConnection.Open();

            using (SQLiteDataReader sqlite_datareader1 = new SQLiteCommand("SELECT waypoint_id,ident,region,airport_id,type,laty,lonx FROM waypoint", m_dbConnection).ExecuteReader())
            {
                while (sqlite_datareader1.Read())
                {
                    var waypoint_id = sqlite_datareader1.GetInt32(0);
                    var ident = sqlite_datareader1.GetString(1);
                    var region = sqlite_datareader1.GetString(2);
                    var airport_code = "";
                    // A lookup failure leaves airport_code empty. If several rows match, the last
                    // one wins.
                    try
                    {
                        if (!sqlite_datareader1.IsDBNull(3))
                        {
                            var airportCommand = new SQLiteCommand("SELECT ident FROM airport where airport_id=@airport_id", m_dbConnection);
                            airportCommand.Parameters.AddWithValue("@airport_id", sqlite_datareader1.GetInt32(3).ToString());
                            using (SQLiteDataReader sqlite_datareader2 = airportCommand.ExecuteReader())
                            {
                                while (sqlite_datareader2.Read())
                                {
                                    airport_code = sqlite_datareader2.GetString(0);
                                }
                            }
                        }
                    }
                    catch { }

                    // A type that cannot be read as a string, such as NULL, leaves UNK.
                    var type = "UNK";
                    try
                    {
                        type = sqlite_datareader1.GetString(4);
                    }
                    catch { }

                    var Latitude = sqlite_datareader1.GetDouble(5);
                    var Longitude = sqlite_datareader1.GetDouble(6);

                    // Out-of-range coordinates are folded back by these formulas. Latitude 95
                    // becomes -85 and -95 becomes 85; longitude 190 becomes -170 and -190 becomes
                    // 170. Values already in range are not changed.
                    if (Latitude > 90)
                    {
                        Latitude = -90 + ((Latitude % 90) + 90) % 90;
                    }
                    else if (Latitude < -90)
                    {
                        Latitude = ((Latitude % 90) + 90) % 90;
                    }

                    if (Longitude > 180)
                    {
                        Longitude = -180 + ((Longitude % 180) + 180) % 180;
                    }
                    else if (Longitude < -180)
                    {
                        Longitude = ((Longitude % 180) + 180) % 180;
                    }

                    // For type V the airport code is replaced by the first airport in the same
                    // region closer than 5 distance units. This is the first one in enumeration
                    // order, not the nearest.
                    if (type == "V")
                    {
                        try
                        {
                            // First throws when no airport is close enough, and the catch keeps
                            // airport_code. This scans every airport once per V waypoint.
                            airport_code = this.Waypoints.Where(n => n.Type == "APT" && n.ICAORegion == region).ToList().Where(n => (new GeoPoint(Latitude, Longitude).distance(new GeoPoint(n.Latitude, n.Longitude))) < 5).First().Code;
                        }
                        catch { }
                    }

                    this.NavigationDataSet.Waypoints.Add(new NAV_WAYPOINT()
                    {
                        ID = waypoint_id,
                        Code = ident,
                        Type = type,
                        ICAORegion = region,
                        Latitude = Latitude,
                        Longitude = Longitude,
                        AssignedAirportCode = airport_code
                    });
                }
            }

            m_dbConnection.Close();

            NavigationLogger.logStackTrace("\tAdded Waypoints");
        }

        /// <summary>
        /// Reads airway rows into NAV_AIRWAY segments and links waypoints through them. It then
        /// calls ReadEurocontrolFRAExcel and ReadDCTFile, assigns FIRs and airport associations to
        /// waypoints, and finally removes waypoints left without connections. FIRs and waypoints
        /// must already be loaded.
        /// </summary>
        private void readRTE()
        {
            NavigationLogger.logStackTrace("\tRead Routes");

            NavigationLogger.logStackTrace("\t\tOpen LNM SQLite");

            using SQLiteConnection m_dbConnection = new SQLiteConnection("URI = file:" + pathLittleNavMap);
            m_dbConnection.Open();

            using (SQLiteDataReader sqlite_datareader1 = new SQLiteCommand("SELECT airway_id,airway_name,airway_type,from_waypoint_id,to_waypoint_id,direction,minimum_altitude,maximum_altitude FROM airway", m_dbConnection).ExecuteReader())
            {
                NAV_AIRWAY ar = null;
                var AR_Waypoints = new List<NAV_WAYPOINT>();
                while (sqlite_datareader1.Read())
                {
                    try
                    {
                        var AR_ID = sqlite_datareader1.GetInt32(0);
                        var AR_Code = sqlite_datareader1.GetString(1);
                        var AR_Type = sqlite_datareader1.GetString(2);
                        // Airway type codes map J to 6, V to 5 and anything else to 7.
                        int AR_Type_LittleInt = 7;
                        if (AR_Type == "J")
                        {
                            AR_Type_LittleInt = 6;
                        }
                        if (AR_Type == "V")
                        {
                            AR_Type_LittleInt = 5;
                        }

                        var AR_FROM_NrID = sqlite_datareader1.GetInt32(3);
                        var AR_TO_NrID = sqlite_datareader1.GetInt32(4);

                        var AR_Diraction = sqlite_datareader1.GetString(5);
                        // Direction codes: "F" maps to 1 (start to end only), "B" maps to 2 (end
                        // to start only), and anything else maps to 0 (both ways).
                        int AR_Diraction_LittleInt = 0;
                        if (AR_Diraction == "F")
                        {
                            AR_Diraction_LittleInt = 1;
                        }
                        if (AR_Diraction == "B")
                        {
                            AR_Diraction_LittleInt = 2;
                        }

                        var AR_Min_Alt = sqlite_datareader1.GetInt32(6);
                        var AR_Max_Alt = sqlite_datareader1.GetInt32(7);

                        // A new airway starts whenever airway_name differs from the previous row,
                        // so rows must arrive grouped by name. A name seen again after another
                        // name yields a second NAV_AIRWAY with the same ID. The airway is added
                        // before its endpoints are resolved, so it stays in Airways even if all
                        // its rows fail.
                        if (ar == null || ar.ID != AR_Code)
                        {
                            ar = new NAV_AIRWAY() { ID = AR_Code };
                            this.Airways.Add(ar);
                            AR_Waypoints.Clear();
                        }

                        // First throws when an endpoint ID is not among the waypoints, and the
                        // catch below drops only this segment.
                        var startWaypoint = this.NavigationDataSet.Waypoints.Where(n => n.ID == AR_FROM_NrID).First();
                        var endWaypoint = this.NavigationDataSet.Waypoints.Where(n => n.ID == AR_TO_NrID).First();
                        var segment = new NAV_AIRWAY_SEGMENT()
                        {
                            Start = startWaypoint.Code,
                            End = endWaypoint.Code,
                            Airway = ar.ID,
                            Type = AR_Type_LittleInt,
                            Direction = AR_Diraction_LittleInt,
                            MinAlt = AR_Min_Alt,
                            MaxAlt = AR_Max_Alt
                        };

                        // The segment stores waypoint codes for Start and End, while the
                        // connections below hold the waypoint objects themselves.
                        ar.segments.Add(segment);

                        //Add Connection
                        if (AR_Diraction_LittleInt == 0)
                        {
                            // One-way segments give a Connection entry only to the waypoint travel
                            // leaves from. A waypoint that is only ever the target of one-way
                            // segments keeps zero connections and is removed at the end of this
                            // method.
                            startWaypoint.Connections.Add(new NAV_WAYPOINT_CONNECTION()
                            {
                                ConnectedWaypoint = endWaypoint,
                                ConnectedVia = segment
                            });
                            endWaypoint.Connections.Add(new NAV_WAYPOINT_CONNECTION()
                            {
                                ConnectedWaypoint = startWaypoint,
                                ConnectedVia = segment
                            });
                        } else if (AR_Diraction_LittleInt == 1)
                        {
                            startWaypoint.Connections.Add(new NAV_WAYPOINT_CONNECTION()
                            {
                                ConnectedWaypoint = endWaypoint,
                                ConnectedVia = segment
                            });
                        } else if (AR_Diraction_LittleInt == 2)
                        {
                            endWaypoint.Connections.Add(new NAV_WAYPOINT_CONNECTION()
                            {
                                ConnectedWaypoint = startWaypoint,
                                ConnectedVia = segment
                            });
                        }

                        // The segment's FIR is the first FIR whose polygon contains the point
                        // IntermediatePoint returns at half the start-to-end distance. If no
                        // polygon contains it, segment.FIR is left unset.
                        GeoPoint gp1 = new GeoPoint(startWaypoint.Latitude, startWaypoint.Longitude);
                        GeoPoint gp2 = new GeoPoint(endWaypoint.Latitude, endWaypoint.Longitude);

                        var gp3 = gp1.IntermediatePoint(gp2, gp1.distance(gp2) / 2);
                        var temp_waypoint = new NAV_WAYPOINT()
                        {
                            Latitude = gp3.getLAT(),
                            Longitude = gp3.getLON()
                        };

                        
                        foreach (var fir in FIRs)
                        {
                            if (new GeoPoint(temp_waypoint.Latitude, temp_waypoint.Longitude).IsInPolygon(fir.Polygon))
                            {
                                segment.FIR = fir;
                                break;
                            }
                        }

                    }
                    catch { }
                }
            }

            m_dbConnection.Close();

            NavigationLogger.logStackTrace("\t\tClosed LNM SQLite");

            NavigationLogger.logStackTrace("\t\tRead Files from Eurocontrol");
            // Called before the waypoint pass below, which reads Connections for its airport
            // fallback and for removal.
            ReadEurocontrolFRAExcel();
            NavigationLogger.logStackTrace("\t\tRead DCT Routes");
            ReadDCTFile();

            NavigationLogger.logStackTrace("\tAdded Routes");

            NavigationLogger.logStackTrace("\tUpdate NavPoints");

            // Starts one BackgroundWorker per waypoint. Each worker assigns the first FIR whose
            // polygon contains the waypoint. For airports, it also fills associatedWaypoints from
            // waypoints whose AssignedAirportCode equals the airport code. The workers read the
            // shared waypoint collection concurrently, so that collection must not change until
            // all of them finish.
            var bgWorkers = new List<BackgroundWorker>();
            foreach (var waypoint in this.NavigationDataSet.Waypoints)
            {
                var batch = new BackgroundWorker();
                batch.DoWork += (s, args) =>
                {
                    foreach (var fir in this.NavigationDataSet.FIRs)
                    {
                        
                        if (new GeoPoint(waypoint.Latitude, waypoint.Longitude).IsInPolygon(fir.Polygon))
                        {
                            waypoint.FIR = fir;
                            break;
                        }
                    }

                    //Assign Waypoints to Airports
                    if (waypoint.Type == "APT")
                    {
                        foreach (var nearby_waypoint in this.NavigationDataSet.Waypoints.Where(n => n.AssignedAirportCode == waypoint.Code))
                        {
                            (waypoint as NAV_WAYPOINT_AIRPORT).associatedWaypoints.Add(nearby_waypoint);
                            nearby_waypoint.AssignedAirport = waypoint as NAV_WAYPOINT_AIRPORT;
                        }

                        if ((waypoint as NAV_WAYPOINT_AIRPORT).associatedWaypoints.Count == 0)
                        {
                            // This fallback runs only for airports with no code matches, adding
                            // connected waypoints closer than 40 distance units. Unlike the first
                            // pass, it does not set AssignedAirport on them.
                            foreach (var nearby_waypoint in this.NavigationDataSet.Waypoints.Where(n => new GeoPoint(n.Latitude, n.Longitude).distance(new GeoPoint(waypoint.Latitude, waypoint.Longitude)) < 40 && n.Connections.Count > 0))
                            {
                                (waypoint as NAV_WAYPOINT_AIRPORT).associatedWaypoints.Add(nearby_waypoint);
                            }
                        }
                    }
                };
                bgWorkers.Add(batch);
                batch.RunWorkerAsync();
            }

            // Waits in 50 ms sleeps while pumping the WPF dispatcher at background priority. When
            // this runs on the UI thread, a worker's IsBusy clears only after its completion is
            // posted back through the dispatcher, so the loop would not end without the Invoke.
            // Application.Current must be set.
            while (bgWorkers.Where(n => n.IsBusy).Count() > 0)
            {
                Thread.Sleep(50);
                Application.Current.Dispatcher.Invoke((DispatcherPriority.Background), new ThreadStart(delegate { }));
            }

            // Runs after the workers, so airport association still sees every waypoint. Waypoints
            // are collected first and removed afterwards, so the collection is not changed while
            // it is being enumerated. associatedWaypoints lists keep references to any waypoint
            // removed here.
            var remove_waypoints = new List<NAV_WAYPOINT>();
            foreach (var waypoint in this.NavigationDataSet.Waypoints)
            {
                if (waypoint.Connections.Count == 0 && waypoint.Type != "APT")
                {
                    remove_waypoints.Add(waypoint);
                }
            }

            foreach (var remove_waypoint in remove_waypoints)
            {
                this.NavigationDataSet.Waypoints.Remove(remove_waypoint);
            }
        }
    }
}
