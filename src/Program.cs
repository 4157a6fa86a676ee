using System;
using System.Drawing;
using System.Windows.Forms;
using CalvaTro.Exceptions;
using LandetroLogging;

namespace CalvaTro
{
    static class Program
    {
        /// <summary>
        /// The program's entry point: it starts the application and tells the user when it fails.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                FormApplication<ProductInformation> application = new FormApplication<ProductInformation>();
                application.MainFormSize = new Size(800, 600);
                application.MinMainFormSize = new Size(400, 300);
                application.MainFormIcon = SystemIcons.Application;
                application.SplashScreen = new Form();
                application.SplashScreen.Controls.Add(new Label { Text = "Starting...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
                application.CheckForNewerBuilds = true;
                application.Run();
            }
            catch (InstanceAlreadyRunningException)
            {
                // The copy already running was brought to front; this one just ends.
            }
            catch (Exception ex)
            {
                LANDETROLog.LogEntry(LANDETROLogType.Error, "The application stopped: " + ex.ToString());
                MessageBox.Show(ex.Message, "CalvaTro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
