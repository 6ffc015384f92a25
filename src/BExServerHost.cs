/*
 * Hosts RFC server objects for one or more gateway registrations, creating five per registration
 * from the same "-a", "-g" and "-x" settings and keeping them in a list that callers can
 * enumerate. When a server reports an exception, the host stops that server, waits five minutes
 * and asks the connector to retry. OnStop stops each server, then the host itself, then disposes
 * file utilities and flushes and closes trace output, so it belongs at the very end.
 */
#define TRACE
using System;
using SAP.Connector;
using System.Collections;
using com.sap.bi.et.precalculation;
using System.Threading;

namespace BExPrecConsoleWrapper
{
    public class BExServerHost : SAPServerHost
    {
        private ArrayList pRfcServer;
        /// <summary>
        /// Delay in milliseconds for Thread.Sleep: 5 * 60 * 1000 = 300000.
        /// </summary>
        private const Int32 cFiveMinutes = 5 * 60 * 1000;
        public BExServerHost()
        {
            pRfcServer = new ArrayList();
        }

        public System.Collections.ArrayList RfcServer
        {
            get { return pRfcServer; }

        }

        public void AddRFCServerInstance(string iName, string iProgid, string iGWHost, string iGWService)
        {
            try
            {

                string[] settings = new string[3];

                // For progid P, host H and service S this yields "-aP", "-gH" and "-xS".
                settings[0] = "-a" + iProgid;
                settings[1] = "-g" + iGWHost;
                settings[2] = "-x" + iGWService;
                // All five instances get the same settings array and this host, so each call grows
                // the list by five; if a constructor throws, instances added earlier in this call
                // remain.
                for (int i = 1; i <= 5; i++)
                {
                    BExPreCalcRFCServerImpl rfcserver = new BExPreCalcRFCServerImpl(settings, this);
                    pRfcServer.Add(rfcserver);
                }

            }
            catch (Exception exception)
            {
                // Failures are only traced, so the caller goes on to its next registration.
                BExTrace.WriteLine(exception);
            }
        }
        public override ActionOnServerException OnServerException(SAPServer iServer, Exception iException)
        {
            BExTrace.WriteLine("The connection to the server " + iServer.SAPGatewayHost + " was broken " );
            try
            {
                iServer.Stop();
            }
            catch (Exception ex){
                BExTrace.WriteLine(ex);
            }
            // The failing server's thread is held for five minutes before Retry is returned, even
            // when Stop threw.
            Thread.Sleep(cFiveMinutes);
            BExTrace.WriteLine("Trying to reconnect.");
            return SAP.Connector.ActionOnServerException.Retry;
        }

        public void OnStop()
        {
            BExTrace.WriteLine("Host will be stopped.");

            foreach (BExPreCalcRFCServerImpl rfcserver in pRfcServer)
            {
                // Each DoStop is guarded on its own, so one failure does not keep the remaining
                // servers from stopping.
                try
                {
                    rfcserver.DoStop();
                }
                catch (Exception ex) { BExTrace.WriteLine(ex); }
            }
            // The inherited host Stop runs only after every server has been told to stop.
            Stop();
            BExFileUtilities.Dispose();
            BExTrace.WriteLine("Host was stopped.");
            System.Diagnostics.Trace.WriteLine("");
            System.Diagnostics.Trace.WriteLine("");
            System.Diagnostics.Trace.Flush();
            System.Diagnostics.Trace.Close();
        }


    }
}
