/*
 * Hosts the main shell window: it builds the controller, restores and saves the window's placement
 * through application settings, and swaps pages into a single frame from the side navigation
 * buttons. Each navigation handler builds or fetches a page and hands it to updateButtonLayout
 * while currentPage still holds the outgoing page. Only after that call does the handler record
 * the new page as current. updateButtonLayout resets the outgoing button's style, highlights the
 * incoming one and sets the menu column width. When the map page is left it stores the map centre,
 * which the map handler applies to the next map page.
 */
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.View.Pages;
using GaltaRa.Utilities.General;
using GMap.NET;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaRa.TrafficController.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Controller created in the constructor and passed to, or used to fetch, every page the
        /// window shows.
        /// </summary>
        private readonly TCController tcc;
        /// <summary>
        /// Width of the menu column in device-independent units for every page except settings,
        /// which uses the narrower value below.
        /// </summary>
        private int mainMenubarWidth = 140;
        private int mainMenubarWidth_small = 60;
        /// <summary>
        /// Page last recorded by a navigation handler; it stays null until the first button click,
        /// and updateButtonLayout treats null like the status page.
        /// </summary>
        private Page? currentPage;
        /// <summary>
        /// Centre of the map when the map page was last left; it is null until then, so the first
        /// map page opens at its own default position.
        /// </summary>
        private GeoPoint? lastMapCenterPoint;

        public MainWindow(string startupParam)
        {
            // The handlers are attached before InitializeComponent, so they are in place before
            // the window can be initialized or loaded.
            Loaded += MainWindow_Loaded;
            SourceInitialized += MainWindow_SourceInitialized;
            InitializeComponent();
            Title = "LANVORA Traffic Controller - " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            // The controller is created after InitializeComponent because the lines below read its
            // branch and simulator type to fill named controls.
            tcc = new TCController(this, startupParam);
            textBlockVersion.Text = "Version " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion + " (" + tcc.Software_Branch + ")";
            // For MSFS2020 the spotting button is hidden by giving it zero height rather than by
            // removing it.
            if (tcc.FSType == Utilities.FlightSimulator.FSType.MSFS2020)
                buttonNavigationSpotting.Height = 0;
        }

        /// <summary>
        /// Restores the saved placement before the window is first shown, so it opens at the
        /// remembered bounds and state.
        /// </summary>
        private void MainWindow_SourceInitialized(object? sender, EventArgs e)
        {
            // A saved top or height of 0 is taken as no saved placement, so the default size and
            // position stay; a window that was really saved at top 0 is therefore not moved.
            if (Properties.Settings.Default.QUAVELIN_UI_WINDOW_TOP != 0 && Properties.Settings.Default.QUAVELIN_UI_WINDOW_HEIGHT != 0)
            {
                Top = Properties.Settings.Default.QUAVELIN_UI_WINDOW_TOP;
                Left = Properties.Settings.Default.QUAVELIN_UI_WINDOW_LEFT;
                Height = Properties.Settings.Default.QUAVELIN_UI_WINDOW_HEIGHT;
                Width = Properties.Settings.Default.QUAVELIN_UI_WINDOW_WIDTH;
            }
            // Minimized wins over maximized, because the maximized flag is only read when the
            // minimized flag is false.
            if (Properties.Settings.Default.QUAVELIN_UI_WINDOW_MINIMIZED)
            {
                WindowState = WindowState.Minimized;
            }
            else
            {
                if (Properties.Settings.Default.QUAVELIN_UI_WINDOW_MAXIMIZED)
                    WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// The window connects to the simulator once it has loaded, then shows the status page
        /// directly without calling updateButtonLayout, so currentPage is left null.
        /// </summary>
        private void MainWindow_Loaded(object? sender, EventArgs e)
        {
            tcc.ConnectToSim();
            mainWindowFrame.Content = new StatusPage(tcc);
        }

        private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // While the window is maximized, RestoreBounds holds its normal-state size, so the
            // next start gets usable bounds and then maximizes again.
            if(WindowState == WindowState.Maximized)
            {
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_TOP = RestoreBounds.Top;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_LEFT = RestoreBounds.Left;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_HEIGHT = RestoreBounds.Height;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_WIDTH = RestoreBounds.Width;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_MAXIMIZED = true;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_MINIMIZED = false;
            }
            else if(WindowState == WindowState.Minimized)
            {
                // A minimized window's bounds are not written, so the bounds from the previous
                // session stay unchanged.
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_MINIMIZED = true;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_MAXIMIZED = false;
            }
            else
            {
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_TOP = Top;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_LEFT = Left;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_HEIGHT = Height;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_WIDTH = Width;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_MAXIMIZED = false;
                Properties.Settings.Default.QUAVELIN_UI_WINDOW_MINIMIZED = false;
            }
            // Save persists every value set in the branches above; without it the changes would
            // last only for this run.
            Properties.Settings.Default.Save();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The base left-button handling runs before the drag starts.
            OnMouseLeftButtonDown(e);
            try
            {
                DragMove();
            }
            catch
            {
                // caused by doubleclick on window to maximize / window move ongoing
            }
        }

        private void ButtonMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between normal and maximized; from the minimized state it goes to normal.
        /// </summary>
        private void ButtonNormalize(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        private void ButtonClose(object sender, RoutedEventArgs e)
        {
            // Close runs the window's closing sequence first, then Environment.Exit ends the whole
            // process with code 0, including any other windows or threads.
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// The status and map handlers build a new page on each click, while settings, spotting and
        /// timetable reuse the instances held by the controller, so those pages keep their state
        /// between visits.
        /// </summary>
        private void ButtonStatus_Clicked(object? sender, RoutedEventArgs? e)
        {
            Page page = new StatusPage(tcc);
            mainWindowFrame.Content = page;
            updateButtonLayout(page);
            currentPage = page;
        }

        private void ButtonMap_Clicked(object? sender, RoutedEventArgs? e)
        {
            try
            {
                Page page = new MapPage(tcc);
                // Applies the centre stored when the previous map page was left, so the map
                // reopens where the user was last looking.
                if (lastMapCenterPoint != null)
                {
                    ((MapPage)page).gmapLiveTraffic.CenterPosition = new PointLatLng(lastMapCenterPoint.getLAT(), lastMapCenterPoint.getLON());
                }
                mainWindowFrame.Content = page;
                updateButtonLayout(page);
                currentPage = page;
            }
            catch (Exception ex)
            {
                // tcc not initialized
                Classes.Util.TrafficControllerLogger.logStackTrace(ex.Message);
                Classes.Util.TrafficControllerLogger.logStackTrace(ex.StackTrace);
            }
        }

        private void ButtonSettings_Clicked(object? sender, RoutedEventArgs? e)
        {
            Page page = tcc.SettingsPage;
            mainWindowFrame.Content = page;
            updateButtonLayout(page);
            currentPage = page;
        }

        private void ButtonSpotting_Clicked(object? sender, RoutedEventArgs? e)
        {
            Page page = tcc.SpottingPage;
            mainWindowFrame.Content = page;
            updateButtonLayout(page);
            currentPage = page;
        }

        private void ButtonTimetable_Clicked(object? sender, RoutedEventArgs? e)
        {
            Page page = tcc.TimetablePage;
            mainWindowFrame.Content = page;
            updateButtonLayout(page);
            currentPage = page;
        }

        /// <summary>
        /// Must be called before currentPage is replaced, because it reads currentPage as the page
        /// being left. For example, going from the map to settings first stores the map centre and
        /// resets the map button, then highlights the settings button and narrows the menu column
        /// to 60.
        /// </summary>
        private void updateButtonLayout(Page newPage)
        {
            if (currentPage == null || currentPage is StatusPage)
            {
                buttonNavigationStatus.Style = FindResource("buttonMainNavigation") as Style;
            }
            else if (currentPage is SettingsPage)
            {
                buttonNavigationSettings.Style = FindResource("buttonMainNavigation") as Style;
            }
            else if (currentPage is SpottingPage)
            {
                buttonNavigationSpotting.Style = FindResource("buttonMainNavigation") as Style;
            }
            else if (currentPage is MapPage)
            {
                // ViewArea.LocationMiddle gives the centre of the visible map area at the moment
                // the page is left, which ButtonMap_Clicked applies later.
                lastMapCenterPoint = new GeoPoint(((MapPage)currentPage).gmapLiveTraffic.ViewArea.LocationMiddle.Lat, ((MapPage)currentPage).gmapLiveTraffic.ViewArea.LocationMiddle.Lng);
                buttonNavigationMap.Style = FindResource("buttonMainNavigation") as Style;
            }
            else if (currentPage is TimeTablePage)
            {
                buttonNavigationTimetable.Style = FindResource("buttonMainNavigation") as Style;
            }


            // Only this second half sets the column width, so every page switch sets it again:
            // settings gets the narrow menu and the other listed pages get the wide one.
            if (newPage is StatusPage)
            {
                buttonNavigationStatus.Style = FindResource("buttonMainNavigation_Selected") as Style;
                GridMainWindow.ColumnDefinitions[0].Width = new GridLength(mainMenubarWidth);
            }
            else if (newPage is SettingsPage)
            {
                buttonNavigationSettings.Style = FindResource("buttonMainNavigation_Selected") as Style;
                GridMainWindow.ColumnDefinitions[0].Width = new GridLength(mainMenubarWidth_small);
            }
            else if (newPage is SpottingPage)
            {
                buttonNavigationSpotting.Style = FindResource("buttonMainNavigation_Selected") as Style;
                GridMainWindow.ColumnDefinitions[0].Width = new GridLength(mainMenubarWidth);
            }
            else if (newPage is MapPage)
            {
                buttonNavigationMap.Style = FindResource("buttonMainNavigation_Selected") as Style;
                GridMainWindow.ColumnDefinitions[0].Width = new GridLength(mainMenubarWidth);
            }
            else if (newPage is TimeTablePage)
            {
                buttonNavigationTimetable.Style = FindResource("buttonMainNavigation_Selected") as Style;
                GridMainWindow.ColumnDefinitions[0].Width = new GridLength(mainMenubarWidth);
            }
        }

        private void Image_MouseDownDonate(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.flightsim-donate.example/");
        }
    }
}
