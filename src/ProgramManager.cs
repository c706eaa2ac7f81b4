/*
 * Reads installed-program information from the Windows Uninstall registry keys.
 * IsApplictionInstalled searches by display name and stores the matching uninstall command in the
 * shared uninstallInfo field. UninstallProgram later splits that command into an executable and
 * arguments and runs it. GetInstalledProgramsAttributes fills five static lists in parallel, one
 * entry per visible program, so the same index in each list describes the same program. All of
 * this state is static and shared by every caller.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using System.Globalization;

using System.Linq;
using System.Security.Permissions;

namespace Dorlavik
{
    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
    internal class ProgramManager
    {
        private const string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// This field is set only when a lookup succeeds, so a failed lookup leaves the previous
        /// command in place for UninstallProgram to read.
        /// </summary>
        public static string uninstallInfo = string.Empty;

      //=======================CHECK FOR INSTALLED PROGRAM=========================
        public static bool IsApplictionInstalled(string p_name)
        {     
                // Three locations are searched in order: the current user, the local machine, then
                // the 32-bit view under Wow6432Node. The first name match wins and ends the
                // search.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registry_key))
                {
                    if (key != null)
                    {
                        foreach (string SubKey in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(SubKey))
                            {
                                // A subkey without a string DisplayName gives null, and Equals
                                // with a null argument returns false, so such entries are skipped.
                                // The comparison ignores case.
                                string displayName = (subkey.GetValue("DisplayName") as string);
                                if (p_name.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                                {
                                    uninstallInfo = getUninstallInfo(p_name, subkey);
                                    return true;
                                }
                            }
                        }
                    }
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))
                {
                    if (key != null)
                    {
                        foreach (string SubKey in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(SubKey))
                            {
                                string displayName = (subkey.GetValue("DisplayName") as string);
                                if (p_name.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                                {
                                    uninstallInfo = getUninstallInfo(p_name, subkey);
                                    return true;
                                }
                            }
                        }
                    }
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    if (key != null)
                    {
                        foreach (String SubKey in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(SubKey))
                            {
                                var displayName = (subkey.GetValue("DisplayName") as String);
                                if (p_name.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                                {
                                    uninstallInfo = getUninstallInfo(p_name, subkey);
                                    return true;
                                }
                            }
                        }
                    }
                }
            return false;
        }
        //=============================================================================

        //===================CHECK FOR EXISTANCE OF THE PROGRAM ==================
        private static bool IsProgramInList(string ProgramName, List<string> ListToCheck)
        {
            return ListToCheck.Contains(ProgramName);
        }
        //===========================================================================================


      //========================= CLEAR ALL PROGRAM LIST=================
        public static void ClearAllTempList()
        {
            // The lists are cleared only when NameList has entries. ReadInstalledPrograms adds one
            // entry to every list per name, so an empty NameList means the others are empty too.
            if (NameList.Count > 0)
            {
                NameList.Clear();
                PublisherList.Clear();
                InstalledDateList.Clear();
                SizeList.Clear();
                VersionList.Clear();
            }
        }


        /// <summary>
        /// Parallel lists: index i in each list refers to the same program, with empty strings
        /// standing for missing values.
        /// </summary>
        public static List<String> NameList = new List<String>();
        public static List<String> PublisherList = new List<String>();
        public static List<String> InstalledDateList = new List<String>();
        public static List<String> SizeList = new List<String>();
        public static List<String> VersionList = new List<String>();


      //====================UNINSTAL PROGRAM=====================
        static string getUninstallInfo(string p_name, RegistryKey subkey)
        {
            // The cast throws if UninstallString is stored as a non-string type; null and empty
            // values both become an empty string.
            String uniStr = (String)subkey.GetValue("UninstallString");

            if (!String.IsNullOrEmpty(uniStr))
                return uniStr;
            else
                return "";
         }
//===============================================================================
        public static void GetInstalledProgramsAttributes()
        {            
            // The lists are cleared first, then both registry views of the local machine are read.
            // A name already seen in the 32-bit view is not added again from the 64-bit view.
            ClearAllTempList();
            ReadInstalledPrograms(RegistryView.Registry32);
            ReadInstalledPrograms(RegistryView.Registry64);
        }



        private static void ReadInstalledPrograms(RegistryView registryView)
        {
            // The base key is opened in the requested view, so 32-bit and 64-bit entries are both
            // reached whatever the process bitness. If the Uninstall key is missing, OpenSubKey
            // returns null and the loop's exception escapes to the caller.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            using (RegistryKey registryKey = baseKey.OpenSubKey( registry_key))
            {
                foreach (string subkeyName in registryKey.GetSubKeyNames())
                {
                    using (RegistryKey subkey = registryKey.OpenSubKey(subkeyName))
                    {
                        if (IsProgramVisible(subkey))
                        {
                            try
                            {
                                // to find program name and version

                                var name = subkey.GetValue("DisplayName");
                                string tmpData = string.Empty;
                                // Duplicates are found by exact, case-sensitive name through
                                // List.Contains, which scans the whole list for each entry.
                                if (name != null && !IsProgramInList(Convert.ToString(name), NameList))
                                {
                                    // Each of the four lists below then gets one entry for this
                                    // name, with an empty string when the value is absent, which
                                    // keeps the indexes aligned.
                                    NameList.Add(Convert.ToString(name));
                                    var publisher = subkey.GetValue("Publisher");
                                    if (publisher != null)
                                    {
                                        tmpData = Convert.ToString(publisher);
                                    }
                                    else
                                    {
                                        tmpData = string.Empty;
                                    }
                                    PublisherList.Add(tmpData);

                                    // EstimatedSize is read as kilobytes and formatted by
                                    // ConvertKBtoMB, for example 2048 becomes "2.00 MB" and 500
                                    // becomes "500 KB".
                                    var estimatedSize = subkey.GetValue("EstimatedSize");
                                    if (estimatedSize != null)
                                    {
                                        tmpData = Convert.ToString(estimatedSize);
                                        tmpData = ConvertKBtoMB(tmpData);
                                    }
                                    else
                                    {
                                        tmpData = string.Empty;
                                    }
                                    SizeList.Add(tmpData);

                                    // InstallDate is expected as eight digits of year, month and
                                    // day, and is shown as month/day/year. Any other text becomes
                                    // empty.
                                    var installedDate = subkey.GetValue("InstallDate");
                                    if (installedDate != null)
                                    {
                                        tmpData = Convert.ToString(installedDate);
                                        tmpData = ConvertValidDateTimeString(tmpData);
                                    }
                                    else
                                    {
                                        tmpData = string.Empty;
                                    }
                                    InstalledDateList.Add(tmpData);

                                    var version = subkey.GetValue("DisplayVersion");
                                    if (version != null)
                                    {
                                        tmpData = Convert.ToString(version);
                                    }
                                    else
                                    {
                                        tmpData = string.Empty;
                                    }
                                    VersionList.Add(tmpData);
                                }

                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }

        }

        private static string ConvertKBtoMB(string value)
        {
            string result = string.Empty;
            int tempValue;
            // A size that is not a whole number shows as an empty string.
            if (!Int32.TryParse(value, out tempValue))
                return result;
            // Values below 1024 keep KB with the float's default formatting. Values of 1024 and
            // above are divided by 1024 and rounded to two decimals, so 1536 gives "1.50 MB", with
            // the current culture's decimal separator.
            float tempKb = tempValue;
            if (tempKb < 1024f)
            {               
                result = tempKb.ToString() + " KB";
            }
            else if (tempKb >= 1024f)
            {
                tempKb = tempKb/1024f;
                result = tempKb.ToString("0.00") + " MB";
            }

            return result;
        }


        private static string ConvertValidDateTimeString(string dateString)
        {
            string returnValue = string.Empty;
            DateTime date = new DateTime();
            string[] allowedFormats = { "yyyyMMdd", "yyyyMMddHHmmss"};
            // Only the two exact layouts are accepted, parsed with the invariant culture. In the
            // output pattern each slash stands for the current culture's date separator.
            if(DateTime.TryParseExact(dateString,allowedFormats,System.Globalization.CultureInfo.InvariantCulture,
                                     System.Globalization.DateTimeStyles.None,
                                     out date))
            {                
                returnValue = date.ToString("MM/dd/yyyy");
            }
            return returnValue;
        }


        private static bool IsProgramVisible(RegistryKey subkey)
        {            
            // An entry counts as visible only when it has a DisplayName and no ReleaseType,
            // ParentDisplayName or SystemComponent value. The casts throw if ReleaseType or
            // ParentDisplayName is stored as a non-string.
            string name = (string)subkey.GetValue("DisplayName");
            string releaseType = (string)subkey.GetValue("ReleaseType");
            var systemComponent = subkey.GetValue("SystemComponent");
            var parentName = (string)subkey.GetValue("ParentDisplayName");
            return !string.IsNullOrEmpty(name)
            && string.IsNullOrEmpty(releaseType)
            && string.IsNullOrEmpty(parentName)
            && string.IsNullOrEmpty(Convert.ToString(systemComponent));
        }

        //========================UNINSTALL THE PROGRAM
        internal static bool UninstallProgram(string SelectedProgramToUninstall)
        {
            bool uninstallSuccessfull = false;

            string uninstall = string.Empty;
            Process uninstallProcess = new Process();
            string fileName = String.Empty;
            string arguments = String.Empty;
            try
            {
                // The command comes from uninstallInfo, set by the last successful
                // IsApplictionInstalled lookup, so that lookup must run first for the intended
                // program.
                uninstall = ProgramManager.uninstallInfo;                
                if (!string.IsNullOrEmpty(uninstall.Trim()))
                {
                    int quoteIndex = uninstall.IndexOf('"', 2);
                    if (quoteIndex != -1)
                    {
                        fileName = uninstall.Substring(1, quoteIndex - 1);
                        arguments = uninstall.Substring(quoteIndex + 1);
                    }
                    else if (uninstall.Contains("MsiExec.exe"))
                    {
                        // An MsiExec command splits at the first space from index 2, so
                        // "MsiExec.exe /X{...}" gives the file MsiExec.exe and the arguments
                        // /X{...}.
                        int spaceIndex = uninstall.IndexOf(' ', 2);
                        fileName = uninstall.Substring(0, spaceIndex);
                        arguments = uninstall.Substring(spaceIndex + 1);
                    }
                    else if (uninstall.Contains(' '))
                    {
                        // An unquoted path with spaces ends at ".exe ": "C:\My App\u.exe /S"
                        // becomes "C:\My App\u.exe" and "/S". Without it the whole string is run.
                        int exeIndex = uninstall.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase);
                        fileName = exeIndex != -1 ? uninstall.Substring(0, exeIndex + 4) : uninstall;
                        arguments = exeIndex != -1 ? uninstall.Substring(exeIndex + 5) : "";
                    }
                    else
                    {                        
                        fileName = uninstall;
                        arguments = "";
                    }
                }
                // With an empty uninstallInfo the file name stays empty, Start throws, and the
                // catch returns false.
                uninstallProcess.StartInfo.FileName = fileName;
                uninstallProcess.StartInfo.Arguments = arguments;
                uninstallProcess.Start();                
                uninstallProcess.WaitForExit();
                // Success means the process started and exited; its exit code is not examined.
                uninstallSuccessfull = true;
            }
            catch (Exception ex)
            {
                uninstallSuccessfull = false;
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                uninstallProcess.Dispose();
            }

            return uninstallSuccessfull;
        }





        //=========================================================
      public static RegistryKey GetRegistryKey(string keyPath)
       {                          
            // The hive is opened in the view that matches the operating system's bitness rather
            // than the process's, so a 32-bit process on 64-bit Windows still sees 64-bit keys.
            // With an empty path the open base key itself is returned, and the caller must dispose
            // it. Otherwise the base key is disposed and the returned subkey, or null if missing,
            // belongs to the caller.
            RegistryKey tempKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
            if (string.IsNullOrEmpty(keyPath))
            {
                return tempKey;
            }
            using (tempKey)
            {
                return tempKey.OpenSubKey(keyPath);
            }
        }

    }
}
