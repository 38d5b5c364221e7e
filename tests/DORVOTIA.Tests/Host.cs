using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DORVOTIA.Communication;
using DORVOTIA.Launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORVOTIA.Tests
{
    /// <summary>Runs test bodies on a UI thread of their own and answers the message boxes they open.</summary>
    internal static class Ui
    {
        public static readonly List<string> Messages = new List<string>();

        /// <summary>The answer to yes/no message boxes.</summary>
        public static DialogResult Answer = DialogResult.Yes;

        public static void Run(Action body)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                Messages.Clear();
                Answer = DialogResult.Yes;
                using (var closer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    closer.Tick += (sender, e) => CloseMessageBoxes();
                    closer.Start();
                    try
                    {
                        body();
                    }
                    catch (Exception exception)
                    {
                        failure = exception;
                    }
                    finally
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            form.Dispose();
                        }
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new TargetInvocationException(failure.Message, failure);
            }
        }

        /// <summary>Processes the UI's messages until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int timeoutMs = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting");
                Pump(20);
            }
        }

        public static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }

            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Clicks a control of the form, as the user would.</summary>
        public static void Click(object owner, string controlName)
        {
            Control control = Field<Control>(owner, controlName);
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static void CloseMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToArray())
            {
                Messages.Add(Field<string>(box, "msgbox_text"));
                box.DialogResult = Field<MessageBoxButtons>(box, "msgbox_buttons") == MessageBoxButtons.YesNo ? Answer : DialogResult.OK;
            }
        }
    }

    /// <summary>The device stand-in of stubs/device, on its own pseudo-terminal.</summary>
    internal sealed class Device : IDisposable
    {
        public const string PortName = "/dev/ttyUSB9";
        private readonly Process process;
        private readonly List<string> received = new List<string>();

        public Device(string options = "")
        {
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "device", "device.py") + "\" --link " + PortName + " " + options)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) =>
            {
                lock (received)
                {
                    received.Add(e.Data ?? string.Empty);
                }
            };
            process.BeginOutputReadLine();
            Ui.WaitFor(() => Received.Any(line => line.StartsWith("READY")));
            DataReceivedPump.Start();
        }

        public static string Root
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "DORVOTIA.sln")))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                return folder;
            }
        }

        /// <summary>The packets the device received, as it printed them.</summary>
        public string[] Received
        {
            get
            {
                lock (received)
                {
                    return received.Where(line => line.StartsWith("RX ")).Select(line => line.Substring(3)).Concat(received.Where(line => line.StartsWith("READY"))).ToArray();
                }
            }
        }

        public bool HasReceived(string packet)
        {
            return Received.Contains(packet);
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }

    /// <summary>The program's own connect dialog and main window, joined as Program.Main joins them.</summary>
    internal static class App
    {
        /// <summary>Connects a new session through ConnectForm; the session and the mode it picked.</summary>
        public static DeviceSession Connect(out int mode)
        {
            var session = new DeviceSession();
            using (var connectForm = new ConnectForm(session))
            {
                connectForm.Show();
                ComboBox ports = Ui.Field<ComboBox>(connectForm, "cbPort");
                Ui.WaitFor(() => ports.Enabled && ports.Items.Count > 0);
                ports.SelectedValue = Device.PortName.ToUpperInvariant();
                Ui.Field<Button>(connectForm, "btnConnect").PerformClick();
                Ui.WaitFor(() => connectForm.DialogResult == DialogResult.OK);
                mode = connectForm.SelectedMode;
            }

            return session;
        }

        /// <summary>The main window of the mode, made by Program.CreateMainForm, shown.</summary>
        public static Form Open(int mode, DeviceSession session)
        {
            var form = (Form)typeof(DORVOTIA.Program).GetMethod("CreateMainForm", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { mode, session });
            if (!form.IsDisposed)
            {
                form.Show();
            }

            return form;
        }

        public static Form ConnectAndOpen(out DeviceSession session)
        {
            int mode;
            session = Connect(out mode);
            Form form = Open(mode, session);
            Ui.Pump(300);
            return form;
        }
    }
}
