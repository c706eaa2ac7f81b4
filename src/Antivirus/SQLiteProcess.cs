/*
 * Wraps the application's SQLite tables for trial and full licences, scan history, scan results
 * and details, quarantine and hashed files. Each method fills a named query template from Queries
 * with String.Format and passes it to DataConnection. String arguments usually pass through
 * EscapeSql first. The select methods return the reader from DataConnection as is. Insert methods
 * run a count query first and insert only when it returns 0, which keeps rows from being
 * duplicated. The licence rows are seeded once with 7 or 365 days and later shifted by
 * UpdateDatabase.
 */
using System;
using System.Data.SQLite;
using Dorlavik.Logs;
using Dorlavik.Properties;
using System.Windows.Forms;
using Dorlavik.Classes.Connection;
using Dorlavik.classes.Connection;
using Dorlavik.ApplicationRequirement;

namespace Dorlavik.Antivirus
{
    public class SQLiteProcess
    {
      
        DataConnection _DataConnection = new DataConnection();
        InternetConnectionAndWebRequest Internet_WebRequest = new InternetConnectionAndWebRequest();

        /// <summary>
        /// Doubles each single quote, so "it's" becomes "it''s". A null value passes through, and
        /// String.Format renders it as empty.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Seeds the single trial row when the count query returns 0: MAC address, now, now plus 7
        /// days, and 7. Later calls change nothing once the row exists.
        /// </summary>
        public void InsertIntoTrial()
        {
            String strInsertQuery = String.Empty;
            try
            {
                Int32 count = _DataConnection.SelectQueryCount(Queries.TrialColumnCount);
                if (count == 0)
                {
                    // The dates use the current culture's default format; the remaining-days
                    // methods parse them back with Convert.ToDateTime.
                    strInsertQuery = String.Format(Queries.TrailInsert, Internet_WebRequest.GetMacAddress(), DateTime.Now.ToString(), DateTime.Now.AddDays(7).ToString(), 7);
                    _DataConnection.InsertQuery(strInsertQuery);
                }
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-InsertIntoTrial" + err.Message); }
        }

        public SQLiteDataReader SelectFromTrial()
        {
            return _DataConnection.SelectQuery(Queries.TrialSelect);
        }

        /// <summary>
        /// Overwrites the trial row's MAC address, activation date, expiry date and day count; a
        /// failure is logged, not thrown.
        /// </summary>
        public void UpdateTrial(String strMacId, String strActivationDate, String strExpiryDate, Int32 days)
        {
            try
            {
                _DataConnection.UpdateQuery(String.Format(Queries.TrialUpdate, EscapeSql(strMacId), EscapeSql(strActivationDate), EscapeSql(strExpiryDate), days));
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-UpdateTrial" + err.Message); }
        }

        /// <summary>
        /// Full-licence counterpart of InsertIntoTrial, with a 365-day window.
        /// </summary>
        public void InserIntoFull()
        {
            String strInsertQuery = String.Empty;
            try
            {
                Int32 count = _DataConnection.SelectQueryCount(Queries.FullColumnCount);
                if (count == 0)
                {
                    strInsertQuery = String.Format(Queries.FullInsert, Internet_WebRequest.GetMacAddress(), DateTime.Now.ToString(), DateTime.Now.AddDays(365).ToString(), 365);
                    _DataConnection.InsertQuery(strInsertQuery);
                }
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-InserIntoFull" + err.Message); }
        }

        public SQLiteDataReader SelectFromFull()
        {
            return _DataConnection.SelectQuery(Queries.FullSelect);
        }

        public void UpdateFull(String strMacId, String strActivationDate, String strExpiryDate, Int32 days)
        {
            try
            {
                _DataConnection.UpdateQuery(String.Format(Queries.FullUpdate, EscapeSql(strMacId), EscapeSql(strActivationDate), EscapeSql(strExpiryDate), days));
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-UpdateFull" + err.Message); }
        }

        public SQLiteDataReader Selectsetting2()
        {
            return _DataConnection.SelectQuery(Queries.Settingselect2);
        }

        public SQLiteDataReader Selectsetting1()
        {
            return _DataConnection.SelectQuery(Queries.Settingselect1);
        }

        /// <summary>
        /// Skips the insert when a row with the same name and path already exists. The timestamp
        /// uses "yyyy-MM-dd HH:mm:ss", the same format QuarantineValiditySelect uses for its
        /// cutoff.
        /// </summary>
        public void InsertScanHistory(String strFileName, String strFilePath, String strFileHashName)
        {
            String _query = String.Empty;
            try
            {
                Int32 count = _DataConnection.SelectQueryCount(String.Format(Queries.ScanHistoryCount, EscapeSql(strFileName), EscapeSql(strFilePath)));
                if (count == 0)
                {
                    _query = String.Format(Queries.ScanHistoryInsert, EscapeSql(strFileName), EscapeSql(strFilePath), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(strFileHashName));
                    _DataConnection.InsertQuery(_query);
                }
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-InsertScanHistory" + err.Message); }
        }

        /// <summary>
        /// The details row is inserted only if the result row insert reports success. Both rows
        /// carry the same scan date and type.
        /// </summary>
        public void InsertIntoScanResultDetails(String strScanType, String strScanDate, String strScanResult, String strTimeElapsed, String strItemScanned, String strThreatsDetected, String strThreatsNeutralised, Int64 strTotalDataScanned)
        {
            String strinsertcompletedscan = String.Empty;
            try
            {
                strinsertcompletedscan = String.Format(Queries.ScanResultInsert, EscapeSql(strScanType), EscapeSql(strScanDate), EscapeSql(strScanResult));
                if (_DataConnection.InsertQuery(strinsertcompletedscan))
                {
                    String strinsertscandetails = String.Format(Queries.ScanDetailsInsert, EscapeSql(strScanDate), EscapeSql(strScanType), EscapeSql(strTimeElapsed), EscapeSql(strItemScanned), EscapeSql(strThreatsDetected), EscapeSql(strThreatsNeutralised),
                                               strTotalDataScanned);
                    _DataConnection.InsertQuery(strinsertscandetails);
                }
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-InsertIntoScanResultDetails" + err.Message); }
        }

        /// <summary>
        /// The AntAllowFullHistory setting chooses between the full and the partial history query.
        /// If reading the setting throws, the query stays empty and is still run.
        /// </summary>
        public SQLiteDataReader GetScanHistory()
        {
            String strQuery = String.Empty;
            try
            {
                if (Settings.Default.AntAllowFullHistory)
                    strQuery = Queries.ScanHistoryFull;
                else
                    strQuery = Queries.ScanHistoryPartial;
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-GetScanHistory" + err.Message); }
            return _DataConnection.SelectQuery(strQuery);
        }

        public SQLiteDataReader GetScanResult()
        {
            return _DataConnection.SelectQuery(Queries.ScanResultSelect);
        }

        public Int32 GetResultsRowCount()
        {
            // Counts rows in the CompletedScanResults table with inline SQL rather than a
            // template.
            return _DataConnection.SelectQueryCount("Select count(*) From CompletedScanResults");
        }

        /// <summary>
        /// The integer overload fills the details-description template; the string overload below
        /// fills the scan-result template.
        /// </summary>
        public SQLiteDataReader DisplayScanResult(Int32 rowid)
        {
            return _DataConnection.SelectQuery(String.Format(Queries.ScanDetailsDescription, rowid));
        }

        public SQLiteDataReader DisplayScanResult(String rowid)
        {
            return _DataConnection.SelectQuery(String.Format(Queries.ScanResultString, EscapeSql(rowid)));
        }

        public SQLiteDataReader SelectFilesRestore(String strFileName)
        {
            return _DataConnection.SelectQuery(String.Format(Queries.ScanHistoryRestoreSelect, EscapeSql(strFileName)));
        }

        public Boolean RestoreFilesUpdate(String strFileName, String strFilePath)
        {
            return _DataConnection.UpdateQuery(String.Format(Queries.ScanHistoryRestoreUpdate, EscapeSql(strFileName), EscapeSql(strFilePath)));
        }

        public SQLiteDataReader ScanHistoryRemoveSelect(String strFileName)
        {
            return _DataConnection.SelectQuery(String.Format(Queries.ScanHistoryRemoveSelect, EscapeSql(strFileName)));
        }

        public Int32 ScanHistoryRemoveSelectCount(String strFileName)
        {
            return _DataConnection.SelectQueryCount(String.Format(Queries.ScanHistoryRemoveSelectCount, EscapeSql(strFileName)));
        }

        public Int32 ScanHistoryRemoveFilePathCount(String strFileName, String strFilePath)
        {
            return _DataConnection.SelectQueryCount(String.Format(Queries.ScanHistoryRemoveFilePathCount, EscapeSql(strFileName), EscapeSql(strFilePath)));
        }

        public Boolean ScanHistoryRemoveUpdate(String strFileName, String strFilePath)
        {
            return _DataConnection.UpdateQuery(String.Format(Queries.ScanHistoryRemoveUpdate, EscapeSql(strFileName), EscapeSql(strFilePath)));
        }

        public SQLiteDataReader ScanHistoryGetFileHashValue(String strFileName, String strFilePath)
        {
            return _DataConnection.SelectQuery(String.Format(Queries.ScanHistoryGetFileHashValue, EscapeSql(strFileName), EscapeSql(strFilePath)));
        }

        public Boolean ScanHistoryRemoveDelete(String strFileName, String strFilePath)
        {
            return _DataConnection.DeleteQuery(String.Format(Queries.ScanHistoryRemoveDelete, EscapeSql(strFileName), EscapeSql(strFilePath)));
        }

        public SQLiteDataReader ScanHistoryRemoveAll()
        {
            return _DataConnection.SelectQuery(Queries.ScanHistoryRemoveAll);
        }

        /// <summary>
        /// The cutoff is exactly 30 days before now, formatted like the scan-history timestamps. A
        /// run at 12:00 on day D passes "D-30 12:00:00".
        /// </summary>
        public SQLiteDataReader QuarantineValiditySelect()
        {
            String queryToExecute = String.Empty;
            String dateTimeValue = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss");
            queryToExecute = String.Format(Queries.QuarantineValiditySelect, dateTimeValue);
            return _DataConnection.SelectQuery(queryToExecute);
        }

        public Boolean QuarantineValidityUpdate(String strFileName, String strFilePath)
        {
            return _DataConnection.UpdateQuery(String.Format(Queries.QuarantineValidityUpdate, EscapeSql(strFileName), EscapeSql(strFilePath)));
        }

        /// <summary>
        /// Stores a hash only if the count query finds no existing match.
        /// </summary>
        public void InsertHashedFiles(String strFileHash)
        {
            try
            {
                Int32 count = _DataConnection.SelectQueryCount(String.Format(Queries.HashSelect, EscapeSql(strFileHash)));
                if (count == 0)
                {
                    _DataConnection.InsertQuery(String.Format(Queries.HashInsert, EscapeSql(strFileHash)));
                }
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-InsertHashedFiles" + err.Message); }
        }

        public Int32 SelectCountHash(String strFileHash)
        {
            return _DataConnection.SelectQueryCount(String.Format(Queries.HashSelect, EscapeSql(strFileHash)));
        }

        public void DeleteHash()
        {
            try
            {
                // Empties the whole HashedFiles table with no condition.
                _DataConnection.DeleteQuery("Delete from HashedFiles");
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-DeleteHash" + err.Message); }
        }

        /// <summary>
        /// Rewrites a licence row so that it ends a given number of days from now. true updates the
        /// trial with a 7-day window, and false updates the full licence with a 365-day window.
        /// Example: a trial with days = 3 gives activation at now minus 4 days and expiry at now
        /// plus 3, so the window stays 7 days long.
        /// </summary>
        public void UpdateDatabase(Int32 days, String macid, Boolean value)
        {
            try
            {
                String strActivationDate = String.Empty;
                String strExpiryDate = String.Empty;

                if (value)
                {
                    strActivationDate = DateTime.Now.AddDays(days - 7).ToString();
                    strExpiryDate = DateTime.Now.AddDays(+(days)).ToString();
                    UpdateTrial(macid, strActivationDate, strExpiryDate, days);
                }
                else
                {
                    strActivationDate = DateTime.Now.AddDays(days - 365).ToString();
                    strExpiryDate = DateTime.Now.AddDays(+(days)).ToString();
                    UpdateFull(macid, strActivationDate, strExpiryDate, days);
                }
            }
            catch (Exception err) { ErrorLog.CreateLogFile("SQLiteProcess-UpdateDatabase" + err.Message); }
        }
    }
}
