/*
 * Turns the process's debug privilege on or off through Process.EnterDebugMode and LeaveDebugMode.
 * Failures go to the error log and are not rethrown, so callers get no sign of them.
 */
using System;
using System.Diagnostics;
using Dorlavik.Logs;

namespace Dorlavik.WindowsOperation
{
    public static class Permissions
    {
        /// <summary>
        /// Raises the process's privileges (true) or lowers them again (false).
        /// </summary>
        public static void SetPrivileges(Boolean enable)
        {
            try
            {
                if (enable)
                    Process.EnterDebugMode();
                else
                    Process.LeaveDebugMode();
            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("Permissions-SetPrivileges" + ex.Message);
            }
        }
    }
}
