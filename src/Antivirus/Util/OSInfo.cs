/*
 * Turns the running Windows NT version into a readable name by folding the major and minor parts
 * into one number.
 */
using System;

namespace Dorlavik.Antivirus.Util
{
    public static class OSInfo
    {
        /// <summary>
        /// The Windows version's name, or "unknown" on any other platform or version.
        /// </summary>
        public static String Name
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                    return "unknown";
                // Major*10+Minor makes one key for each version: 6.1 gives 61, Windows 7, and 10.0
                // gives 100. Both 5.1 and 5.2 map to XP.
                switch (os.Version.Major * 10 + os.Version.Minor)
                {
                    case 51:
                    case 52: return "Windows XP";
                    case 60: return "Windows Vista";
                    case 61: return "Windows 7";
                    case 62: return "Windows 8";
                    case 63: return "Windows 8.1";
                    case 100: return "Windows 10";
                    default: return "unknown";
                }
            }
        }
    }
}
