/*
 * Holds the SQL text for the program's SQLite file: a check for whether a table exists, the create
 * statements of eight tables, and format strings for activation records, quarantine history, scan
 * results, hashes and settings. ScanHistory rows start as Quarantined and move to Restored or
 * Removed. Several constants are aliases that share one statement.
 */
using System;

namespace Dorlavik.classes.Connection
{
    /// <summary>
    /// Table names, create statements and the format strings that the callers fill with
    /// String.Format. Dates are stored as the text the callers pass.
    /// </summary>
    public static class Queries
    {
        /// <summary>
        /// Yields 1 when a table of exactly that name exists and 0 when it does not, because
        /// sqlite_master holds one row per table.
        /// </summary>
        public const String CheckTableExists = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '{0}'";

        //---------------------------TABLES----------------------------------------------
        public const String TFunctionality = "Functionality";
        public const String QFunctionality = "CREATE TABLE Functionality (Name TEXT, Value TEXT)";
        public const String TScanDetails = "ScanDetails";
        /// <summary>
        /// Only TotalDataScanned is INTEGER. The counts beside it are TEXT, so they compare as
        /// strings, and '9' sorts above '10'.
        /// </summary>
        public const String QScanDetails = "CREATE TABLE ScanDetails (ScanDate TEXT, ScanType TEXT, TimeElapsed TEXT, ItemsScanned TEXT, ThreatsDetected TEXT, ThreatsNeutralised TEXT, TotalDataScanned INTEGER)";
        public const String TScanHistory = "ScanHistory";
        public const String QScanHistoryTable = "CREATE TABLE ScanHistory (FileName TEXT, FilePath TEXT, ScanDate TEXT, FileHashName TEXT, Status TEXT)";
        public const String TScanResult = "CompletedScanResults";
        public const String QScanResult = "CREATE TABLE CompletedScanResults (ScanType TEXT, ScanDate TEXT, Result TEXT)";
        public const String TVersionFull = "VersionFull";
        public const String QVesrionFull = "CREATE TABLE VersionFull (MacId TEXT, ActivationDate TEXT, ExpiryDate TEXT, Days INTEGER)";
        public const String TVersionTrial = "VersionTrial";
        public const String QVersionTrial = "CREATE TABLE VersionTrial (MacId TEXT, ActivationDate TEXT, ExpiryDate TEXT, Days INTEGER)";
        public const String THashed = "HashedFiles";
        public const String QHashed = "CREATE TABLE HashedFiles (Hash TEXT)";
        public const String TSetting = "Setting";
        public const String QSetting = "CREATE TABLE Setting (SettingName TEXT, SettingValue TEXT)";

        //---------------------------ACTIVATION------------------------------------------
        public const String TrialColumnCount = "SELECT COUNT(*) FROM VersionTrial";
        /// <summary>
        /// Days, {3}, is left unquoted so that it goes in as a number. The other three values are
        /// quoted text.
        /// </summary>
        public const String TrailInsert = "INSERT INTO VersionTrial (MacId, ActivationDate, ExpiryDate, Days) VALUES ('{0}', '{1}', '{2}', {3})";
        /// <summary>
        /// With no WHERE clause this sets every row of VersionTrial, so the table behaves as one
        /// record. TrialColumnCount reports how many rows it holds.
        /// </summary>
        public const String TrialUpdate = "UPDATE VersionTrial SET MacId = '{0}', ActivationDate = '{1}', ExpiryDate = '{2}', Days = {3}";
        public const String TrialSelect = "SELECT ExpiryDate, ActivationDate, MacId FROM VersionTrial";
        public const String FullColumnCount = "SELECT COUNT(*) FROM VersionFull";
        public const String FullInsert = "INSERT INTO VersionFull (MacId, ActivationDate, ExpiryDate, Days) VALUES ('{0}', '{1}', '{2}', {3})";
        /// <summary>
        /// Like TrialUpdate, this has no WHERE clause and sets every row of VersionFull.
        /// </summary>
        public const String FullUpdate = "UPDATE VersionFull SET MacId = '{0}', ActivationDate = '{1}', ExpiryDate = '{2}', Days = {3}";
        public const String FullSelect = "SELECT ExpiryDate, ActivationDate, MacId FROM VersionFull";

