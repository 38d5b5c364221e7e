/*
 * Harness for the UI tests. Ui marshals each test body onto one long-lived STA thread with a
 * message loop, records and answers message boxes from a timer, and disposes every form and
 * session after the body. Device runs the Python device script on a pseudo-terminal and collects
 * what it prints. App drives ConnectForm and CreateMainForm as the entry point does. Parallel runs
 * are disabled because tests share that thread, the static message list and the port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DORVOTIA.Communication;
using DORVOTIA.Launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORVOTIA.Tests
{
    /// <summary>Runs test bodies on one UI thread, as Mono's Windows Forms wants, and answers the message boxes they open.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Filled by CloseMessageBoxes and cleared at the start of each Run.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>The answer to yes/no message boxes.</summary>
        public static DialogResult Answer = DialogResult.Yes;

        /// <summary>
        /// Started on the first Run and shared by every later one.
        /// </summary>
        private static readonly Lazy<Control> UiThread = new Lazy<Control>(StartThread);

        public static void Run(Action body)
        {
            ExceptionDispatchInfo failure = null;
            // Invoke blocks until the body ends on the UI thread. Its exception is captured so it
            // can be rethrown on the test thread with its original stack.
            UiThread.Value.Invoke((MethodInvoker)(() =>
            {
                Messages.Clear();
                Answer = DialogResult.Yes;
                // Every test starts in zh-CN with Yes as the answer, whatever the previous test
                // changed.
                LanguageManager.SetLanguage("zh-CN");
                try
                {
                    body();
                }
                catch (Exception exception)
                {
                    failure = ExceptionDispatchInfo.Capture(exception);
                }
                finally
                {
                    // The snapshot is needed because disposing a form removes it from OpenForms
                    // during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        form.Dispose();
                    }

                    // Sessions are disposed only after the forms that use them.
                    App.Sessions.ForEach(session => session.Dispose());
                    App.Sessions.Clear();
                }
            }));
            if (failure != null)
            {
                failure.Throw();
            }
        }

        private static Control StartThread()
        {
            Control marshal = null;
            var ready = new ManualResetEvent(false);
            var thread = new System.Threading.Thread(() =>
            {
                // The control's handle is created on this thread, so Invoke on it runs delegates
                // here.
                marshal = new Control();
                marshal.CreateControl();
                // A Windows Forms timer ticks on this thread's loop, also while a modal message
                // box runs its own loop, and closes boxes every 50 ms.
                var closer = new System.Windows.Forms.Timer { Interval = 50 };
                closer.Tick += (sender, e) => CloseMessageBoxes();
                closer.Start();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return marshal;
        }

        /// <summary>Processes the UI's messages until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int timeoutMs = 8000, [CallerLineNumber] int line = 0)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // On timeout the failure names the caller's line, taken from CallerLineNumber.
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting at line " + line);
                Pump(20);
            }
        }

        public static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            // do-while so messages are processed at least once, even for 0 ms.
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
        }

        public static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField without FlattenHierarchy does not return
            // private fields declared by a base class.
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
            // Calls the protected OnClick through reflection so the Click handlers run without a
            // mouse event.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static void CloseMessageBoxes()
        {
            // Message boxes are found by type name, and their text and buttons are read from the
            // private fields msgbox_text and msgbox_buttons.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToArray())
            {
                Messages.Add(Field<string>(box, "msgbox_text"));
                // Yes/No boxes get Answer and all others OK; setting DialogResult closes the modal
                // box.
                box.DialogResult = Field<MessageBoxButtons>(box, "msgbox_buttons") == MessageBoxButtons.YesNo ? Answer : DialogResult.OK;
            }
        }
    }

    /// <summary>The device stand-in of stubs/device, on its own pseudo-terminal.</summary>
    internal sealed class Device : IDisposable
    {
        /// <summary>
        /// Passed to the script with --link; App selects it uppercased in the port list.
        /// </summary>
        public const string PortName = "/dev/ttyUSB9";
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public Device(string options = "")
        {
            // The script path is quoted so a folder containing spaces still works.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "device", "device.py") + "\" --link " + PortName + " " + options)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) =>
            {
                // OutputDataReceived runs off the UI thread, so lines is guarded by a lock; the
                // null sent at end of output is stored as an empty line.
                lock (lines)
                {
                    lines.Add(e.Data ?? string.Empty);
                }
            };
            process.BeginOutputReadLine();
            // Waits up to 5 s for a line starting "READY", then starts the pump so the program's
            // open ports get DataReceived.
            Assert.True(SpinWait.SpinUntil(() => Lines.Any(line => line.StartsWith("READY")), 5000), "the device stand-in did not start");
            DataReceivedPump.Start();
        }

        public static string Root
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                // Climbs from the test's output folder to the folder that holds DORVOTIA.sln.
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
            // Lines printed as "RX <packet>", with the prefix removed.
            get { return Lines.Where(line => line.StartsWith("RX ")).Select(line => line.Substring(3)).ToArray(); }
        }

        private string[] Lines
        {
            get
            {
                lock (lines)
                {
                    // Copied under the lock so callers enumerate a snapshot while output keeps
                    // arriving.
                    return lines.ToArray();
                }
            }
        }

        public bool HasReceived(string packet)
        {
            return Received.Contains(packet);
        }

        public void Dispose()
        {
            // kill sends SIGTERM to the script, and the code then waits up to 5 s for the process
            // to end.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }

    /// <summary>The program's own connect dialog and main window, joined as Program.Main joins them.</summary>
    internal static class App
    {
        /// <summary>The sessions of the test, disposed after it as Program.Main disposes them.</summary>
        public static readonly List<DeviceSession> Sessions = new List<DeviceSession>();

        /// <summary>Shows ConnectForm on the session, picks the device's port (or none) and clicks Connect.</summary>
        public static ConnectForm ClickConnect(DeviceSession session, bool pickPort = true)
        {
            // Registered before the form is shown, so Ui.Run disposes the session even if the test
            // fails.
            Sessions.Add(session);
            var connectForm = new ConnectForm(session);
            connectForm.Show();
            ComboBox ports = Ui.Field<ComboBox>(connectForm, "cbPort");
            // Waits until the form has filled and enabled its port list.
            Ui.WaitFor(() => ports.Enabled && ports.Items.Count > 0);
            if (pickPort)
            {
                ports.SelectedValue = Device.PortName.ToUpperInvariant();
            }
            else
            {
                // With no port selected, tests can check how Connect behaves without one.
                ports.SelectedIndex = -1;
            }

            Ui.Field<Button>(connectForm, "btnConnect").PerformClick();
            return connectForm;
        }

        /// <summary>The main window of the mode, made by Program.CreateMainForm, shown.</summary>
        public static Form Open(int mode, DeviceSession session)
        {
            // CreateMainForm is private and static, so it is called through reflection. It may
            // return a form that is already disposed, which is then not shown.
            var form = (Form)typeof(DORVOTIA.Program).GetMethod("CreateMainForm", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { mode, session });
            if (!form.IsDisposed)
            {
                form.Show();
            }

            return form;
        }

        /// <summary>Connects through ConnectForm and opens the main window of the mode it picked.</summary>
        public static Form ConnectAndOpen(out DeviceSession session)
        {
            session = new DeviceSession();
            int mode;
            // The connect dialog is disposed once it reports OK and its chosen mode has been read.
            using (ConnectForm connectForm = ClickConnect(session))
            {
                Ui.WaitFor(() => connectForm.DialogResult == DialogResult.OK);
                mode = connectForm.SelectedMode;
            }

            Form form = Open(mode, session);
            // Gives the new main window 300 ms of message processing before the test goes on.
            Ui.Pump(300);
            return form;
        }
    }
}
