/*
 * Shows a simulator chooser before startup. EnableVersionSelection filters the installed
 * simulators, binds them to a combo box, reveals the selection grid and preselects the last used
 * simulator. The button handler writes the chosen type and path into the controller and sets
 * VersionSelected before closing, so EnableVersionSelection must run first to supply the
 * controller.
 */
using GaltaRa.Common.FlightSimulator;
using GaltaRa.TrafficController.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View
{
    /// <summary>
    /// Interaction logic for PreStartUpScreen.xaml
    /// </summary>
    public partial class PreStartUpScreen : Window
    {
        /// <summary>
        /// Null until EnableVersionSelection stores it, and button_Click dereferences it.
        /// </summary>
        private TCController? tcc;
        /// <summary>
        /// True only after a simulator has been picked with the button; closing the window any
        /// other way leaves it false.
        /// </summary>
        internal bool VersionSelected;

        public PreStartUpScreen()
        {
            InitializeComponent();
            // The selection grid stays hidden until EnableVersionSelection has a list to show.
            gridVersion.Visibility = Visibility.Hidden;
        }

        internal void EnableVersionSelection(TCController tcc, List<InstalledFSVersion> installed)
        {
            this.tcc = tcc;
            // sims_installed is the same list object as installed, so the removals below also
            // change the list bound to the combo box and the caller's list.
            var sims_installed = installed;
            // Each of these older types is removed only when exactly one entry of it exists. With
            // two entries of the same type, the removal is skipped and both stay listed.
            if (sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.FSX).Count() == 1)
                sims_installed.Remove(sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.FSX).Single());
            if (sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.FSXSE).Count() == 1)
                sims_installed.Remove(sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.FSXSE).Single());
            if (sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV1).Count() == 1)
                sims_installed.Remove(sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV1).Single());
            if (sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV2).Count() == 1)
                sims_installed.Remove(sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV2).Single());
            if (sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV3).Count() == 1)
                sims_installed.Remove(sims_installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV3).Single());
            comboBoxFSVersions.ItemsSource = installed;
            gridVersion.Visibility = Visibility.Visible;
            // pre-select flight sim version
            try
            {
                // Only P3DV4, P3DV5, P3DV6 and MSFS2020 are preselected. Any other saved value leaves
                // nothing selected, and so does FirstOrDefault returning null when that simulator
                // is not in the list.
                if (Properties.Settings.Default.QUAVELIN_APP_LASTSIM != "")
                {
                    switch (Properties.Settings.Default.QUAVELIN_APP_LASTSIM)
                    {
                        case "P3DV4":
                            comboBoxFSVersions.SelectedItem = installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV4).FirstOrDefault();
                            break;
                        case "P3DV5":
                            comboBoxFSVersions.SelectedItem = installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV5).FirstOrDefault();
                            break;
                        case "P3DV6":
                            comboBoxFSVersions.SelectedItem = installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.P3DV6).FirstOrDefault();
                            break;
                        case "MSFS2020":
                            comboBoxFSVersions.SelectedItem = installed.Where(n => n.FSType == Utilities.FlightSimulator.FSType.MSFS2020).FirstOrDefault();
                            break;
                    }
                }
            }
            catch
            {
                // settings are empty
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            var selectedFrom = (InstalledFSVersion)comboBoxFSVersions.SelectedItem;
            // When nothing is selected, the click does nothing and the window stays open.
            if (selectedFrom == null)
                return;
            tcc.FSType = selectedFrom.FSType;
            // Location is used as the path for every type except MSFS2020, which replaces it with
            // PackageLocation on the next lines.
            tcc.flightSimulator_Path = selectedFrom.Location.ToString();
            if (selectedFrom.FSType == Utilities.FlightSimulator.FSType.MSFS2020)
            {
                tcc.flightSimulator_Path = selectedFrom.PackageLocation;
                Properties.Settings.Default.Save();
            }
            // The flag is set before Close, so it is already true once the window has closed.
            VersionSelected = true;
            Close();
        }
    }
}
