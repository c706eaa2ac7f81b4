using System;
using System.Diagnostics;
using System.Linq;

namespace Dorlavik.WindowsOperation
{
    public static class SingleApplication
    {
        /// <summary>
        /// True when another process of this program runs.
        /// </summary>
        public static Boolean IsAlreadyRunning()
        {
            Process current = Process.GetCurrentProcess();
            if (Process.GetProcessesByName(current.ProcessName).Length > 1)
                return true;
            // Under Mono another copy shows as the runtime's process, mono-sgen, with this
            // program's exe among its modules.
            String exeName = current.ProcessName + ".exe";
            foreach (Process process in Process.GetProcessesByName("mono-sgen"))
            {
                try
                {
                    if (process.Id != current.Id && process.Modules.Cast<ProcessModule>().Any(module => module.ModuleName == exeName))
                        return true;
                }
                catch (Exception)
                {
                    // The process ended while its modules were read.
                }
            }
            return false;
        }
    }
}
