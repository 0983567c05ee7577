/*
 * Drives the traffic controller's start-up. The constructor forces a '.' decimal separator, shows
 * a pre-start window and calls loadData, which runs each long step on a BackgroundWorker: update
 * checks, database loading, add-on check, config, airports, sim objects, traffic and route data.
 * While a step runs, the UI thread polls a shared done flag and pumps the WPF dispatcher, and it
 * resets bgWorker_done to false after each step so the next wait starts clean. The simulator comes
 * from the installed versions, the start-up parameter or a choice on the pre-start window, and a
 * networked start skips the simulator-local steps. Only after loading does the constructor host
 * the WCF aircraft data service and build the UI pages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FlightSimulator.SimConnect;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using GaltaRa.Connector;
using GaltaRa.Utilities.FlightSimulator;
using System.ComponentModel;
using GaltaRa.Databases.Aircraft;
using GaltaRa.Databases.Airports;
using System.Windows.Media.Imaging;
using GaltaRa.TrafficController.Classes.WCF;
using System.IO;
using System.Net;
using HtmlAgilityPack;
using GaltaRa.Databases.Updater;
using GaltaRa.Common.Flightplans.ALRAZO;
using GaltaRa.Databases.Combined;
using GaltaRa.Databases.Aircraft.Models;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using System.ServiceModel;
using GaltaRa.TrafficController.Classes;
using System.Net.Cache;
using GaltaRa.Common.Software;
using GaltaRa.Common.FlightSimulator.Config;
using GaltaRa.Common.Aviation.Navigation;
using GaltaRa.TrafficController.View;
using System.Windows.Documents;
using GaltaRa.TrafficController.Classes.Manager;
using GaltaRa.Common.FlightSimulator;
using GaltaRa.Common.Flightplans.Database.Local;
using GaltaRa.Common.Flightplans;
using GaltaRa.TrafficController.View.Pages;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.Utilities.Logger;
using GaltaRa.Utilities.Systems;
using System.IO.Compression;
using System.Net.Http;
using System.Dynamic;
using GaltaRa.Common.Logger;
using GaltaRa.TrafficController.Classes.TrafficFiles;
using GaltaRa.Databases;
using Forms = System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace GaltaRa.TrafficController.Controller
{
    internal partial class TCController
    {

        public View.MainWindow MainWindow;
        /// <summary>
        /// Shown first, for the update checks, database loading and simulator choice; it is closed
        /// in displayFSVersionSelector's shortcut paths or, for a networked start, in loadData.
        /// </summary>
        private View.PreStartUpScreen PreStartUpScreen { get; set; }
        internal View.Pages.SettingsPage SettingsPage;
        internal View.Pages.TimeTablePage TimetablePage;
        internal View.Pages.SpottingPage SpottingPage;
        /// <summary>
        /// Created in loadData once the simulator is known and closed at the end of the
        /// constructor, which relies on loadData having set it.
        /// </summary>
        private View.StartUpScreen StartUpScreen;
        /// <summary>
        /// Set by LoadDatabases on a worker thread; a null value there triggers the
        /// delete-and-check-online retry.
        /// </summary>
        internal CombinedDB combinedDB { get; private set; }
        internal AirportDB airportDB { get; private set; }

        public SimConnectController SimConnectController { get; private set; }

        public TrafficManager TrafficManager { get; private set; }

        public WeatherManager WeatherManager { get; private set; }

        /// <summary>
        /// Polled together with navDataLoader.IsBusy in loadData to end the wait for navigation
        /// data.
        /// </summary>
        internal NavigationData NavigationData { get; private set; }

        public SpotterManager SpotterManager { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<ALRAZOPack> ALRAZOPacks = new System.Collections.ObjectModel.ObservableCollection<ALRAZOPack>();
        public System.Collections.ObjectModel.ObservableCollection<BGLPack> BGLPacks = new System.Collections.ObjectModel.ObservableCollection<BGLPack>();
        internal string OCIDirectory = "";


        /// <summary>
        /// Set by loadData from a networked parameter or during displayFSVersionSelector. It is
        /// saved as the last-used simulator and selects the MSFS-specific path, image folder and
        /// notice.
        /// </summary>
        internal FSType FSType;
        /// <summary>
        /// For MSFS2020 this holds the installation's PackageLocation rather than its Location.
        /// </summary>
        internal string flightSimulator_Path;
        internal Software Software_Branch = Software.Dev;
        private Common.FlightSimulator.Config.SimConfig simConfig;
        internal List<AirportBGLInfo> airportBGLInfos = new List<AirportBGLInfo>();
        internal List<Classes.Cache.SimObjectInfo> simObjectInfos = new List<Classes.Cache.SimObjectInfo>();
        /// <summary>
        /// Holds the WCF host opened in the constructor; it stays unset if creating it throws.
        /// </summary>
        private ServiceHost selfHost;
        AircraftDataService aircraftDataService;
        /// <summary>
        /// For a networked start, loadData rewrites this with the -NETWORK flag removed.
        /// </summary>
        private string startupParam = "";

        /// <summary>
        /// Set only by loadData when the parameter contains "-network". When true, version
        /// selection, the usage report, the add-on check and the config, airport and sim-object
        /// loading are skipped.
        /// </summary>
        private bool isNetworked = false;

        /// <summary>
        /// Order matters here: the loggers start first so every later failure can be logged, and
        /// loadData finishes all loading before the WCF host and the pages are created from this
        /// controller.
        /// </summary>
        internal TCController(View.MainWindow mw, string startupParam)
        {
            Utilities.Systems.Web.DeleteUrlCacheEntry("https://www.fleetdata.example");
            TrafficControllerLogger.initialize();
            DatabaseLogger.initialize();
            CommonLogger.initialize();
            UtilLogger.initialize();
            NavigationLogger.initialize();

            // CurrentCulture may be read-only, so a writable copy is built by name and given a '.'
            // separator. Under a culture such as de-DE, "1.5" would otherwise parse as 15. Only
            // the calling thread's culture is changed.
            CultureInfo ci = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            if (ci.NumberFormat.NumberDecimalSeparator != ".")
            {
                ci.NumberFormat.NumberDecimalSeparator = ".";
                Thread.CurrentThread.CurrentCulture = ci;
            }

            this.startupParam = startupParam;

            this.MainWindow = mw;

            // Shown before loadData so the worker steps can post progress text to it through its
            // dispatcher.
            this.PreStartUpScreen = new View.PreStartUpScreen();
            PreStartUpScreen.Show();
            PreStartUpScreen.Version.Text = Forms.Application.ProductVersion;

            // Returns only after every start-up step ends; the window stays responsive because the
            // waits pump the dispatcher.
            loadData();
            // Runs after loadData because FSType is only known then.
            if (this.FSType == FSType.MSFS2020)
            {
                MSFS_InstallQUAVELINHumanPackage();
            }

            try
            {
                // The service instance gets this controller. If creating or opening the host
                // throws, the error is logged and start-up goes on without the endpoint.
                aircraftDataService = new AircraftDataService(this);
                selfHost = new ServiceHost(aircraftDataService);
                selfHost.AddServiceEndpoint(typeof(WCF.Services.QUAVELIN.IAircraftDataService), new WSHttpBinding(SecurityMode.None), "AircraftDataService");
                selfHost.Open();
            }
            catch (Exception e)
            {
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to start WCF");
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
            }

            // Built after loading so the pages that take the controller see the loaded databases
            // and data.
            this.SettingsPage = new View.Pages.SettingsPage(this);
            this.TimetablePage = new View.Pages.TimeTablePage();
            this.SpottingPage = new View.Pages.SpottingPage(this);
            // Closes the progress window that loadData opened.
            StartUpScreen.Close();
        }

        /// <summary>
        /// Chooses FSType and flightSimulator_Path in three ways: automatically when exactly one
        /// simulator is installed, from the start-up parameter, or by waiting for a choice on the
        /// pre-start window.
        /// </summary>
        private void displayFSVersionSelector()
        {
            PreStartUpScreen.ProgressTextBlock.Text = "Select FS-Version";
            List<InstalledFSVersion> installedFSVersions = InstalledFSVersions.Get();
            // With exactly one installation it is taken without asking, even if the parameter
            // names another simulator.
            if (installedFSVersions.Count == 1)
            {
                this.flightSimulator_Path = installedFSVersions[0].Location;
                this.FSType = installedFSVersions[0].FSType;
                if (installedFSVersions[0].FSType == FSType.MSFS2020)
                {
                    this.flightSimulator_Path = installedFSVersions[0].PackageLocation;
                }
                PreStartUpScreen.Close();
                return;
            }

            // A simulator named at the start that is not installed is chosen as without a name.
            if (this.startupParam != "" && installedFSVersions.Any(n => this.startupParam.ToUpper().Split(' ').Contains("-" + n.FSType)))
            {
                // When the parameter contains -NETWORK, FSType and the path are left untouched and
                // only the window is closed.
                if (!this.startupParam.ToUpper().Contains("-NETWORK"))
                {
                    // "-P3D" is also contained in "-P3DV4" and "-P3DV5", so the specific versions
                    // are tested first. "-P3DV6" matches neither and reaches the "-P3D" branch,
                    // which opens the manual choice. Single() expects exactly one installed entry
                    // of the named type.
                    if (this.startupParam.ToUpper().Contains("-P3DV4"))
                    {
                        this.FSType = FSType.P3DV4;
                        this.flightSimulator_Path = installedFSVersions.Where(n => n.FSType == FSType.P3DV4).Single().Location;
                    }
                    else if (this.startupParam.ToUpper().Contains("-P3DV5"))
                    {
                        this.FSType = FSType.P3DV5;
                        this.flightSimulator_Path = installedFSVersions.Where(n => n.FSType == FSType.P3DV5).Single().Location;
                    }
                    else if (this.startupParam.ToUpper().Contains("-P3D"))
                    {
                        // The window gets this controller and the installed list. The loop checks
                        // VersionSelected every 50 ms, and the empty Background-priority Invoke
                        // makes the dispatcher first run all pending higher-priority work such as
                        // input and rendering, so the window can be used while this method has not
                        // returned.
                        PreStartUpScreen.EnableVersionSelection(this, installedFSVersions);
                        while (!PreStartUpScreen.VersionSelected)
                        {
                            Thread.Sleep(50);
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                        }
                    }
                    else if (this.startupParam.ToUpper().Contains("-MSFS2020"))
                    {
                        this.FSType = FSType.MSFS2020;
                        this.flightSimulator_Path = installedFSVersions.Where(n => n.FSType == FSType.MSFS2020).Single().PackageLocation;
                    }
                }
                PreStartUpScreen.Close();
                return;
            }
            // Reached when several simulators are installed and the parameter names none of them.
            PreStartUpScreen.EnableVersionSelection(this, installedFSVersions);
            while (!PreStartUpScreen.VersionSelected)
            {
                Thread.Sleep(50);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
        }

        /// <summary>
        /// Runs every start-up step in a fixed order on the UI thread, pushing heavy work to
        /// BackgroundWorkers and waiting for each before the next starts.
        /// </summary>
        private void loadData()
        {
            GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Startup-Para: " + this.startupParam);
            // Example: "-network -P3DV5" becomes "-NETWORK -P3DV5", then " -P3DV5", then "-P3DV5"
            // after Trim, which selects P3DV5.
            if (this.startupParam.ToLower().Contains("-network"))
            {
                this.isNetworked = true;
                this.startupParam = this.startupParam.ToUpper().Replace("-NETWORK", "").Trim();
                // Only an exact match sets FSType. Any other leftover text, such as two flags,
                // leaves FSType at its current value.
                switch (this.startupParam.ToUpper())
                {
                    case "-P3DV4":
                        this.FSType = FSType.P3DV4;
                        break;
                    case "-P3DV5":
                        this.FSType = FSType.P3DV5;
                        break;
                    case "-P3DV6":
                        this.FSType = FSType.P3DV6;
                        break;
                    case "-MSFS2020":
                        this.FSType = FSType.MSFS2020;
                        break;
                }
            }

            // bgWorker_done is a captured local shared by all steps. RunWorkerCompleted is raised
            // through the synchronization context captured by RunWorkerAsync, which means it is
            // posted to this dispatcher. It can only run because the wait loop pumps the
            // dispatcher; without the Invoke the flag would never turn true and the loop would not
            // end.
            BackgroundWorker updateChecker = new BackgroundWorker();
            bool bgWorker_done = false;
            updateChecker.DoWork += (s, args) =>
            {
                this.UpdateCheck();
            };
            updateChecker.RunWorkerCompleted += (s, args) =>
            {
                bgWorker_done = true;
            };
            updateChecker.RunWorkerAsync();

            while (!bgWorker_done)
            {
                Thread.Sleep(10);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
            // Reset so the next step's wait does not end at once.
            bgWorker_done = false;

            // Runs after the update check, so the database check has already had its chance before
            // the databases are opened.
            BackgroundWorker loadDB = new BackgroundWorker();
            loadDB.DoWork += (s, args) =>
            {
                this.LoadDatabases();
            };
            loadDB.RunWorkerCompleted += (s, args) =>
            {
                bgWorker_done = true;
            };
            loadDB.RunWorkerAsync();

            while (!bgWorker_done)
            {
                Thread.Sleep(10);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
            bgWorker_done = false;

            if (!this.isNetworked)
            {
                // Chosen before connectToDatabase because the usage report sends FSType.
                this.displayFSVersionSelector();

                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Start QUAVELIN for Simulator-Version: " + this.FSType.ToString());

                this.connectToDatabase();

                // The add-on check waits like the other steps before any screen shows progress.
                BackgroundWorker checkAddons = new BackgroundWorker();
                checkAddons.DoWork += (s, args) =>
                {
                    CheckAddonStatus();
                };
                checkAddons.RunWorkerCompleted += (s, args) =>
                {
                    bgWorker_done = true;
                };
                checkAddons.RunWorkerAsync();

                while (!bgWorker_done)
                {
                    Thread.Sleep(10);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
                bgWorker_done = false;
            }
            else
            {
                // A networked start never shows the version choice, so the pre-start window is
                // closed here.
                PreStartUpScreen.Close();
            }

            // Stored as the last-used simulator even when no networked flag matched and FSType
            // kept its value.
            Properties.Settings.Default.QUAVELIN_APP_LASTSIM = this.FSType.ToString();
            Properties.Settings.Default.Save();

            // Opened only after the pre-start window closes; from here on progress goes to this
            // screen.
            this.StartUpScreen = new View.StartUpScreen();
            this.StartUpScreen.Show();
            this.StartUpScreen.startupProgressVersion.Text = Forms.Application.ProductVersion;
            if (this.FSType == FSType.MSFS2020)
            {
                this.StartUpScreen.textBlockMSFSBugNotice.Visibility = Visibility.Visible;
            }

            #region loadStartUpScreen

            // The start-up image is decoration: without the server the start goes on without it.
            try
            {
                // Each FSType reads its own directory listing: MSFS2020 has one, and every P3D
                // version shares the other.
                string url = "http://fleetdata.example/files/Resources/TC_data/StartUpScreens/";
                if (this.FSType == FSType.MSFS2020)
                {
                    url += "MSFS/";
                }
                else
                {
                    url += "P3D/";
                }
                // The listing is read as html > body > ul > li > a. Single() at each level needs
                // exactly one html, body and ul element and one link per item; any other layout
                // throws and is caught below, leaving the screen without an image.
                var doc = new HtmlDocument();
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // NoCacheNoStore makes each start read a fresh listing.
                webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);;
                doc.Load(webRequest.GetResponse().GetResponseStream());
                var root = doc.DocumentNode;
                List<string> links = new List<string>();
                foreach (HtmlNode node in root.ChildNodes.Where(n => n.Name == "html").Single().ChildNodes.Where(n => n.Name == "body").Single().ChildNodes.Where(n => n.Name == "ul").Single().ChildNodes.Where(n => n.Name == "li"))
                {
                    string link = node.ChildNodes.Where(n => n.Name == "a").Single().InnerText.Trim();
                    // Only entries containing ".png" are kept; for items "a.png" and "readme.txt",
                    // one link remains.
                    if (link.Contains(".png"))
                    {
                        links.Add(link);
                    }
                }
                if (links.Count > 0)
                {
                    // Next(links.Count) returns 0 to Count-1, so each listed picture can be
                    // chosen.
                    url += links[new Random().Next(links.Count)];

                    // The picture is loaded from the same directory as an absolute URI.
                    this.StartUpScreen.image.Source = new BitmapImage(new Uri(url));
                }
            }
            catch (Exception e)
            {
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to load the start-up image");
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
            }
            #endregion

            if (!this.isNetworked)
            {
                #region loadConfigFiles

                // A failing config load is logged and start-up continues with whatever was read.
                BackgroundWorker loadConfig = new BackgroundWorker();
                loadConfig.DoWork += (s, args) =>
                {
                    try
                    {
                        this.loadConfigFiles();
                    }
                    catch (Exception e)
                    {
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to load the simulator's configuration");
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                    }
                };
                loadConfig.RunWorkerCompleted += (s, args) =>
                {
                    bgWorker_done = true;
                };
                loadConfig.RunWorkerAsync();

                while (!bgWorker_done)
                {
                    Thread.Sleep(10);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
                bgWorker_done = false;
                #endregion
            }

            if (!this.isNetworked)
            {
                #region loadAirports

                // Airports load after the config; a failure is logged and start-up goes on.
                BackgroundWorker loadAirports = new BackgroundWorker();
                loadAirports.DoWork += (s, args) =>
                {
                    try
                    {
                        this.loadAirports();
                    }
                    catch (Exception e)
                    {
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to load airpoirts");
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
                    }
                };
                loadAirports.RunWorkerCompleted += (s, args) =>
                {
                    bgWorker_done = true;
                };
                loadAirports.RunWorkerAsync();

                while (!bgWorker_done)
                {
                    Thread.Sleep(10);
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
                bgWorker_done = false;


                #endregion

                #region loadSimObjects

                // Sim objects load last among the local steps, with the same log-and-continue
                // handling.
                BackgroundWorker loadSimobjects = new BackgroundWorker();
                loadSimobjects.DoWork += (s, args) =>
                {
                    try
                    {
                        this.loadSimObjects();
                    }
                    catch (Exception e)
                    {
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to load SimObjects");
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                        GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
                    }
                };
                loadSimobjects.RunWorkerCompleted += (s, args) =>
                {
                    bgWorker_done = true;
                };
                loadSimobjects.RunWorkerAsync();

                while (!bgWorker_done)
                {
                    Thread.Sleep(10);
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
                bgWorker_done = false;

                #endregion
            }

            #region loadNavData

            // When LNM use is enabled but the file is missing, the user is told and navigation
            // loading is skipped. Otherwise loadNavData runs on this thread, and the later wait
            // watches navDataLoader.IsBusy and NavigationData.
            if (Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_USE)
            {
                if (!System.IO.File.Exists(Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_PATH))
                {
                    MessageBox.Show("QUAVELIN is unable to find the LNM Database file, please check the settings. NavDatabase will not be loaded!");
                }
                else
                {
                    this.loadNavData();
                }

            }

            #endregion

            #region loadTrafficData

            // This step has no try block. An exception thrown in DoWork is handed to
            // RunWorkerCompleted as args.Error, which the handler ignores, so the wait still ends
            // and start-up continues.
            BackgroundWorker loadTraffic = new BackgroundWorker();
            loadTraffic.DoWork += (s, args) =>
            {
                this.loadTrafficData();
            };
            loadTraffic.RunWorkerCompleted += (s, args) =>
            {
                bgWorker_done = true;
            };
            loadTraffic.RunWorkerAsync();

            while (!bgWorker_done)
            {
                Thread.Sleep(10);
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
            bgWorker_done = false;

            #endregion
            // Same condition as the earlier check, so this wait only happens when loadNavData was
            // called.
            if (Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_USE && System.IO.File.Exists(Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_PATH))
            {

                #region loadNavigationData

                // StartUpScreen was created on this thread, so these Invoke calls run inline. They
                // set the text, switch the bar to indeterminate and let it redraw.
                this.StartUpScreen.Dispatcher.Invoke((Action)(() =>
                {
                    this.StartUpScreen.startupProgressTextBlock.Text = "Load Nav-Data";
                }));
                this.StartUpScreen.Dispatcher.Invoke((Action)(() =>
                {
                    this.StartUpScreen.startupProgressBar.IsIndeterminate = true;
                }));
                this.StartUpScreen.Dispatcher.Invoke((Action)(() =>
                {
                    this.StartUpScreen.startupProgressBar.UpdateLayout();
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }));

                // The wait ends when NavigationData is set or the loader stops being busy. A
                // loader that stops with NavigationData still null also ends it.
                while (this.NavigationData == null && this.navDataLoader.IsBusy)
                {
                    Thread.Sleep(50);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                    this.StartUpScreen.Dispatcher.Invoke((Action)(() =>
                    {
                        this.StartUpScreen.startupProgressBar.UpdateLayout();
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                    }));
                }

                // The route update gets the start-up progress bar. With the update-on-start-up
                // setting off, the worker finishes at once.
                BackgroundWorker uptRoute = new BackgroundWorker();
                uptRoute.DoWork += (s, args) =>
                {
                    if (Properties.Settings.Default.QUAVELIN_NAVIGATION_UPDATEONSTARTUP)
                    {
                        this.updateRoutes(this.StartUpScreen.startupProgressBar, true);
                    }
                };
                uptRoute.RunWorkerCompleted += (s, args) =>
                {
                    bgWorker_done = true;
                };
                uptRoute.RunWorkerAsync();

                while (!bgWorker_done)
                {
                    Thread.Sleep(10);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
                bgWorker_done = false;

                #endregion
            }

        }

        /// <summary>
        /// Runs on a worker thread, so progress text goes through the window's dispatcher. The two
        /// checks have separate try blocks, so a failing application update check still lets the
        /// database check run.
        /// </summary>
        private void UpdateCheck()
        {
            try
            {
                PreStartUpScreen.Dispatcher.Invoke((Action)(() =>
                {
                    PreStartUpScreen.ProgressTextBlock.Text = "Perform QUAVELIN update Check";
                }));
                this.updateQUAVELIN();
            }
            catch (Exception e)
            {
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to perform online check!");
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
            }

            try
            {
                PreStartUpScreen.Dispatcher.Invoke((Action)(() =>
                {
                    PreStartUpScreen.ProgressTextBlock.Text = "Perform Database update Check";
                }));
                DBUpdater.CheckOnline();
            }
            catch (Exception e)
            {
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unable to perform online database check!");
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
            }
        }

        /// <summary>
        /// Sends the stored user ID, the assembly's file version and the simulator type as query
        /// values. On HTTP 200 the stored user ID is replaced by the returned number. Every failure
        /// is swallowed, so start-up never depends on this call.
        /// </summary>
        private void connectToDatabase()
        {
            try
            {
                int userID = Properties.Settings.Default.QUAVELIN_APP_USERID;
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://www.usagestats.example/tc_user.php?userID=" + userID + "&version=" + version + "&sim=" + this.FSType.ToString()); ;
                HttpWebResponse reqResponse = null;
                try
                {
                    reqResponse = (HttpWebResponse)req.GetResponse();

                    if (reqResponse.StatusCode == HttpStatusCode.OK)
                    {
                        Stream receiveStream = reqResponse.GetResponseStream();
                        var doc = new HtmlDocument();
                        doc.Load(receiveStream);
                        var root = doc.DocumentNode;

                        // The page text must be an integer: "42" stores 42. Other text makes
                        // int.Parse throw into the empty catch, and the setting keeps its value.
                        Properties.Settings.Default.QUAVELIN_APP_USERID = int.Parse(root.InnerText);
                        Properties.Settings.Default.Save();
                    }

                }
                catch
                {

                }
                // The response and its stream are released whether or not the page was read.
                reqResponse?.Close();
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Runs on a worker thread. It opens both databases, and if any part is missing, deletes
        /// the downloaded archives, checks online and tries once more before shutting down.
        /// </summary>
        private void LoadDatabases()
        {
            PreStartUpScreen.Dispatcher.Invoke((Action)(() =>
            {
                PreStartUpScreen.ProgressTextBlock.Text = "Load Database";
            }));
            try
            {
                this.combinedDB = new CombinedDB();
                this.airportDB = new AirportDB();
                this.airportDB.Open();
            }
            catch (Exception e)
            {
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unabale to load databases");
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.Message);
                GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace(e.StackTrace);
            }
            // Only null values trigger the retry. If airportDB.Open() throws after both
            // constructors succeed, airportDB is not null, so no retry happens.
            if (this.combinedDB == null || this.combinedDB.AircraftDB == null || this.combinedDB.ModelDB == null || this.airportDB == null)
            {

                // The zip archives in the Resources folder next to the entry assembly are deleted
                // before DBUpdater checks online again.
                string appdir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                foreach (string file in Directory.EnumerateFiles(System.IO.Path.Combine(appdir, "Resources"), "*.zip"))
                    File.Delete(file);

                DBUpdater.CheckOnline();
                // The second attempt is not followed by another null check; only an exception here
                // leads to shutdown.
                try
                {
                    this.combinedDB = new CombinedDB();
                    this.airportDB = new AirportDB();
                    this.airportDB.Open();
                }
                catch (Exception e)
                {
                    GaltaRa.TrafficController.Classes.Util.TrafficControllerLogger.logStackTrace("Unabale to load databases");

                    appdir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    foreach (string file in Directory.EnumerateFiles(System.IO.Path.Combine(appdir, "Resources"), "*.zip"))
                        File.Delete(file);

                    // The archives are deleted again before the message, so the next start does
                    // not reuse them.
                    MessageBox.Show("QUAVELIN is unable to load the database, start it again. If it still fails report with the logs over at the Forum");
                    // This runs on the loader's worker; the application is shut down on its own thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                }
            }
        }
    }
}
