/*
 * Tests the licence checks against three sources: an HTTP licence service answered on loopback,
 * the local SQLite trial and full rows, and encrypted activation values under HKEY_LOCAL_MACHINE.
 * AskService points the LicenceServiceUrl setting at a local HttpListener for one call and reloads
 * the saved settings afterwards, so the override does not outlive the call. The database tests
 * begin with DatabaseTests.FreshDatabase, and the registry tests clear the activation key before
 * and after their checks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dorlavik.Antivirus;
using Dorlavik.ApplicationRequirement;
using Dorlavik.Connection;
using Dorlavik.Properties;
using Microsoft.Win32;
using Xunit;

namespace Dorlavik.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE where the full-registration test writes the
        /// encrypted "Act Key", "Act Date" and "Act Valid" values.
        /// </summary>
        private const String ActivationKey = @"Software\Cytavik\Activation";
        /// <summary>
        /// xUnit builds a new class instance for each test, so these two objects are not carried
        /// from one test to the next.
        /// </summary>
        private readonly SQLiteProcess process = new SQLiteProcess();
        private readonly ApplicationActivation activation = new ApplicationActivation();

        /// <summary>
        /// Serves answer to every query on a loopback port that LicenceServiceUrl points at, and
        /// gives the last query's URL.
        /// </summary>
        private static String AskService(String answer, Func<String> ask, out String query)
        {
            // Binding to port 0 lets the system pick a free port; this listener is stopped at
            // once, and only its port number is reused in the HttpListener prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Int32 port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            String lastQuery = null;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Start();
                // The loop serves requests until listener.Stop in the finally block; GetContext
                // then throws, and the catch ends the thread.
                Thread server = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            // Requests for the root path get an empty body and are not recorded;
                            // any other path gets answer and its full URL becomes lastQuery, e.g.
                            // a request for /days?mac=1.
                            Byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/" ? "" : answer);
                            if (context.Request.Url.AbsolutePath != "/")
                                lastQuery = context.Request.Url.ToString();
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                });
                // As a background thread it cannot keep the test process alive while GetContext is
                // still blocked.
                server.IsBackground = true;
                server.Start();
                try
                {
                    // This changes the setting only in memory; the Reload in the finally block
                    // discards the change even when ask throws.
                    Settings.Default["LicenceServiceUrl"] = "http://localhost:" + port + "/";
                    String result = ask();
                    // The server thread writes lastQuery; it is read here after ask has returned,
                    // once its request has been answered.
                    query = lastQuery;
                    return result;
                }
                finally
                {
                    Settings.Default.Reload();
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void TheServicesAnswerGivesTheDaysLeft()
        {
            String mac = new InternetConnectionAndWebRequest().GetMacAddress();
            String query;
            // The URL comes from the FullDaysReamining format filled with the MAC address, key and
            // segment, and the second assertion checks that all three reach the service as the
            // mac, key and segment parameters.
            String days = AskService("<days_left>5</days_left>",
                () => activation.GetRemainingDays(String.Format(ExternalUrls.FullDaysReamining, mac, "AAAA-1111-BBBB", "BBBB")).ToString(), out query);

            Assert.Equal("5", days);
            Assert.Contains("mac=" + mac + "&key=AAAA-1111-BBBB&segment=BBBB", query);
        }

        [Fact]
        public void OfflineTheDaysAreCountedFromTheLocalRow()
        {
            DatabaseTests.FreshDatabase();
            process.InsertIntoTrial();
            // The end dates lie 3 days and one hour ahead and 65 days and one hour ahead, and the
            // expected counts are 4 and 66, one more than the stored day figures 3 and 65.
            process.UpdateTrial("001122334455", DateTime.Now.AddDays(-4).ToString(), DateTime.Now.AddDays(3).AddHours(1).ToString(), 3);
            process.InserIntoFull();
            process.UpdateFull("001122334455", DateTime.Now.AddDays(-300).ToString(), DateTime.Now.AddDays(65).AddHours(1).ToString(), 65);

            Assert.Equal(4, activation.ReturnTrialVersionReaminingDays());
            Assert.Equal(66, activation.ReturnFullVersionReaminingDays());
        }

        [Fact]
        public void AReplyWithoutDaysFallsBackToTheLocalCountOfSevenWithoutARow()
        {
            DatabaseTests.FreshDatabase();
            // A reply with no days_left element gives an empty string, and with no local full row
            // the count is 7.
            Assert.Empty(activation.ReturnResponseDays("<html>Not found</html>"));
            Assert.Equal(7, activation.ReturnFullVersionReaminingDays());

            String query;
            // The same fallback reached through the service: the HTML reply carries no days, so
            // GetRemainingDays returns 7.
            Assert.Equal("7", AskService("<html>Not found</html>",
                () => activation.GetRemainingDays(String.Format(ExternalUrls.TrialDaysReamining, "001122334455", "")).ToString(), out query));
        }

        /// <summary>
        /// Mono's registry has no Software key of its own, which Windows always has.
        /// </summary>
        private static void RemoveActivation()
        {
            // Creating Software first makes the parent path exist; the false argument lets
            // DeleteSubKeyTree return without an error when Cytavik is absent.
            Registry.LocalMachine.CreateSubKey("Software").Close();
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Cytavik", false);
        }

        [Fact]
        public void TheTrialRegistrationRunsSevenDaysFromTheInstallDate()
        {
            RemoveActivation();
            try
            {
                // With the activation key removed, checkInstall starts from an empty registry, and
                // checkRegistration is expected to report type 3 with Registered at 6.
                activation.checkInstall();

                Assert.True(activation.checkRegistration());
                Assert.Equal(3, activation.type);
                Assert.Equal(6, activation.Registered);
            }
            finally
            {
                RemoveActivation();
            }
        }

        [Fact]
        public void TheFullRegistrationHoldsWhileTheDatePlusValidityLiesAhead()
        {
            try
            {
                RemoveActivation();
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ActivationKey))
                {
                    // Each value is stored as CryptorEngine.Encrypt output with true as its second
                    // argument, the date in dd-MMM-yyyy form.
                    key.SetValue("Act Key", CryptorEngine.Encrypt("AAAA-1111-BBBB", true));
                    key.SetValue("Act Date", CryptorEngine.Encrypt(DateTime.Now.AddDays(-10).ToString("dd-MMM-yyyy"), true));
                    key.SetValue("Act Valid", CryptorEngine.Encrypt("30", true));
                }
                Assert.True(activation.checkRegistration());
                Assert.Equal(1, activation.type);
                // Activation 10 days ago with a validity of 30 leaves 30 − 10 = 20 days, reported
                // with type 1.
                Assert.Equal(20, activation.Registered);

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ActivationKey, true))
                    key.SetValue("Act Date", CryptorEngine.Encrypt(DateTime.Now.AddDays(-30).ToString("dd-MMM-yyyy"), true));
                // With the date moved back 30 days, date plus validity no longer lies ahead, so
                // checkRegistration returns false and type falls to 0.
                Assert.False(activation.checkRegistration());
                Assert.Equal(0, activation.type);
            }
            finally
            {
                RemoveActivation();
            }
        }
    }
}
