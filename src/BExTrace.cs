/*
 * Sends trace output both to the console and to BExPrecalc.log in the current working folder, with
 * each line prefixed by the local time. Init must run before writing, and each extra call adds
 * another pair of listeners, so every line then appears more than once.
 */
using System;
using System.Diagnostics;

namespace com.sap.bi.et.precalculation
{
    public class BExTrace
    {
        private const string cLogFile = "BExPrecalc.log";

        public static void Init()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            Trace.Listeners.Add(new TextWriterTraceListener(cLogFile));
        }

        public static void WriteLine(string iMessage)
        {
            Trace.WriteLine(DateTime.Now + " " + iMessage);
        }

        public static void WriteLine(Exception iException)
        {
            WriteLine(iException.ToString());
        }
    }
}
