/*
 * An RFC server that starts its own Excel instance through late-bound COM when it is constructed,
 * so each server object drives a separate Excel. Excel's Visible property is read and written by
 * reflection, so toggling flips whatever state Excel reports at that moment. Stopping ends the
 * server first and then tells Excel to quit.
 */
using System.Reflection;
using SAP.Connector;
using Microsoft.VisualBasic;
using BExPrecConsoleWrapper;

namespace com.sap.bi.et.precalculation
{
    public class BExPreCalcRFCServerImpl : SAPServer
    {
        private object pExcel;

        public BExPreCalcRFCServerImpl(string[] iArgs, BExServerHost iHost) : base(iArgs, iHost)
        {
            pExcel = Interaction.CreateObject("Excel.Application", "");
        }

        public void ToggleVisibleState()
        {
            bool visible = (bool)pExcel.GetType().InvokeMember("Visible", BindingFlags.GetProperty, null, pExcel, null);
            pExcel.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, pExcel, new object[] { !visible });
        }

        public void DoStop()
        {
            Stop();
            pExcel.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, pExcel, null);
        }
    }
}
