// Stand-in for the connector's server classes, outside code that can't be had here: each server
// registers its program ID at the gateway as one line over TCP and stays connected until the
// gateway closes it or the server is stopped. A service sapgwNN is port 33NN. No RFC handling.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SAP.Connector
{
    public enum ActionOnServerException
    {
        Retry
    }

    public class SAPServerHost
    {
        internal ArrayList pServers = new ArrayList();

        public void Start()
        {
            foreach (SAPServer server in pServers)
                server.Start();
        }

        public void Stop()
        {
            foreach (SAPServer server in pServers)
                server.Stop();
        }

        public virtual ActionOnServerException OnServerException(SAPServer iServer, Exception iException)
        {
            return ActionOnServerException.Retry;
        }
    }

    public class SAPServer
    {
        private SAPServerHost pHost;
        private string pProgramId;
        private string pGatewayHost;
        private string pGatewayService;
        private TcpClient pClient;
        private volatile bool pStopped;

        public SAPServer(string[] iArgs, SAPServerHost iHost)
        {
            foreach (string arg in iArgs)
            {
                if (arg.StartsWith("-a"))
                    pProgramId = arg.Substring(2);
                else if (arg.StartsWith("-g"))
                    pGatewayHost = arg.Substring(2);
                else if (arg.StartsWith("-x"))
                    pGatewayService = arg.Substring(2);
            }
            pHost = iHost;
            iHost.pServers.Add(this);
        }

        public string SAPGatewayHost
        {
            get { return pGatewayHost; }
        }

        public void Start()
        {
            pStopped = false;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            pStopped = true;
            if (pClient != null)
                pClient.Close();
        }

        private int GatewayPort()
        {
            if (pGatewayService.StartsWith("sapgw"))
                return 3300 + Int32.Parse(pGatewayService.Substring(5));
            return Int32.Parse(pGatewayService);
        }

        private void Run()
        {
            while (true)
            {
                try
                {
                    pClient = new TcpClient(pGatewayHost, GatewayPort());
                    NetworkStream stream = pClient.GetStream();
                    StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine(pProgramId);
                    writer.Flush();
                    while (stream.ReadByte() >= 0)
                    {
                    }
                    throw new IOException("The gateway closed the connection.");
                }
                catch (Exception exception)
                {
                    if (pStopped || pHost.OnServerException(this, exception) != ActionOnServerException.Retry)
                        return;
                    pStopped = false;
                }
            }
        }
    }
}
