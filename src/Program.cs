/*
 * Starts the desktop application. It exits early on an unsupported system or when another instance
 * is running, then creates the SQLite tables on a worker thread and waits for it. Afterwards it
 * reads the stored activation version and refreshes the remaining licence days, from a web request
 * when online or from local data when offline. It saves these days, with an expiry date, into the
 * user settings. Finally it raises privileges, runs the main window's message loop and lowers
 * privileges again once the window closes.
 */
using Dorlavik.Antivirus;
using Dorlavik.Antivirus.Util;
using Dorlavik.ApplicationRequirement;
using Dorlavik.classes.Connection;
using Dorlavik.Connection;
using Dorlavik.Logs;
using Dorlavik.WindowsOperation;
using System;
using System.Linq;
using System.Windows.Forms;
namespace Dorlavik
{
    static class Program
    {
        #region properties
        /// <summary>
        /// Holds the worker that runs FunctionalityThread; Main joins it before any activation
        /// work.
        /// </summary>
        public static System.Threading.Thread ThreadFunctionality { get; set; }
        #endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]


        static void Main()
        {
            if (!CommonUtil.isSupported())
            {
                return;
            }
            // These helpers are created before the single-instance check, so a second instance
            // also builds them and then returns.
            InternetConnectionAndWebRequest classInternetConnectionAndWebRequest = new InternetConnectionAndWebRequest();
            ApplicationActivation classApplicationActivation = new ApplicationActivation();
            ApplicationProperties applicationProfileClass = new ApplicationProperties();
            SQLiteProcess sqliteProcess = new SQLiteProcess();

            Application.EnableVisualStyles();
            // CHECK IF APPLICATION INSTANCE IS RUNNING
            // A second instance returns here, before it starts the table-creation thread or
            // touches the settings.
            if (SingleApplication.IsAlreadyRunning())
            {
                return;
            }
            // CREATE A NEW THREAD TO HANDLE PROCESS
            ThreadFunctionality = new System.Threading.Thread(new System.Threading.ThreadStart(FunctionalityThread));
            ThreadFunctionality.Start();
            // The database calls below wait until table creation has finished.
            ThreadFunctionality.Join();

            // APPLICATION ACTIVATION VERSION
            int ver = Properties.Settings.Default.ActVersionPoint;
            // CHECK IF DEVICE IS CONNECTED TO INTERNET
            string macAdd = classInternetConnectionAndWebRequest.GetMacAddress();
            string tempProKey = Properties.Settings.Default.ActProductKey;
            // The key is split on dashes and only the last group is kept: a key "AAAA-BBBB-CCCC"
            // gives "CCCC". A key with no dash is kept whole, and a null setting would throw here,
            // outside any try block.
            string proKey = tempProKey.Split('-').Last<string>();
            int remainingDays;
            // The defaults differ: 7 days online and 0 offline. They are never stored, because
            // every case that saves assigns a fresh value first, and a version other than 1 or 2
            // saves nothing.
            if (classInternetConnectionAndWebRequest.CheckInternet())
            {
                remainingDays = 7;
                try
                {
                    switch (ver)
                    {
                        case 1:
                            // Version 1 is the trial: the trial row is inserted before the server
                            // is asked, and the database is then updated with the answer and a
                            // true flag.
                            sqliteProcess.InsertIntoTrial();
                            remainingDays = classApplicationActivation.GetRemainingDays(string.Format(Connection.ExternalUrls.TrialDaysReamining, macAdd, ""));
                            Properties.Settings.Default.ActDaysRemaining = remainingDays;
                            // The expiry is counted from the current clock time, so 5 remaining
                            // days gives an expiry exactly five days from this moment.
                            Properties.Settings.Default.ActExpiryDate = System.DateTime.Now.AddDays(remainingDays);
                            sqliteProcess.UpdateDatabase(remainingDays, macAdd, true);
                            Properties.Settings.Default.Save();
                            break;
                        case 2: 
                            sqliteProcess.InserIntoFull();
                            // The full-version request carries the MAC address, the whole product
                            // key and its last group.
                            remainingDays = classApplicationActivation.GetRemainingDays(string.Format(Connection.ExternalUrls.FullDaysReamining, macAdd, Properties.Settings.Default.ActProductKey, proKey));
                            Properties.Settings.Default.ActDaysRemaining = remainingDays;
                            Properties.Settings.Default.ActExpiryDate = System.DateTime.Now.AddDays(remainingDays);
                            sqliteProcess.UpdateDatabase(remainingDays, macAdd, false);
                            Properties.Settings.Default.Save();
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // Failures are only logged. Settings assigned before the exception stay in
                    // memory but Save is skipped, and start-up continues to the main window.
                    ErrorLog.CreateLogFile("Program-Main: " + ex.Message);
                }
            }
            //....Internet not connected
            else
            {
                remainingDays = 0;
                try
                {
                    switch (ver)
                    {
                        case 1:
                            // Offline, the remaining days come from local activation data and the
                            // database is not updated.
                            remainingDays = classApplicationActivation.ReturnTrialVersionReaminingDays();
                            Properties.Settings.Default.ActDaysRemaining = remainingDays;
                            Properties.Settings.Default.ActExpiryDate = System.DateTime.Now.AddDays(remainingDays);
                            Properties.Settings.Default.Save();
                            break;
                        case 2: remainingDays = classApplicationActivation.ReturnFullVersionReaminingDays();
                            Properties.Settings.Default.ActDaysRemaining = remainingDays;
                            Properties.Settings.Default.ActExpiryDate = System.DateTime.Now.AddDays(remainingDays);
                            Properties.Settings.Default.Save();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CreateLogFile("Program-Main: " + ex.Message);
                }

            }// end else
            // Privileges are switched on only for the lifetime of the main window; the call after
            // Application.Run executes once the window has closed.
            Permissions.SetPrivileges(true);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
            Permissions.SetPrivileges(false);
        }


        //    Thread FunctionalityThread
        // </summary> To proceed with all operation in a seperate thread 
        #region FUNCTIONALITY THREAD
        //===================================================================================
        private static void FunctionalityThread()
        {
            try
            {

                // Exceptions from table creation are logged here so they end the worker thread
                // quietly instead of crashing the process, and Main still continues after Join.
                SQLiteHandling();

            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("Program-FunctionalityThread: " + ex.Message);
            }
        }// EO FunctionalityThread

        /// Handles all operation done with SQLite
        public static void SQLiteHandling()
        {
            // Tables are created one by one. CreateTable handles its own SQLite errors, so one
            // failing table does not stop the rest, but any other exception ends the sequence and
            // is logged.
            try
            {
                //---------------------SQLITE CONNECTION CREATION-------------------------------
                // FUNCTIONALTIY
                SQliteTables.CreateTable(Queries.TFunctionality, Queries.QFunctionality);
                // SCANDETAILS
                SQliteTables.CreateTable(Queries.TScanDetails, Queries.QScanDetails);
                // SCANHISTORY
                SQliteTables.CreateTable(Queries.TScanHistory, Queries.QScanHistoryTable);
                // SCANRESULT
                SQliteTables.CreateTable(Queries.TScanResult, Queries.QScanResult);
                // VERSION FULL
                SQliteTables.CreateTable(Queries.TVersionFull, Queries.QVesrionFull);
                // VERSION TRIAL
                SQliteTables.CreateTable(Queries.TVersionTrial, Queries.QVersionTrial);
                // HASHED COLUMN
                SQliteTables.CreateTable(Queries.THashed, Queries.QHashed);

                // SETTING
                SQliteTables.CreateTable(Queries.TSetting, Queries.QSetting);

            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("Program-SQLiteHandling: " + ex.Message);
            }
        }
        #endregion FUNCTIONALITY THREAD
    }
}
