/*
 * Kills every running process named BExPrecService and waits for each one to exit before moving to
 * the next, so each process found has ended when the call returns.
 */
using System.Diagnostics;

namespace com.sap.bi.et.precalculation
{
    public class BExPrecServiceChecker
    {
        private const string cServiceName = "BExPrecService";

        public static void CheckAndStopServices()
        {
            foreach (Process process in Process.GetProcessesByName(cServiceName))
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
