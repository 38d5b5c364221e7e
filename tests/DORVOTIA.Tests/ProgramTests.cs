/*
 * Calls the program's private thread-exception handler directly, with a null sender, and expects
 * the full exception text both among the messages and in runtime-error.log in the base directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace DORVOTIA.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void UnhandledErrorIsLoggedBesideTheExeAndShown()
        {
            Ui.Run(() =>
            {
                // A fresh Guid in the message keeps older log lines from satisfying the check.
                var error = new InvalidOperationException("unhandled " + Guid.NewGuid());
                typeof(DORVOTIA.Program).GetMethod("Application_ThreadException", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { null, new ThreadExceptionEventArgs(error) });

                Assert.Contains(error.ToString(), Ui.Messages);
                Assert.Contains(error.ToString(), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime-error.log")));
            });
        }
    }
}
