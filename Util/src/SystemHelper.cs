/*
 * Tries to kill every process of a given name, logging each failure as a warning.
 */
using System.Diagnostics;
using NLog;

namespace Util
{
    public static class SystemHelper
    {
        private static Logger logger = LogManager.GetLogger(typeof(SystemHelper).FullName);

        /// <summary>
        /// Kills every process with that name (no ".exe").
        /// </summary>
        public static void KillProcByName(string name)
        {
            foreach (Process proc in Process.GetProcessesByName(name))
            {
                // Kill throws for a process that already exited or cannot be ended; catching it
                // keeps the loop going to the rest.
                try
                {
                    proc.Kill();
                }
                catch (System.Exception ex)
                {
                    logger.Warn(ex, "kill " + name);
                }
            }
        }
    }
}
