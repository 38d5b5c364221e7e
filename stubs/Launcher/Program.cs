// Stand-in host for Mono on Linux: runs DORVOTIA.exe's own entry point with DataReceivedPump raising
// SerialPort.DataReceived as Windows would. On Windows, DORVOTIA.exe runs as it is.
using System;
using System.Reflection;

namespace DORVOTIA.Launcher
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            DataReceivedPump.Start();
            Assembly.Load("DORVOTIA").EntryPoint.Invoke(null, null);
        }
    }
}
