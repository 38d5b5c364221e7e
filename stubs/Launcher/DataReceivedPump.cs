// Stand-in for Windows' SerialPort.DataReceived, which Mono never raises on Linux. Windows raises it
// when bytes arrive; this does the same, on a background thread, for each open SerialPort that the
// program's open forms hold (directly, or through their DeviceSession), by calling Mono's own internal
// SerialPort.OnDataReceived. Nothing of this is part of DORVOTIA.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DORVOTIA.Launcher
{
    public static class DataReceivedPump
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod(
            "OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);

        private static readonly object CharsArrived = Activator.CreateInstance(
            typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);

        private static Thread thread;

        /// <summary>Starts the background thread once.</summary>
        public static void Start()
        {
            if (thread != null)
            {
                return;
            }

            thread = new Thread(Run) { IsBackground = true, Name = "DataReceivedPump" };
            thread.Start();
        }

        private static void Run()
        {
            while (true)
            {
                foreach (SerialPort port in FindPorts())
                {
                    try
                    {
                        // BytesToRead above 0 is enough; ReceivedBytesThreshold is ignored, where
                        // Windows waits until BytesToRead reaches it.
                        if (port.IsOpen && port.BytesToRead > 0)
                        {
                            // Always reports SerialData.Chars; Windows reports SerialData.Eof when
                            // the end-of-file character arrives.
                            OnDataReceived.Invoke(port, new[] { CharsArrived });
                        }
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("DataReceivedPump: " + exception.GetBaseException().Message);
                    }
                }

                Thread.Sleep(20);
            }
        }

        private static IEnumerable<SerialPort> FindPorts()
        {
            var ports = new List<SerialPort>();
            try
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    foreach (object value in FieldValues(form, typeof(Form)))
                    {
                        IEnumerable<object> held = value.GetType().FullName == "DORVOTIA.Communication.DeviceSession"
                            ? FieldValues(value, typeof(object))
                            : new[] { value };
                        ports.AddRange(held.OfType<SerialPort>());
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The forms changed while they were read; the next round reads them again.
            }

            return ports.Distinct();
        }

        // The values of the instance fields that owner's type and its bases below stopType declare.
        private static IEnumerable<object> FieldValues(object owner, Type stopType)
        {
            var values = new List<object>();
            for (Type type = owner.GetType(); type != null && type != stopType; type = type.BaseType)
            {
                values.AddRange(type.GetFields(InstanceFields).Select(field => field.GetValue(owner)).Where(value => value != null));
            }

            return values;
        }
    }
}
