/*
 * Tests run the console wrapper as a separate mono process. A throwaway folder serves as its
 * working folder, temp path and Mono registry, and a loopback TcpListener stands in for the
 * gateway that the servers register with. Run writes one server entry, waits for registrations,
 * feeds commands on standard input and returns standard output. Other tests drive BExServerHost
 * in-process or call the service checker directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.sap.bi.et.precalculation;
using Xunit;

namespace BExPrecConsoleWrapper.Tests
{
    public class BExPrecConsoleWrapperTests
    {
        private class BrokenListener : TraceListener
        {
            public ManualResetEvent pBroken = new ManualResetEvent(false);

            public override void Write(string iMessage)
            {
            }

            public override void WriteLine(string iMessage)
            {
                if (iMessage.Contains("The connection to the server 127.0.0.1 was broken"))
                    pBroken.Set();
            }
        }

        /// <summary>
        /// Static, so all tests in the class share one fresh folder; it is not deleted afterwards.
        /// </summary>
        private static string pFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // Runs the exe under mono with one registry entry; pFolder is its working folder, temp
        // path and registry.
        private static string Run(string iValues, TcpListener iGateway, string iInput)
        {
            // Each call rewrites values.xml, so values left by an earlier test never carry over;
            // PROGID is always TESTPROG, the line the gateway check expects.
            string entry = Path.Combine(pFolder, "ClassesRoot", "sap.businessexplorer.analyzer", "bw_precalc", "servers", "test");
            Directory.CreateDirectory(entry);
            File.WriteAllText(Path.Combine(entry, "values.xml"), "<values><value name=\"PROGID\" type=\"string\">TESTPROG</value>" + iValues + "</values>");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(BExServerHost).Assembly.Location + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = pFolder;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = pFolder;
            // With TMPDIR set, the child's temp path is pFolder, so its BExPrecalc folder is
            // pFolder/BExPrecalc.
            info.EnvironmentVariables["TMPDIR"] = pFolder;
            using (Process program = Process.Start(info))
            {
                try
                {
                    // When a gateway is given, five registrations must arrive, each starting with
                    // the line TESTPROG, before any command is sent.
                    for (int i = 0; iGateway != null && i < 5; i++)
                        Assert.Equal("TESTPROG", new StreamReader(iGateway.AcceptTcpClient().GetStream()).ReadLine());
                    program.StandardInput.Write(iInput);
                    program.StandardInput.Flush();
                    // ReadToEnd returns only once the program closes its output, so any command
                    // that does not end the program would block here.
                    string output = program.StandardOutput.ReadToEnd();
                    program.WaitForExit();
                    Assert.Equal(0, program.ExitCode);
                    return output;
                }
                finally
                {
                    // Reached when an assertion or read throws while the child still runs, so it
                    // does not outlive the test.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }

        private static TcpListener StartGateway()
        {
            // Port 0 lets the system pick a free port, which Port then reads back from the bound
            // endpoint.
            TcpListener gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            return gateway;
        }

        private static string Port(TcpListener iGateway)
        {
            return ((IPEndPoint)iGateway.LocalEndpoint).Port.ToString();
        }

        [Fact]
        public void StartShowExcelAndQuit()
        {
            // An empty file in the child's temp folder; the test expects it to be gone after quit.
            string tempFile = Path.Combine(pFolder, "BExPrecalc", "report.xls");
            Directory.CreateDirectory(Path.GetDirectoryName(tempFile));
            File.WriteAllText(tempFile, "");
            TcpListener gateway = StartGateway();
            try
            {
                // GWSERVICE is passed as a bare port number rather than an sapgwNN name.
                string output = Run("<value name=\"GWHOST\" type=\"string\">127.0.0.1</value><value name=\"GWSERVICE\" type=\"string\">" + Port(gateway) + "</value>", gateway, "showexcel\nquit\n");
                Assert.Contains("All Instances initialized. Host started.", output);
                // Five occurrences of "Excel shown" split the output into six pieces.
                Assert.Equal(6, output.Split(new string[] { "Excel shown" }, StringSplitOptions.None).Length);
                Assert.Contains("Host was stopped.", output);
                Assert.False(File.Exists(tempFile));
            }
            finally
            {
                gateway.Stop();
            }
        }

        [Fact]
        public void EntryWithoutGatewayHostLeavesHostUnstarted()
        {
            // With no gateway the registration wait is skipped; the test expects a
            // NullReferenceException in the output, an exit code of 0 and a host that never
            // started.
            string output = Run("<value name=\"GWSERVICE\" type=\"string\">sapgw00</value>", null, "quit\n");
            Assert.Contains("NullReferenceException", output);
            Assert.DoesNotContain("All Instances initialized", output);
        }

        [Fact]
        public void BrokenConnectionIsTraced()
        {
            BrokenListener listener = new BrokenListener();
            Trace.Listeners.Add(listener);
            TcpListener gateway = StartGateway();
            BExServerHost host = new BExServerHost();
            try
            {
                // Runs in this process, so the BrokenListener added above sees the host's trace
                // lines.
                host.AddRFCServerInstance("test", "TESTPROG", "127.0.0.1", Port(gateway));
                host.Start();
                // Closing the accepted connection at once makes the server's read reach end of
                // stream and fail, which the host is expected to trace as a broken connection
                // within 30 seconds.
                gateway.AcceptTcpClient().Close();
                Assert.True(listener.pBroken.WaitOne(30000));
            }
            finally
            {
                // Trace.Listeners is shared by the whole process, so the listener is removed here
                // to keep later tests' traces out of it.
                host.Stop();
                gateway.Stop();
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void ConflictingServiceIsEnded()
        {
            string service = Path.Combine(pFolder, "BExPrecService");
            Directory.CreateDirectory(pFolder);
            // A copy of sleep named BExPrecService is found by GetProcessesByName under that name,
            // and 600 seconds keeps it alive until the checker runs.
            File.Copy("/bin/sleep", service, true);
            Process process = Process.Start(service, "600");
            BExPrecServiceChecker.CheckAndStopServices();
            // HasExited is already true because the checker waits for each process it kills.
            Assert.True(process.HasExited);
        }
    }
}
