/*
 * Console entry point that stops conflicting services, starts tracing, reads each server
 * registration from subkeys of a ClassesRoot key, adds its RFC servers to one host and starts it.
 * It then reads console lines until "quit" or end of input, toggling visibility on every server
 * for SHOWEXCEL, and finally stops the host.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using com.sap.bi.et.precalculation;
using System.Threading;

namespace BExPrecConsoleWrapper
{
    class Module1
    {
        const string cPRECALC_THREADS = "PRECALC_THREADS";
        private static BExServerHost pHost;
        const string cRegKeyBase = @"SAP.BusinessExplorer.Analyzer\BW_PRECALC\Servers";

        [STAThread]
        public static void Main()
        {
            string input;
            try
            {
                BExPrecServiceChecker.CheckAndStopServices();

                BExTrace.Init();


                // Assigned before the registry is read, so OnStop still runs at exit when a later
                // startup step throws.
                pHost = new BExServerHost();

                // If the key is missing this is null, and GetSubKeyNames throws into the catch
                // below, so the host is never started.
                RegistryKey oRegKeyBase = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(cRegKeyBase);
                
                BExTrace.WriteLine("Version: " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);

                foreach (string sRegKey in oRegKeyBase.GetSubKeyNames())
                {
                    RegistryKey oRegKeyServer = oRegKeyBase.OpenSubKey(sRegKey);
                    // A missing PROGID, GWHOST or GWSERVICE value makes ToString throw, which ends
                    // the loop and skips later subkeys and Start.
                    pHost.AddRFCServerInstance(sRegKey,
                                                oRegKeyServer.GetValue("PROGID").ToString(),
                                                oRegKeyServer.GetValue("GWHOST").ToString(),
                                                oRegKeyServer.GetValue("GWSERVICE").ToString());
                    oRegKeyServer.Close();
                }
                oRegKeyBase.Close();
                BExTrace.WriteLine("All Instances initialized. Host started.");
                BExTrace.WriteLine("");
                pHost.Start();
            }
            catch (Exception exception)
            {
                BExTrace.WriteLine(exception);
            }

            input = "";
            
            // Only the exact lowercase "quit" or the end of input ends the loop, while SHOWEXCEL
            // matches in any case.
            while (input != null && String.CompareOrdinal(input, "quit") != 0){
                // ReadLine returns null at end of input; String.Compare with null is nonzero, and
                // the loop then ends.
                input = Console.ReadLine();
                if (pHost != null && String.Compare(input, "SHOWEXCEL", true) == 0) {
                    foreach (BExPreCalcRFCServerImpl rfcserver in pHost.RfcServer)
                        rfcserver.ToggleVisibleState();
                }
                Thread.Sleep(500);
            }

            // pHost stays null only when the service check or trace initialization threw.
            if (pHost != null)
                pHost.OnStop();
        }

    }
}
