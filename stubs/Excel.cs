// Stand-in for Excel, a host program that can't be had here: CreateObject("Excel.Application")
// makes this class, which only reports what is asked of it.
using System;
using System.Runtime.InteropServices;

namespace Excel
{
    [ProgId("Excel.Application")]
    public class Application
    {
        private bool pVisible;

        public bool Visible
        {
            get { return pVisible; }
            set
            {
                pVisible = value;
                Console.WriteLine(value ? "Excel shown" : "Excel hidden");
            }
        }

        public void Quit()
        {
            Console.WriteLine("Excel quit");
        }
    }
}
