using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace CalvaTro.Tests
{
    public class TestProduct : IProductInformation
    {
        public static string Folder, ShortName;

        string IProductInformation.ShortName { get { return ShortName; } }
        public string DataPath { get { return Folder; } }
        public string BuildsPath { get { return Path.Combine(Folder, "Builds"); } }
        public Version Version { get { return new Version(2, 0, 0, 0); } }
    }

    /// <summary>
    /// Runs a FormApplication as Program does, on one thread that serves all the tests, so that the
    /// instance mutex stays with that thread.
    /// </summary>
    public class RunningApplication : IDisposable
    {
        private static readonly BlockingCollection<Action> uiThreadWork = new BlockingCollection<Action>();
        public FormApplication<TestProduct> Application;
        public Exception Error;
        private readonly ManualResetEvent ended = new ManualResetEvent(false);

        static RunningApplication()
        {
            new Thread(() => { foreach (Action action in uiThreadWork.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Makes the application, sets it up and runs it; returns once its main window is shown or Run has ended.
        /// </summary>
        public RunningApplication(Action<FormApplication<TestProduct>> setUp)
        {
            uiThreadWork.Add(() =>
            {
                try
                {
                    Application = new FormApplication<TestProduct>();
                    if (setUp != null)
                        setUp(Application);
                    Application.Run();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
                ended.Set();
            });
            // Run initialises for 100 ms at least before it shows the main window.
            SpinWait.SpinUntil(() => ended.WaitOne(0) || (Application != null && Application.MainForm != null));
            ManualResetEvent shown = new ManualResetEvent(false);
            if (Application != null && Application.MainForm != null)
                Application.MainForm.Shown += (sender, e) => shown.Set();
            WaitHandle.WaitAny(new WaitHandle[] { shown, ended }, 30000);
        }

        public T OnUiThread<T>(Func<Form, T> function)
        {
            return (T)Application.MainForm.Invoke(function, Application.MainForm);
        }

        public void Dispose()
        {
            if (!ended.WaitOne(0))
                Application.MainForm.Invoke(new Action(Application.MainForm.Close));
            ended.WaitOne();
        }

        // The log is read while the program goes on writing it.
        public static string Log()
        {
            string logFile = Path.Combine(Path.GetTempPath(), System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".log");
            using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
