/*
 * Backs the settings page: it shows the stored directory lists and navigation database path, and
 * edits the two directory lists in memory. The lists are written back to the application settings
 * only when the save handler runs. The add handlers append folders picked in a folder dialog and
 * the remove handlers drop the selected entry, so none of these edits is stored until save, while
 * the navigation database picker saves at once. Traffic actions go to the controller; injection
 * first checks for a SimConnect connection and then swaps which of the inject and stop buttons is
 * enabled.
 */
using GaltaRa.Common;
using GaltaRa.TrafficController.Classes.Util;
using GaltaRa.TrafficController.Controller;
using GaltaRa.TrafficController.Properties;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace GaltaRa.TrafficController.View.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        /// <summary>
        /// Controller passed in by the caller; route updates and traffic injection and removal go
        /// through it.
        /// </summary>
        private TCController tcc;

        internal SettingsPage(TCController tcc)
        {
            this.tcc = tcc;
            // This must run before the fields below are filled, since it creates the named
            // controls.
            this.InitializeComponent();

            this.textBoxOCIDirectoryPath.Text = this.tcc.OCIDirectory;
            textBoxLNMDBPath.Text = Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_PATH;

            // A directory setting that is null (never saved) lists nothing; the airport list is
            // still read.
            try
            {
                foreach (string customDir in Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_ALRAZO_DIRECTORIES ?? new StringCollection())
                {
                    this.listview_Settings_ExtraALRAZO_Directories.Items.Add(customDir);
                }
                foreach (string customDir in Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_AIRPORT_DIRECTORIES)
                {
                    this.listview_Settings_ExtraAIGTCAIrport_Directories.Items.Add(customDir);
                }
            }
            catch
            {}
        }

        /// <summary>
        /// Each directory setting is rebuilt from the list items, so removals in the lists replace
        /// what was stored; the settings are persisted only after both have been assigned.
        /// </summary>
        private void buttonSaveTrafficManagerSettings(object sender, RoutedEventArgs e)
        {
            StringCollection newSC = new StringCollection();
            // If reading the items fails partway, the entries collected so far are still stored.
            try
            {
                foreach (string entry in listview_Settings_ExtraALRAZO_Directories.Items)
                {
                    newSC.Add(entry);
                }
            }
            catch { }
            Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_ALRAZO_DIRECTORIES = newSC;

            // A fresh collection is needed because the previous one is now held by the ALRAZO
            // setting.
            newSC = new StringCollection();
            try
            {
                foreach (string entry in listview_Settings_ExtraAIGTCAIrport_Directories.Items)
                {
                    newSC.Add(entry);
                }
            }
            catch { }
            Properties.Settings.Default.QUAVELIN_AIGFPMANAGER_AIRPORT_DIRECTORIES = newSC;
            Properties.Settings.Default.Save();
        }

        private void AddNewALRAZODir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // A path is added only when the dialog is confirmed; duplicates are not checked, so
            // the same folder can be listed twice.
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.listview_Settings_ExtraALRAZO_Directories.Items.Add(fbd.SelectedPath);
            }
        }
        private void RemoveALRAZODir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the removal is swallowed.
                this.listview_Settings_ExtraALRAZO_Directories.Items.Remove(this.listview_Settings_ExtraALRAZO_Directories.SelectedItem);
            }
            catch
            {}
        }

        /// <summary>
        /// The airport directory list is edited the same way as the ALRAZO list and is likewise
        /// stored only on save.
        /// </summary>
        private void AddNewQUAVELINAptDir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.listview_Settings_ExtraAIGTCAIrport_Directories.Items.Add(fbd.SelectedPath);
            }
        }
        private void RemoveQUAVELINAptDir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.listview_Settings_ExtraAIGTCAIrport_Directories.Items.Remove(this.listview_Settings_ExtraAIGTCAIrport_Directories.SelectedItem);
            }
            catch
            {}
        }

        private void deleteTraffic(object sender, RoutedEventArgs e)
        {
            // Removal is left entirely to the controller and changes no state on this page.
            this.tcc.RemoveALRAZOTraffic();
        }

        private void buttonSelectLNMDBPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Please select your copy of the following file:\n\nlittle_navmap_navigraph.sqlite");
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            // The filter accepts only a file with exactly this name.
            ofd.Filter = "little_navmap_navigraph.sqlite|little_navmap_navigraph.sqlite";

            // A chosen file turns the navigation data on; it loads at the next start. On cancel the
            // previous path is kept. The text box is refreshed from the setting in both cases.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_PATH = ofd.FileName;
                Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_USE = true;
                Properties.Settings.Default.Save();
            }
            textBoxLNMDBPath.Text = Properties.Settings.Default.QUAVELIN_NAVIGATION_LNM_PATH;
        }

        private void buttonUpdateRoutes_Click(object sender, RoutedEventArgs e)
        {
            // Passes the page's progress bar to the controller's route update, with false as the
            // second argument.
            tcc.updateRoutes(progressBarUpdateRoutes, false);
        }

        private void injectTraffic(object sender, RoutedEventArgs e)
        {
            TrafficControllerLogger.log($"Inject Traffic");
            try
            {
                // Injection needs both the SimConnect controller and its connection object; if
                // either is null the user is told to connect first and nothing else changes.
                if (tcc.SimConnectController == null || tcc.SimConnectController.SimConnect == null)
                {
                    TrafficControllerLogger.logStackTrace($"No SimConnect Connection found");
                    System.Windows.MessageBox.Show("QUAVELIN is unable to find the current SimConnect-Connection. Make sure you are connected before injecting traffic!");
                    return;
                }

                try
                {
                    this.tcc.InjectTraffic();
                    // The buttons are swapped only after InjectTraffic returns; if it throws, the
                    // exception is logged and the buttons stay as they were.
                    buttonIjectTraffic.IsEnabled = false;
                    buttonStopALRAZOTraffic.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    TrafficControllerLogger.logStackTrace($"{ex.Message}");
                    TrafficControllerLogger.logStackTrace($"{ex.StackTrace}");
                }
            }
            catch (Exception ex)
            {
                // The outer catch logs anything thrown outside the inner block, such as from the
                // checks, the logging calls or the message box.
                TrafficControllerLogger.logStackTrace($"{ex.Message}");
                TrafficControllerLogger.logStackTrace($"{ex.StackTrace}");
            }
        }
    }
}
