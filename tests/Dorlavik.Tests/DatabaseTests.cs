/*
 * Tests the program's SQLite layer against the real akic.sqlite beside the test binaries. Each
 * test deletes that file and rebuilds it through Program.SQLiteHandling, then drives SQLiteProcess
 * and SQliteTables and checks rows with CountRows or with direct SQL. Every test shares that one
 * file, the error log and the Settings object, so parallel runs are turned off for the whole
 * assembly. RunSql writes data the program's own methods cannot set, such as a backdated scan
 * date.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Dorlavik.Antivirus;
using Dorlavik.Connection;
using Dorlavik.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorlavik.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Must be the same path DataConnection builds, so that the tests and the program work on
        /// one file.
        /// </summary>
        internal static readonly String DatabasePath = AppDomain.CurrentDomain.BaseDirectory + "akic.sqlite";
        /// <summary>
        /// The apostrophes put SQL's quote character inside the values that are stored and looked
        /// up.
        /// </summary>
        private const String Name = "O'Brien's.exe";
        private readonly SQLiteProcess process = new SQLiteProcess();

        /// <summary>
        /// A new akic.sqlite with the tables that the program creates at start.
        /// </summary>
        internal static void FreshDatabase()
        {
            // Deleting first makes SQLiteHandling build every table anew, so no rows carry over
            // between tests. File.Delete does nothing when the file is absent.
            File.Delete(DatabasePath);
            Program.SQLiteHandling();
        }

        /// <summary>
        /// Counts rows by reading to the end, then disposes the reader so it does not stay open
        /// into the next step.
        /// </summary>
        private static Int32 CountRows(SQLiteDataReader reader)
        {
            Int32 count = 0;
            using (reader)
                while (reader.Read())
                    count++;
            return count;
        }

        /// <summary>
        /// Uses its own connection with parameters, so tests can set values directly without going
        /// through SQLiteProcess.
        /// </summary>
        private static void RunSql(String sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + DatabasePath))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void StartCreatesTheEightTablesAndASecondStartKeepsTheirRows()
        {
            FreshDatabase();
            // CheckForTable must report exactly 1 for each of the eight tables.
            foreach (String table in new[] { "Functionality", "ScanDetails", "ScanHistory", "CompletedScanResults", "VersionFull", "VersionTrial", "HashedFiles", "Setting" })
                Assert.Equal(1, SQliteTables.CheckForTable(table));
            process.InsertHashedFiles("kept");
            // A second start must leave existing tables and their rows alone, and the kept hash
            // shows that none was dropped and recreated.
            Program.SQLiteHandling();
            Assert.Equal(1, process.SelectCountHash("kept"));
        }

        [Fact]
        public void ABackupIsCopiedOverTheDatabaseAndDeleted()
        {
            FreshDatabase();
            process.InsertHashedFiles("from-backup");
            String backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dorlavik", "Backup", "akic.sqlite");
            Directory.CreateDirectory(Path.GetDirectoryName(backup));
            // The backup is a copy of a database that holds the from-backup hash, so finding that
            // hash after start shows the database came from the backup.
            File.Copy(DatabasePath, backup, true);
            File.Delete(DatabasePath);
            try
            {
                Program.SQLiteHandling();

                Assert.Equal(1, process.SelectCountHash("from-backup"));
                Assert.False(File.Exists(backup));
            }
            finally
            {
                // Deleted again in finally, so a failed assertion leaves no backup for a later
                // FreshDatabase to restore.
                File.Delete(backup);
            }
        }

        [Fact]
        public void ScanHistoryRecordsRestoresAndRemovesFiles()
        {
            FreshDatabase();
            process.InsertScanHistory(Name, "/quarantine/a", "hash-a");
            // The same name and path inserted a second time: the count of 1 below shows the
            // duplicate is not added.
            process.InsertScanHistory(Name, "/quarantine/a", "hash-a");
            process.InsertScanHistory(Name, "/quarantine/b", "hash-b");
            Assert.Equal(1, process.ScanHistoryRemoveFilePathCount(Name, "/quarantine/a"));
            // Two rows are quarantined under Name, one from /quarantine/a and one from
            // /quarantine/b.
            Assert.Equal(2, process.ScanHistoryRemoveSelectCount(Name));
            Assert.Equal(2, CountRows(process.ScanHistoryRemoveSelect(Name)));

            Assert.Equal(2, CountRows(process.SelectFilesRestore(Name)));
            Assert.True(process.RestoreFilesUpdate(Name, "/quarantine/a"));
            // Restoring /quarantine/a leaves only the b row with Quarantined status.
            Assert.Equal(1, CountRows(process.SelectFilesRestore(Name)));

            using (SQLiteDataReader reader = process.ScanHistoryGetFileHashValue(Name, "/quarantine/b"))
            {
                Assert.True(reader.Read());
                Assert.Equal("hash-b", reader[0].ToString());
            }
            Assert.True(process.ScanHistoryRemoveUpdate(Name, "/quarantine/b"));
            // With a Restored and b Removed, no row is still Quarantined, so RemoveAll returns
            // nothing.
            Assert.Equal(0, CountRows(process.ScanHistoryRemoveAll()));
            Assert.True(process.ScanHistoryRemoveDelete(Name, "/quarantine/b"));
            // The delete removes the row itself, not just its status.
            Assert.Equal(0, process.ScanHistoryRemoveFilePathCount(Name, "/quarantine/b"));
        }

        [Fact]
        public void PartialHistoryHoldsOnlyWhatIsStillInQuarantine()
        {
            FreshDatabase();
            process.InsertScanHistory("a.exe", "/a", "hash-a");
            process.InsertScanHistory("b.exe", "/b", "hash-b");
            process.RestoreFilesUpdate("a.exe", "/a");
            try
            {
                Settings.Default.AntAllowFullHistory = true;
                // With full history on, the restored a.exe row is listed as well.
                Assert.Equal(2, CountRows(process.GetScanHistory()));
                Settings.Default.AntAllowFullHistory = false;
                // With it off, only b.exe, still Quarantined, is listed.
                Assert.Equal(1, CountRows(process.GetScanHistory()));
            }
            finally
            {
                // Reset because Settings.Default is shared by every test in the run.
                Settings.Default.AntAllowFullHistory = false;
            }
        }

        [Fact]
        public void QuarantineValidityFindsOnlyFilesQuarantinedOverThirtyDaysAgo()
        {
            FreshDatabase();
            process.InsertScanHistory("old.exe", "/old", "hash-old");
            process.InsertScanHistory("new.exe", "/new", "hash-new");
            // Backdates one row by 31 days in the sortable yyyy-MM-dd HH:mm:ss form, so its text
            // sorts below a cutoff written in the same form.
            RunSql("UPDATE ScanHistory SET ScanDate = @date WHERE FileName = 'old.exe'",
                new SQLiteParameter("@date", DateTime.Now.AddDays(-31).ToString("yyyy-MM-dd HH:mm:ss")));

            using (SQLiteDataReader reader = process.QuarantineValiditySelect())
            {
                Assert.True(reader.Read());
                Assert.Equal("old.exe", reader[0].ToString());
                // new.exe, dated now, must not match.
                Assert.False(reader.Read());
            }
            Assert.True(process.QuarantineValidityUpdate("old.exe", "/old"));
            // Once marked Removed, the row no longer matches Status = 'Quarantined'.
            Assert.Equal(0, CountRows(process.QuarantineValiditySelect()));
        }

        [Fact]
        public void ScanResultsAreWrittenAndReadBack()
        {
            FreshDatabase();
            // One call fills both ScanDetails and CompletedScanResults, each getting rowid 1 in
            // the fresh file.
            process.InsertIntoScanResultDetails("Quick", "2026-12-01 10:00:00", "Clean", "00:01:00", "120", "1", "1", 4096);

            Assert.Equal(1, process.GetResultsRowCount());
            Assert.Equal(1, CountRows(process.GetScanResult()));
            // The Int32 overload reads ScanDetails, because only that table has the
            // TotalDataScanned column.
            using (SQLiteDataReader details = process.DisplayScanResult(1))
            {
                Assert.True(details.Read());
                Assert.Equal("Quick", details["ScanType"].ToString());
                // Convert.ToInt64 is used because SQLite returns INTEGER columns as 64-bit values.
                Assert.Equal(4096L, Convert.ToInt64(details["TotalDataScanned"]));
            }
            // The String overload reads CompletedScanResults, the table that holds Result.
            using (SQLiteDataReader result = process.DisplayScanResult("1"))
            {
                Assert.True(result.Read());
                Assert.Equal("Clean", result["Result"].ToString());
            }
        }

        [Fact]
        public void HashesAreStoredOnceAndDeletedTogether()
        {
            FreshDatabase();
            process.InsertHashedFiles(Name);
            process.InsertHashedFiles(Name);
            // The second insert of the same hash leaves the count at 1.
            Assert.Equal(1, process.SelectCountHash(Name));
            // DeleteHash takes no hash, and the count of 0 afterwards shows the hash row is gone.
            process.DeleteHash();
            Assert.Equal(0, process.SelectCountHash(Name));
        }

        [Fact]
        public void TheFirstAndSecondSettingsAreRead()
        {
            FreshDatabase();
            // Both rows go into the fresh table in one statement, so they get rowids 1 and 2,
            // which Selectsetting1 and Selectsetting2 read.
            RunSql("INSERT INTO Setting (SettingName, SettingValue) VALUES (@name1, @value1), (@name2, @value2)",
                new SQLiteParameter("@name1", "ScanArchives"), new SQLiteParameter("@value1", "1"),
                new SQLiteParameter("@name2", "ScanOnStart"), new SQLiteParameter("@value2", "0"));

            using (SQLiteDataReader first = process.Selectsetting1())
            using (SQLiteDataReader second = process.Selectsetting2())
            {
                Assert.True(first.Read() && second.Read());
                Assert.Equal("ScanArchives", first[0].ToString());
                Assert.Equal("ScanOnStart", second[0].ToString());
            }
        }

        [Fact]
        public void FailingQueriesAreLoggedWhereTheyAreCaught()
        {
            // Without the file, opening a connection gives an empty database with no HashedFiles
            // table, so the insert fails.
            File.Delete(DatabasePath);
            String log = AppDomain.CurrentDomain.BaseDirectory + "ErrorLog.txt";
            // Deleting the log ensures that the entries checked below come from this test.
            File.Delete(log);

            process.InsertHashedFiles("no-table");
            // The create statement is cut short, so it fails to parse.
            SQliteTables.CreateTable("Broken", "CREATE TABLE Broken (");

            String logged = File.ReadAllText(log);
            // Each failure must be caught and logged under its own method's prefix instead of
            // reaching the test as an exception.
            Assert.Contains("SQLiteProcess-InsertHashedFiles", logged);
            Assert.Contains("SQliteTables-CreateTable", logged);
        }
    }
}
