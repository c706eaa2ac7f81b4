/*
 * Creates SQLite tables on demand. CreateTable asks CheckForTable how many tables match the name
 * and acts only when that count is zero. In that case it either restores a backup database file
 * from the user's application-data folder into the program's base directory, or runs the creation
 * query. It then deletes a leftover executable from the base directory. Each call opens its own
 * DataConnection, so no connection state is shared between calls.
 */
using Dorlavik.Classes.Connection;
using System;
using System.Data.SQLite;
using System.IO;
using Dorlavik.classes.Connection;
using Dorlavik.Logs;

namespace Dorlavik.Connection
{
    public static class SQliteTables
    {
        /// <summary>
        /// Checks for table whether exists or not.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <returns>The count of tables found of the same name.</returns>
        public static int CheckForTable(string strTableName)
        {
            DataConnection dataConnection = new DataConnection();

            // The table name is formatted into the query text, and a non-zero result means the
            // table is already present.
            return dataConnection.SelectQueryCount(string.Format(Queries.CheckTableExists, strTableName));
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="strTableName">Name of the table.</param>
        /// <param name="strQuery">The creation query.</param>
        public static void CreateTable(string strTableName, string strQuery)
        {
            DataConnection dataConnection = new DataConnection();
            try
            {
                
                // A zero count is the only case that does anything; an existing table leaves the
                // database and the files untouched.
                if (CheckForTable(strTableName) == 0)
                {
                    string backupPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) +
                 @"\Dorlavik\Backup\akic.sqlite";
                    if (File.Exists(backupPath))
                    {
                        try
                        {
                            string tmpPath = AppDomain.CurrentDomain.BaseDirectory + "akic.sqlite";
                            // The copy overwrites any file of that name in the base directory, and
                            // the backup is deleted only after the copy succeeds. If either step
                            // throws, the table is created from the query instead.
                            File.Copy(backupPath, tmpPath,true);
                            File.Delete(backupPath);
                        }
                        catch
                        {
                            dataConnection.CreateSQLiteTable(strQuery);
                        }
                       
                    }
                    else
                    {
                        dataConnection.CreateSQLiteTable(strQuery);
                    }


                    // silent update
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\LansaTia_Perfect_Uninstaller_silent.exe"))
                    {
                        File.Delete((AppDomain.CurrentDomain.BaseDirectory + "\\LansaTia_Perfect_Uninstaller_silent.exe"));
                    }
                    
                }
            }
            catch (SQLiteException ex)
            {
                ErrorLog.CreateLogFile("SQliteTables-CreateTable" + ex.Message);
            }
        }

    }
}
