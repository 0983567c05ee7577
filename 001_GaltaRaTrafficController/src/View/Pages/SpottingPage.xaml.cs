/*
 * Forwards the spotting page's buttons to the controller's spotter manager. Each handler tolerates
 * a missing manager, either through explicit null checks or the null-conditional operator, so the
 * buttons do nothing until the manager exists. The zoom handlers also need an observer and swallow
 * any exception from the zoom call.
 */
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.Properties;
using System.Windows;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Pages
{
    /// <summary>
    /// Interaction logic for SpottingPage.xaml
    /// </summary>
    public partial class SpottingPage : Page
    {
        /// <summary>
        /// Controller passed in by the page's creator; it is read on every click, so the spotter
        /// manager is looked up again each time.
        /// </summary>
        private TCController tcc;

        internal SpottingPage(TCController tcc)
        {
            this.InitializeComponent();
            this.tcc = tcc;
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            var sc = this.tcc.SimConnectController.SimConnect;
        }

        private void ObserveZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when either the manager or its observer is null; zoom out uses the
            // same check.
            if (this.tcc.SpotterManager == null || this.tcc.SpotterManager.Observer == null)
                return;

            try
            {
                this.tcc.SpotterManager.Observer.ZoomIn();
            }
            catch { }

        }

        private void ObserveZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (this.tcc.SpotterManager == null || this.tcc.SpotterManager.Observer == null)
                return;

            try
            {
                this.tcc.SpotterManager.Observer.ZoomOut();
            }
            catch
            { }
        }

        /// <summary>
        /// As the zoom handlers, these do nothing before the simulator has loaded and the spotter
        /// manager exists.
        /// </summary>
        private void buttonEnableAutoSpotting_Click(object sender, RoutedEventArgs e)
        {
            tcc.SpotterManager?.StartAutoSpotter();
        }

        private void buttonDisableAutoSpotting_Click(object sender, RoutedEventArgs e)
        {
            tcc.SpotterManager?.StopAutoSpotter();
        }
    }
}