        //---------------------------SCAN HISTORY AND QUARANTINE-------------------------
        public const String ScanHistoryCount = "SELECT COUNT(*) FROM ScanHistory WHERE FileName = '{0}' AND FilePath = '{1}'";
        /// <summary>
        /// Status is fixed to Quarantined here. Only the restore, remove and validity updates
        /// change it afterwards.
        /// </summary>
        public const String ScanHistoryInsert = "INSERT INTO ScanHistory (FileName, FilePath, ScanDate, FileHashName, Status) VALUES ('{0}', '{1}', '{2}', '{3}', 'Quarantined')";
        public const String ScanHistoryFull = "SELECT FileName, FilePath, ScanDate, FileHashName, Status FROM ScanHistory";
        public const String ScanHistoryPartial = "SELECT FileName, FilePath, ScanDate, FileHashName, Status FROM ScanHistory WHERE Status = 'Quarantined'";
        /// <summary>
        /// Matches by name alone, so a file of the same name quarantined from several folders comes
        /// back once per row, and FilePath tells the rows apart.
        /// </summary>
        public const String ScanHistoryRestoreSelect = "SELECT FileName, FilePath, FileHashName FROM ScanHistory WHERE FileName = '{0}' AND Status = 'Quarantined'";
        /// <summary>
        /// Name and path together choose the rows, so every duplicate row of the same file changes
        /// at once.
        /// </summary>
        public const String ScanHistoryRestoreUpdate = "UPDATE ScanHistory SET Status = 'Restored' WHERE FileName = '{0}' AND FilePath = '{1}'";
        /// <summary>
        /// Shares the restore select, so removing and restoring start from the same set of rows.
        /// </summary>
        public const String ScanHistoryRemoveSelect = ScanHistoryRestoreSelect;
        public const String ScanHistoryRemoveSelectCount = "SELECT COUNT(*) FROM ScanHistory WHERE FileName = '{0}' AND Status = 'Quarantined'";
        public const String ScanHistoryRemoveFilePathCount = ScanHistoryCount;
        public const String ScanHistoryRemoveUpdate = "UPDATE ScanHistory SET Status = 'Removed' WHERE FileName = '{0}' AND FilePath = '{1}'";
        public const String ScanHistoryGetFileHashValue = "SELECT FileHashName FROM ScanHistory WHERE FileName = '{0}' AND FilePath = '{1}'";
        /// <summary>
        /// Deletes the row outright, whereas the Removed status keeps it for the full history.
        /// </summary>
        public const String ScanHistoryRemoveDelete = "DELETE FROM ScanHistory WHERE FileName = '{0}' AND FilePath = '{1}'";
        /// <summary>
        /// Only selects. Rows marked Restored or Removed are left out.
        /// </summary>
        public const String ScanHistoryRemoveAll = "SELECT FileName, FilePath, FileHashName FROM ScanHistory WHERE Status = 'Quarantined'";
        /// <summary>
        /// Compares dates as text, which is chronological only for a fixed-width, year-first form.
        /// '2026-01-31 09:00:00' &lt; '2026-02-01 00:00:00' holds, but day-first dates would not
        /// sort correctly.
        /// </summary>
        public const String QuarantineValiditySelect = "SELECT FileName, FilePath, FileHashName FROM ScanHistory WHERE Status = 'Quarantined' AND ScanDate < '{0}'";
        /// <summary>
        /// Expired quarantine rows are marked Removed by the same statement as a manual remove.
        /// </summary>
        public const String QuarantineValidityUpdate = ScanHistoryRemoveUpdate;

        //---------------------------SCAN RESULTS----------------------------------------
        public const String ScanResultInsert = "INSERT INTO CompletedScanResults (ScanType, ScanDate, Result) VALUES ('{0}', '{1}', '{2}')";
        /// <summary>
        /// Returns rowid so that a caller can later fetch one result, or its details, by number.
        /// </summary>
        public const String ScanResultSelect = "SELECT rowid, ScanType, ScanDate, Result FROM CompletedScanResults";
        public const String ScanDetailsInsert = "INSERT INTO ScanDetails (ScanDate, ScanType, TimeElapsed, ItemsScanned, ThreatsDetected, ThreatsNeutralised, TotalDataScanned) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', {6})";
        /// <summary>
        /// The rowid is unquoted. It finds the details that belong to a CompletedScanResults rowid
        /// only while both tables gain one row per scan, in the same order.
        /// </summary>
        public const String ScanDetailsDescription = "SELECT ScanDate, ScanType, TimeElapsed, ItemsScanned, ThreatsDetected, ThreatsNeutralised, TotalDataScanned FROM ScanDetails WHERE rowid = {0}";
        /// <summary>
        /// The rowid is quoted, but SQLite converts the text to a number to compare it with the
        /// integer rowid, so '1' matches row 1.
        /// </summary>
        public const String ScanResultString = "SELECT ScanType, ScanDate, Result FROM CompletedScanResults WHERE rowid = '{0}'";

        //---------------------------HASHES AND SETTINGS---------------------------------
        public const String HashSelect = "SELECT COUNT(*) FROM HashedFiles WHERE Hash = '{0}'";
        /// <summary>
        /// HashedFiles has no unique constraint, so inserting the same hash twice adds a second row
        /// unless HashSelect's count is checked first.
        /// </summary>
        public const String HashInsert = "INSERT INTO HashedFiles (Hash) VALUES ('{0}')";
        /// <summary>
        /// Rowids 1 and 2 are the first two rows inserted into a freshly created Setting table.
        /// </summary>
        public const String Settingselect1 = "SELECT SettingName, SettingValue FROM Setting WHERE rowid = 1";
        public const String Settingselect2 = "SELECT SettingName, SettingValue FROM Setting WHERE rowid = 2";
    }
}
