/*
 * Runs the main form. On load it shows the licence state from the settings and fills the list from
 * ProgramManager's parallel lists. The Uninstall button runs the selected program's uninstaller
 * and then reloads the list. LoadPrograms reads those lists by one shared index, so they must stay
 * the same length.
 */
using System;
using System.Windows.Forms;
using Dorlavik.Logs;
using Dorlavik.Properties;

namespace Dorlavik
{
    public partial class MainWindow : Form
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            // An ActVersionPoint of 2 shows Full; any other value shows Trial.
            labelLicence.Text = String.Format("{0} version: {1} days remaining, expires {2}",
                Settings.Default.ActVersionPoint == 2 ? "Full" : "Trial", Settings.Default.ActDaysRemaining, Settings.Default.ActExpiryDate);
            LoadPrograms();
        }

        /// <summary>
        /// Lists the installed programs, one row a program.
        /// </summary>
        private void LoadPrograms()
        {
            listViewPrograms.Items.Clear();
            try
            {
                // A failure is logged, and the list is then filled from whatever ProgramManager's
                // lists already hold.
                ProgramManager.GetInstalledProgramsAttributes();
            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("MainWindow-LoadPrograms" + ex.Message);
            }
            for (Int32 i = 0; i < ProgramManager.NameList.Count; i++)
            {
                listViewPrograms.Items.Add(new ListViewItem(new String[] { ProgramManager.NameList[i], ProgramManager.PublisherList[i],
                    ProgramManager.InstalledDateList[i], ProgramManager.SizeList[i], ProgramManager.VersionList[i] }));
            }
        }

        private void buttonUninstall_Click(object sender, EventArgs e)
        {
            if (listViewPrograms.SelectedItems.Count == 0)
            {
                MessageBox.Show("Select a program to uninstall.");
                return;
            }
            // An item's Text is its first column, the program name, and that name is what
            // ProgramManager is asked to check and uninstall.
            String name = listViewPrograms.SelectedItems[0].Text;
            if (ProgramManager.IsApplictionInstalled(name) && ProgramManager.UninstallProgram(name))
                MessageBox.Show("The uninstaller of " + name + " has run.");
            else
                MessageBox.Show("The uninstaller of " + name + " could not be run.");
            // Reloads after every attempt, successful or not, so the list reflects what is
            // installed now.
            LoadPrograms();
        }
    }
}
