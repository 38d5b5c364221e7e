/*
 * Runs the desktop application as a repeating connect-then-work cycle. It first makes assemblies
 * load from a "dll" folder beside the executable, then loads language strings and routes unhandled
 * exceptions to a log file and an error box. Each pass of the loop opens a new DeviceSession,
 * shows ConnectForm for it, and runs the main form picked by the chosen mode with that same
 * session. When the main form closes, the session is disposed and the connect dialog appears
 * again. Cancelling the connect dialog ends the program.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DORVOTIA.Communication;

namespace DORVOTIA
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // 先注册程序集解析事件，确保后续 Form1 或任何依赖 SunnyUI 的类型被首次访问前，
            // 程序已经知道去 EXE 同级的 dll 目录加载 SunnyUI.dll
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // AssemblyName reduces a full display name such as "X, Version=...,
                // Culture=neutral" to its simple name, so the lookup becomes "dll\X.dll";
                // returning null lets the normal load failure happen.
                string assemblyName = new AssemblyName(args.Name).Name + ".dll";
                string dllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dll", assemblyName);
                return File.Exists(dllPath) ? Assembly.LoadFrom(dllPath) : null;
            };

            // Done before any window is shown, because the message boxes below read their text
            // through LanguageManager.GetString.
            LanguageManager.Initialize();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException sends UI-thread exceptions to ThreadException so the message loop
            // keeps running; exceptions on other threads reach AppDomain.UnhandledException, where
            // the process still terminates after the handler returns.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Control.CheckForIllegalCrossThreadCalls = true;
            while (true)
            {
                using (var session = new DeviceSession())
                {
                    int selectedMode;
                    using (var connectForm = new ConnectForm(session))
                    {
                        // Breaking here leaves both using blocks, which disposes the dialog and
                        // the session before Main returns.
                        if (connectForm.ShowDialog() != DialogResult.OK)
                        {
                            break;
                        }

                        selectedMode = connectForm.SelectedMode;
                    }

                    using (Form formMain = CreateMainForm(selectedMode, session))
                    {
                        // Application.Run throws on a disposed form, so a main form that has
                        // already disposed itself is skipped, and the loop goes back to the
                        // connect dialog.
                        if (!formMain.IsDisposed) Application.Run(formMain);
                    }
                }
            }
        }

        /// <summary>
        /// Mode 1 builds Form1 and mode 2 builds MainSunnyForm. Any other value, for example 3,
        /// shows a notice with that number and then falls back to Form1.
        /// </summary>
        private static Form CreateMainForm(int mode, DeviceSession session)
        {
            switch (mode)
            {
                case 1:
                    return new Form1(session);
                case 2:
                    return new MainSunnyForm(session);
                default:
                    MessageBox.Show(
                        string.Format(CultureInfo.CurrentCulture, LanguageManager.GetString("Message_UnsupportedMode"), mode),
                        LanguageManager.GetString("Message_Notice"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return new Form1(session);
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowRuntimeException(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowRuntimeException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Null comes from a non-Exception ExceptionObject. Each entry is appended as a timestamp
        /// line, the full exception text and a blank line. A failed write is ignored so the message
        /// box still appears.
        /// </summary>
        private static void ShowRuntimeException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            string message = exception.ToString();
            try
            {
                File.AppendAllText(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime-error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + message + Environment.NewLine + Environment.NewLine);
            }
            catch
            {
            }

            MessageBox.Show(
                message,
                LanguageManager.GetString("Message_Error"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
