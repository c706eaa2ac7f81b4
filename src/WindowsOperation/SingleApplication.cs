using System;
using System.Diagnostics;
using System.IO;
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
            // Under Mono another copy shows as the runtime's process, mono-sgen, whose command
            // line names this program's exe.
            String exeName = current.ProcessName + ".exe";
            foreach (Process process in Process.GetProcessesByName("mono-sgen"))
            {
                try
                {
                    String[] arguments = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
                    if (process.Id != current.Id && arguments.Any(argument => Path.GetFileName(argument) == exeName))
                        return true;
                }
                catch (Exception)
                {
                    // The process ended while its command line was read.
                }
            }
            return false;
        }
    }
}
