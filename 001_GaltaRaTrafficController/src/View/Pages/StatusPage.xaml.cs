/*
 * Shows which traffic controller features are on and lets the user switch them. Each feature has
 * an enabled border and a disabled border, and showQuickConfigInfo makes one of them visible, or
 * neither when the manager behind the feature is null. The toggles write the matching application
 * setting or call the controller's managers, then rerun showQuickConfigInfo so the display shows
 * the new state. A separate pair of links expands or collapses three detailed status borders.
 */
using GaltaRa.TrafficController.Controller;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaRa.TrafficController.View.Pages
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : Page
    {
        /// <summary>
        /// Whether the three detail borders are expanded; updateStatusInfo reads it to pick their
        /// height.
        /// </summary>
        private bool showDetailedStatus = false;
        private TCController TCController = null;
        internal StatusPage(TCController tcc)
        {
            this.InitializeComponent();

            // The controller is also the data context, so bindings in the page read from it.
            this.DataContext = tcc;
            this.TCController = tcc;
            // Both are run once here so the page is correct when first shown; after that the
            // handlers below rerun them.
            showQuickConfigInfo();
            this.updateStatusInfo();
        }

        private void textblockShowDetailedInformation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The show and hide links swap by height: a height of zero hides one while the other
            // gets 20.
            this.textblockHideDetailedInformation.Height = 20;
            this.textblockShowDetailedInformation.Height = 0;
            this.showDetailedStatus = true;
            this.updateStatusInfo();
        }

        private void textblockHideDetailedInformation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.textblockHideDetailedInformation.Height = 0;
            this.textblockShowDetailedInformation.Height = 20;
            this.showDetailedStatus = false;
            this.updateStatusInfo();
        }

        private void updateStatusInfo()
        {
            // Expanded detail gives each border a fixed height of 60, and collapsed sets 0, which
            // hides them without removing them.
            if (showDetailedStatus)
            {
                borderStatusSimConnect.Height = 60;
                borderStatusTrafficManager.Height = 60;
                borderStatusAirportManager.Height = 60;
                return;
            }

            borderStatusSimConnect.Height = 0;
            borderStatusTrafficManager.Height = 0;
            borderStatusAirportManager.Height = 0;
        }

        internal void showQuickConfigInfo()
        {
           
            // The ALRAZO and airport manager pairs depend only on saved settings, so exactly one
            // border of each pair is visible.
            if (Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_USE)
            {
                this.borderALRAZODisabled.Visibility = Visibility.Hidden;
                this.borderALRAZOEnabled.Visibility = Visibility.Visible;
            }
            else
            {
                this.borderALRAZODisabled.Visibility = Visibility.Visible;
                this.borderALRAZOEnabled.Visibility = Visibility.Hidden;
            }

            if (Properties.Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES)
            {
                this.borderAirportManagerDisabled.Visibility = Visibility.Hidden;
                this.borderAirportManagerEnabled.Visibility = Visibility.Visible;
            }
            else
            {
                this.borderAirportManagerDisabled.Visibility = Visibility.Visible;
                this.borderAirportManagerEnabled.Visibility = Visibility.Hidden;

            }

            // Weather shows as enabled only when the manager exists and IsEnabled is true; with no
            // manager both borders end up hidden, so no state is shown.
            if (TCController.WeatherManager != null && TCController.WeatherManager.IsEnabled)
            {
                this.borderLiveWeatherDisabled.Visibility = Visibility.Hidden;
                this.borderLiveWeatherEnabled.Visibility = Visibility.Visible;
            }
            else
            {
                this.borderLiveWeatherDisabled.Visibility = Visibility.Visible;
                this.borderLiveWeatherEnabled.Visibility = Visibility.Hidden;

                if (this.TCController.WeatherManager == null)
                {
                    this.borderLiveWeatherDisabled.Visibility = Visibility.Hidden;
                }
            }

            // The limiter follows the same rule, keyed on the traffic manager and its limiter's
            // IsActive.
            if (TCController.TrafficManager != null && TCController.TrafficManager.TrafficLimiter.IsActive)
            {
                this.borderTrafficLimiterDisabled.Visibility = Visibility.Hidden;
                this.borderTrafficLimiterEnabled.Visibility = Visibility.Visible;
            }
            else
            {
                this.borderTrafficLimiterDisabled.Visibility = Visibility.Visible;
                this.borderTrafficLimiterEnabled.Visibility = Visibility.Hidden;

                if (this.TCController.TrafficManager == null)
                {
                    this.borderTrafficLimiterDisabled.Visibility = Visibility.Hidden;
                }
            }
        }

        private void buttonEnableALRAZO_Click(object sender, RoutedEventArgs e)
        {
            // Enabling also turns on auto injection and injects at once; disabling leaves auto
            // injection set and removes the injected traffic.
            Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_USE = true;
            Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_AUTOINJECTION = true;
            Properties.Settings.Default.Save();
            this.TCController.InjectTraffic();
            showQuickConfigInfo();
        }

        private void buttonDisableALRAZO_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_USE = false;
            Properties.Settings.Default.Save();
            this.TCController.RemoveALRAZOTraffic();
            showQuickConfigInfo();
        }

        private void buttonEnableAirportManager_Click(object sender, RoutedEventArgs e)
        {
            // Enabling only saves the setting, while disabling also removes ground vehicles that
            // are already placed.
            Properties.Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES = true;
            Properties.Settings.Default.Save();
            showQuickConfigInfo();
        }

        private void buttonDisableAirportManager_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.QUAVELIN_AIRPORTMANAGER_USEVEHICLES = false;
            Properties.Settings.Default.Save();
            this.TCController.RemoveGroundOpVehicles();
            showQuickConfigInfo();
        }

        private void buttonEnableWeatherManager_Click(object sender, RoutedEventArgs e)
        {
            // Weather is switched on the manager itself, and no setting is saved.
            this.TCController.WeatherManager.IsEnabled = true;
            showQuickConfigInfo();
        }

        private void buttonDisableWeatherManager_Click(object sender, RoutedEventArgs e)
        {
            this.TCController.WeatherManager.IsEnabled = false;
            showQuickConfigInfo();
        }

        private void buttonEnableTrafficLimiter_Click(object sender, RoutedEventArgs e)
        {
            // GroundTrafficOnlyAtDepDes is set before Enable and cleared before Disable, so from
            // this page it always changes together with the limiter's state.
            this.TCController.TrafficManager.TrafficLimiter.GroundTrafficOnlyAtDepDes = true;
            this.TCController.TrafficManager.TrafficLimiter.Enable();
            showQuickConfigInfo();
        }

        private void buttonDisableTrafficLimiter_Click(object sender, RoutedEventArgs e)
        {
            this.TCController.TrafficManager.TrafficLimiter.GroundTrafficOnlyAtDepDes = false;
            this.TCController.TrafficManager.TrafficLimiter.Disable();
            showQuickConfigInfo();
        }
    }
}
