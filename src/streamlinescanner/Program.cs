/*
 * Entry point. It builds the main form and gives it a connector and a scanner aimed at the first
 * argument, or at the broadcast address when there is none. Scanning starts before the form is
 * returned and run.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace StreamlineScanner
{
    public static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(start(args.Length > 0 ? args[0] : IPAddress.Broadcast.ToString()));
        }

        public static Form1 start(string address)
        {
            var form = new Form1();
            form.setSLC(new StreamlineConnect());
            var scan = new StreamlineScan(form, address);
            form.setScanner(scan);
            scan.startscan();
            return form;
        }
    }
}
