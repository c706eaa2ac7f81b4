/*
 * Shell folder identifiers that Win32API.GetShFolderPath passes as numbers.
 */
namespace Dorlavik.Antivirus.Util
{
    public static class Enums
    {
        public enum CSIDL
        {
            CSIDL_NETHOOD = 0x13
        }
    }
}
