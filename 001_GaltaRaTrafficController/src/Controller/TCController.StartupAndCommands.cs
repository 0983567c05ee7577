using GaltaRa.Common.Aviation.Navigation.Dataprovider;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Common.FlightSimulator.Config;
using GaltaRa.Common.FlightSimulator.Flightplans;
using GaltaRa.Common.Flightplans.ALRAZO.Sectors;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.Connector.General;
using GaltaRa.Connector.SimObject;
using GaltaRa.TrafficController.Classes.Cache;
using GaltaRa.TrafficController.Classes.Manager;
using GaltaRa.TrafficController.Classes.Manager.Moduls;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.TrafficController.Classes.Objects.Aviation;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Properties;
using GaltaRa.Utilities.FlightSimulator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace GaltaRa.TrafficController.Controller
{
    internal partial class TCController
    {
        /// <summary>
        /// The update server's folder; version.txt there holds the newest version number.
        /// </summary>
        private const string UpdateServer = "http://fleetdata.example/files/Resources/TC_data/";

        /// <summary>
        /// Loads the navigation data while the traffic packs load; the start-up waits for it.
        /// </summary>
        private BackgroundWorker navDataLoader;

        /// <summary>
        /// QUAVELIN's simulator packages (folders under Resources\QUAVELIN\MSFS2020 beside the program)
        /// that CheckAddonStatus found missing or outdated in the Community folder.
        /// </summary>
        private readonly List<string> outdatedAddons = new List<string>();

        /// <summary>
        /// What LoadFlightplanPackage needs to load one pack file of a pack folder.
        /// </summary>
        private class Package
        {
            internal LANVORAFlightplanDatabaseLocal db;
            internal string directory;
            internal TCController owner;
            internal double step;
        }

        private static string AppDirectory => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        internal void ConnectToSim()
        {
            this.SimConnectController = new SimConnectController(this, new WindowInteropHelper(this.MainWindow).Handle);
        }

        /// <summary>
        /// The user aircraft has a position: the managers start and the timetable is fed.
        /// </summary>
        internal void SimLoaded()
        {
            TrafficControllerLogger.logStackTrace("Simulator loaded");
            this.TrafficManager = new TrafficManager(this);
            this.WeatherManager = new WeatherManager(this);
            this.SpotterManager = new SpotterManager(this);
            this.TimetablePage.timetable.DataContext = new Classes.Timetable.LiveTimetable(this);

            if (Settings.Default.QUAVELIN_AIGFPMANAGER_USE && Settings.Default.QUAVELIN_AIGFPMANAGER_AUTOINJECTION)
            {
                this.InjectTraffic();
            }
        }

        /// <summary>
        /// Nothing reconnects, so the program closes as its close button does.
        /// </summary>
        internal void SimulatorExits()
        {
            TrafficControllerLogger.logStackTrace("Simulator exits");
            this.MainWindow.Close();
            Environment.Exit(0);
        }

        internal void InjectTraffic()
        {
            this.TrafficManager?.InjectTraffic();
        }

        internal void RemoveALRAZOTraffic()
        {
            this.TrafficManager?.RemoveALRAZOTraffic();
        }

        /// <summary>
        /// Takes the spawned ground vehicles out of the simulator, the vehicle list and their airport's
        /// list, so the airport spawns its vehicles anew once they are switched on again.
        /// </summary>
        internal void RemoveGroundOpVehicles()
        {
            if (this.TrafficManager == null)
            {
                return;
            }

            foreach (QUAVELIN_AIGroundVehicle vehicle in this.TrafficManager.AIGroundVehicles.Where(n => n.AISimObject != null).ToList())
            {
                this.TrafficManager.SimConnect.AIRemoveObject(vehicle.AISimObject.ObjectID, RequestIdentifier.AIRCRAFT);
                this.TrafficManager.AIGroundVehicles.Remove(vehicle);
                vehicle.AssignedAirport.Vehicles.Remove(vehicle);
            }
        }

        /// <summary>
        /// Points the observer camera at the object. The observer is Prepar3D's; MSFS 2020 has none.
        /// </summary>
        internal void ObserveObject(AISimObject simObject)
        {
            if (this.SpotterManager == null || this.FSType == FSType.MSFS2020)
            {
                return;
            }
            this.SpotterManager.SetObserver(simObject, simObject.CurrentLocation);
        }

        /// <summary>
        /// Rebuilds the outdated routes of every pack from the navigation data, one pack after the
        /// other (the route search keeps its state in the waypoints). At start-up it returns when all
        /// are done and then collects the sector crossings that loading left to it; from the settings
        /// page it runs in the background.
        /// </summary>
        internal void updateRoutes(ProgressBar progressBar, bool onStartup)
        {
            if (this.NavigationData == null)
            {
                TrafficControllerLogger.logStackTrace("No navigation data, routes are not updated");
                return;
            }

            string navDBcycle = this.NavigationData.Cycle;
            string navDBAirspaceDB = this.NavigationData.LANVORAAirspaceDB;
            List<ALRAZOPack> packs = this.ALRAZOPacks.ToList();
            double maximum = 0;
            progressBar.Dispatcher.Invoke(() =>
            {
                progressBar.IsIndeterminate = false;
                progressBar.Value = 0;
                maximum = progressBar.Maximum;
            });
            double step = maximum / Math.Max(1, packs.Count);

            Action update = () =>
            {
                foreach (ALRAZOPack pack in packs)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (s, args) => this.UpdateRouteFiles(pack, worker, navDBcycle, navDBAirspaceDB, step, progressBar, onStartup);
                    worker.RunWorkerAsync();
                    while (worker.IsBusy)
                    {
                        Thread.Sleep(50);
                    }
                }
            };

            if (!onStartup)
            {
                BackgroundWorker all = new BackgroundWorker();
                all.DoWork += (s, args) => update();
                all.RunWorkerAsync();
                return;
            }

            update();
            foreach (ALRAZOPack pack in packs)
            {
                try
                {
                    Schedule_Installed schedule = (Schedule_Installed)pack.Flightplan.Schedule;
                    foreach (Leg leg in schedule.Flights.Where(n => n.Aircraft.Variation.IsActive()))
                    {
                        schedule.SectorCrossings.AddRange(Sector.BuildSectorCrossings(leg));
                        leg.Route = null;
                    }
                }
                catch (Exception e)
                {
                    TrafficControllerLogger.logStackTrace("Unable to build the sectors of " + pack.Directory);
                    TrafficControllerLogger.logStackTrace(e.Message);
                }
            }
        }

        /// <summary>
        /// A route needs rebuilding when it was computed with another navigation cycle or airspace
        /// database than the loaded one.
        /// </summary>
        private static bool routeUpdateRequired(string legCycle, string legFirDb, string navCycle, string navFirDb)
        {
            return legCycle != navCycle || legFirDb != navFirDb;
        }

        private void loadConfigFiles()
        {
            this.simConfig = SimConfig.Read(this.FSType, this.flightSimulator_Path);
        }

        /// <summary>
        /// Every airport record of the simulator's scenery and of the extra airport folders, which
        /// count as add-on scenery. A file that is no readable BGL is skipped.
        /// </summary>
        private void loadAirports()
        {
            this.showStartUpProgress("Load Airports");
            List<SceneryArea> areas = new List<SceneryArea>(this.simConfig?.SceneryAreas ?? new List<SceneryArea>());
            foreach (string directory in Settings.Default.QUAVELIN_AIGFPMANAGER_AIRPORT_DIRECTORIES?.Cast<string>() ?? new string[0])
            {
                areas.Add(new SceneryArea(directory, true));
            }

            foreach (SceneryArea area in areas.Where(n => Directory.Exists(n.Path)))
            {
                foreach (string file in Directory.GetFiles(area.Path, "*.bgl", SearchOption.AllDirectories))
                {
                    try
                    {
                        this.airportBGLInfos.AddRange(AirportBGLInfo.Read(file, area.IsAddon));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            TrafficControllerLogger.logStackTrace("Airports found: " + this.airportBGLInfos.Count);
        }

        /// <summary>
        /// Every sim object (a folder with its cfg files) below the simulator's SimObjects folders:
        /// Prepar3D's in its install folder, MSFS 2020's in each package.
        /// </summary>
        private void loadSimObjects()
        {
            this.showStartUpProgress("Load SimObjects");
            IEnumerable<string> roots = this.FSType == FSType.MSFS2020
                ? this.simConfig.SceneryAreas.Select(n => Path.Combine(n.Path, "SimObjects"))
                : new[] { Path.Combine(this.flightSimulator_Path, "SimObjects") };

            foreach (string root in roots.Where(Directory.Exists))
            {
                foreach (string folder in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
                {
                    SimObjectInfo info = SimObjectInfo.Read(folder);
                    if (info != null)
                    {
                        this.simObjectInfos.Add(info);
                    }
                }
            }
            TrafficControllerLogger.logStackTrace("SimObjects found: " + this.simObjectInfos.Count);
        }

        private void loadNavData()
        {
            string path = Settings.Default.QUAVELIN_NAVIGATION_LNM_PATH;
            bool autoupdate = Settings.Default.QUAVELIN_NAVIGATION_UPDATEONSTARTUP;
            this.navDataLoader = new BackgroundWorker();
            this.navDataLoader.DoWork += (s, args) =>
            {
                try
                {
                    this.NavigationData = new LittleNavMap(path, autoupdate);
                }
                catch (Exception e)
                {
                    TrafficControllerLogger.logStackTrace("Unable to load the navigation data");
                    TrafficControllerLogger.logStackTrace(e.Message);
                    TrafficControllerLogger.logStackTrace(e.StackTrace);
                }
            };
            this.navDataLoader.RunWorkerAsync();
        }

        /// <summary>
        /// Loads every pack archive (*.zip) of the pack folders: the OCI folder and the ALRAZO folders
        /// of the settings. Each folder's database says which airline a pack is.
        /// </summary>
        private void loadTrafficData()
        {
            List<string> directories = new List<string>();
            if (this.OCIDirectory != "")
            {
                directories.Add(this.OCIDirectory);
            }
            directories.AddRange(Settings.Default.QUAVELIN_AIGFPMANAGER_ALRAZO_DIRECTORIES?.Cast<string>() ?? new string[0]);
            directories = directories.Where(Directory.Exists).Distinct().ToList();

            this.showStartUpProgress("Load Traffic-Data");
            double maximum = 0;
            this.StartUpScreen.Dispatcher.Invoke(() =>
            {
                this.StartUpScreen.startupProgressBar.Value = 0;
                maximum = this.StartUpScreen.startupProgressBar.Maximum;
            });
            double step = maximum / Math.Max(1, directories.Sum(n => Directory.GetFiles(n, "*.zip").Length));

            foreach (string directory in directories)
            {
                LANVORAFlightplanDatabaseLocal db = new LANVORAFlightplanDatabaseLocal(directory);
                foreach (string file in Directory.GetFiles(directory, "*.zip"))
                {
                    LoadFlightplanPackage(file, new Package() { db = db, directory = directory, owner = this, step = step });
                }
            }
            TrafficControllerLogger.logStackTrace("Traffic packs loaded: " + this.ALRAZOPacks.Count);
        }

        /// <summary>
        /// Tells the user when the update server names a newer version than the running one.
        /// </summary>
        private void updateQUAVELIN()
        {
            Version running = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            using (WebClient client = new WebClient())
            {
                Version latest = new Version(client.DownloadString(UpdateServer + "version.txt").Trim());
                TrafficControllerLogger.logStackTrace("Running version " + running + ", latest " + latest);
                if (latest > running)
                {
                    this.PreStartUpScreen.Dispatcher.Invoke(() => MessageBox.Show("QUAVELIN " + latest + " is available. You are running " + running + "."));
                }
            }
        }

        /// <summary>
        /// Compares QUAVELIN's simulator packages shipped beside the program with the ones in the
        /// simulator's Community folder; MSFS_InstallQUAVELINHumanPackage installs what is missing or
        /// differs.
        /// </summary>
        private void CheckAddonStatus()
        {
            string shipped = Path.Combine(AppDirectory, "Resources", "QUAVELIN", FSType.MSFS2020.ToString());
            if (this.FSType != FSType.MSFS2020 || !Directory.Exists(shipped))
            {
                return;
            }

            foreach (string package in Directory.GetDirectories(shipped))
            {
                string installed = Path.Combine(this.flightSimulator_Path, "Community", Path.GetFileName(package), "manifest.json");
                bool current = File.Exists(installed) && File.ReadAllText(installed) == File.ReadAllText(Path.Combine(package, "manifest.json"));
                TrafficControllerLogger.logStackTrace(Path.GetFileName(package) + (current ? " is installed" : " is missing or outdated"));
                if (!current)
                {
                    this.outdatedAddons.Add(package);
                }
            }
        }

        /// <summary>
        /// Copies the packages CheckAddonStatus found missing or outdated into the Community folder.
        /// </summary>
        private void MSFS_InstallQUAVELINHumanPackage()
        {
            foreach (string package in this.outdatedAddons)
            {
                string target = Path.Combine(this.flightSimulator_Path, "Community", Path.GetFileName(package));
                foreach (string file in Directory.GetFiles(package, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(target, file.Substring(package.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy, true);
                }
                TrafficControllerLogger.logStackTrace("Installed " + target);
            }
        }

        private void showStartUpProgress(string text)
        {
            this.StartUpScreen.Dispatcher.Invoke(() => this.StartUpScreen.startupProgressTextBlock.Text = text);
        }
    }
}
