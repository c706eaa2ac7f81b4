/*
 * Provides helpers for the scanner. They build application folder paths, test file names by
 * extension with regular expressions, and build a lowercase list of path fragments to ignore. That
 * list holds fixed entries, local account names found through WMI, and the application's own
 * folders. Two OS checks compare OSInfo.Name against fixed names.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Dorlavik.Antivirus.Util
{
    public class CommonUtil
    {
        public string LogFilePath = string.Empty;
        public string ProductName = string.Empty;
        /// <summary>
        /// Each alternative is anchored to the end of the name, and names are lowercased before
        /// matching. "\.html?$" matches both .htm and .html.
        /// </summary>
        private const string EXECUTABLES = @"\.js$|\.msi$|\.html?$|\.xbs$|\.php$|\.bat$|\.dat$|\.eml$|\.exe$";
        private const string COMPRESSED = @"\.zip$|\.rar$";

        //Return the current executable assembly path.
        public static string AssemblyPath()
        {
            string fp = Assembly.GetExecutingAssembly().Location;
            // Cuts the path at the last backslash to get the folder; a path with no backslash
            // makes Substring throw.
            fp = fp.Substring(0, fp.LastIndexOf("\\"));
            return fp;
        }

        //Create and return the common data folder path.
        public string GetCommonAppDataPath()
        {
            string folderPath = Application.CommonAppDataPath;
            // Application.CommonAppDataPath ends in a version folder; removing that segment gives
            // a folder shared by every version.
            folderPath = folderPath.Substring(0, folderPath.LastIndexOf("\\"));
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        //Create and return the user data folder path.
        public string GetUserAppDataPath()
        {
            string folderPath = Application.UserAppDataPath;
            folderPath = folderPath.Substring(0, folderPath.LastIndexOf("\\"));
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        //Check for valid executable file.
        public bool isExecutable(string fName)
        {
            return Regex.IsMatch(fName.ToLower(), EXECUTABLES);
        }

        //Check for valid compress file.
        public bool isCompressed(string fName)
        {
            return Regex.IsMatch(fName.ToLower(), COMPRESSED);
        }

        /// <summary>
        /// Appends fixed lowercase fragments, including single characters like ";", "?" and "*".
        /// Calling it twice on the same list adds duplicates.
        /// </summary>
        public void IgnoreFileList(ref List<string> listIgnore)
        {
            //User
            listIgnore.Add("outlook");
            listIgnore.Add("microsoft office");
            listIgnore.Add(@"\application data\microsoft");

            //Windows
            listIgnore.Add("microsoft.net");
            listIgnore.Add(@"net\framework");
            // "%windir%" is added literally; nothing here expands it.
            listIgnore.Add(@"%windir%\tracing");

            //Others
            listIgnore.Add("mcafee");
            listIgnore.Add("symantec");
            listIgnore.Add("navw32");
            listIgnore.Add("navw64");
            listIgnore.Add("msocache");

            listIgnore.Add(";");
            listIgnore.Add("?");
            listIgnore.Add("*");
            listIgnore.Add(@"a:\");
            listIgnore.Add(@"b:\");
            listIgnore.Add(@"\tracing");
        }
        
        /// <summary>
        /// Creates the list if it is null. It adds the lowercased name of each Win32_UserAccount
        /// whose domain equals the machine name, which means the local accounts. The finally block
        /// always disposes the WMI objects and adds the application and system folders. If WMI
        /// throws, those folders are still added before the exception reaches the caller.
        /// </summary>
        public void GetSystemFolders(ref List<string> listIgnore)
        {
            ManagementObjectCollection.ManagementObjectEnumerator OMOE = null;
            ManagementObjectSearcher Searcher = null;
            ManagementObjectCollection Results = null;
            try
            {
                if (listIgnore == null)
                    listIgnore = new List<string>();
                string MachineName = Environment.MachineName;

                //Query system for users
                SelectQuery Sq = new SelectQuery("Win32_UserAccount", String.Format("domain='{0}'", MachineName));
                ManagementScope Ms = new ManagementScope(@"\\.\root\cimv2");
                Ms.Connect();

                //Bind users to searcher
                Searcher = new ManagementObjectSearcher(Ms, Sq);
                Results = Searcher.Get();
                OMOE = Results.GetEnumerator();

                //Set enumerator with users.
                if (OMOE != null)
                {
                    while (OMOE.MoveNext())
                    {
                        ManagementObject CurrentObject = (ManagementObject)OMOE.Current;
                        listIgnore.Add(CurrentObject["Name"].ToString().ToLower());
                    }
                }
            }
            finally
            {
                if (OMOE != null)
                {
                    OMOE.Dispose();
                }
                if (Results != null)
                    Results.Dispose();
                if (Searcher != null)
                    Searcher.Dispose();
                
                //Current Application directory.
                listIgnore.Add(GetUserAppDataPath().ToLower());
                listIgnore.Add(GetCommonAppDataPath().ToLower());
                listIgnore.Add(AssemblyPath().ToLower());
                listIgnore.Add(Win32API.GetShFolderPath(Enums.CSIDL.CSIDL_NETHOOD).ToLower());
                listIgnore.Add(String.Format("{0}\\{1}", Environment.GetEnvironmentVariable("systemdrive"),"system volume information").ToLower());
                
            }
        }

        public static bool isSupported()
        {
            string osName = OSInfo.Name;
            // "unknown" counts as supported; any other name not listed returns false.
            if (osName.Equals("Windows 7") || osName.Equals("Windows 8") || osName.Equals("Windows XP") || osName.Equals("unknown") )
                return true;
            else
                return false;
        }

        public static bool isWindowsXP()
        {
            string osName = OSInfo.Name;
            if (osName.Equals("Windows XP") )
                return true;
            else
                return false;
        }
    }
}
