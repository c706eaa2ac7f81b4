/*
 * Starts the built Dorlavik.exe under mono from the test output folder and checks a
 * single-instance start. The first process must create akic.sqlite with 8 tables, and a second
 * start must exit within 10 seconds while the first keeps running. The finally block kills the
 * first process if it is still running.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Dorlavik.Tests
{
    public class StartTests
    {
        private static readonly String ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        private static Process StartProgram()
        {
            return Process.Start(new ProcessStartInfo("mono", "Dorlavik.exe") { WorkingDirectory = ProgramFolder, UseShellExecute = false });
        }

        private static Int64 CountTables(String database)
        {
            // A missing file counts as 0 tables, so polling can begin before the program creates
            // the database.
            if (!File.Exists(database))
                return 0;
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'", connection))
            {
                connection.Open();
                return (Int64)command.ExecuteScalar();
            }
        }

        [Fact]
        public void TheProgramStartsToItsWindowAndASecondStartExitsAtOnce()
        {
            String database = Path.Combine(ProgramFolder, "akic.sqlite");
            File.Delete(database);
            using (Process first = StartProgram())
            {
                try
                {
                    // Polls up to 100 times at 200 ms intervals, about 20 seconds in all, for the
                    // 8 tables to appear.
                    for (Int32 i = 0; i < 100 && CountTables(database) < 8; i++)
                        Thread.Sleep(200);
                    Assert.Equal(8, CountTables(database));

                    using (Process second = StartProgram())
                        Assert.True(second.WaitForExit(10000));
                    Assert.False(first.HasExited);
                }
                finally
                {
                    if (!first.HasExited)
                        first.Kill();
                }
            }
        }
    }
}
