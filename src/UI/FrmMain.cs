using System;
using System.IO;
using System.Windows.Forms;

namespace CalvaTro.UI
{
    /// <summary>
    /// The application's main window; its menu holds the framework's pages.
    /// </summary>
    public class FrmMain : Form
    {
        /// <param name="controller">The framework controller, which builds the main menu.</param>
        public FrmMain(Controller controller)
        {
            MainMenuStrip = new MenuStrip();
            Controls.Add(MainMenuStrip);
            // The framework builds the menu from its worker thread through MainMenuStrip.Invoke, which
            // needs the menu's window handle before the form is shown.
            IntPtr menuHandle = MainMenuStrip.Handle;
        }

        /// <summary>
        /// Looks in the folder where the product's builds are published for a build newer than the
        /// product's own version; when there is one, a status bar names it.
        /// </summary>
        public void CheckForNewerBuilds(IProductInformation productInformation)
        {
            if (!Directory.Exists(productInformation.BuildsPath))
                return;

            Version newestBuild = productInformation.Version;
            foreach (string buildFolder in Directory.GetDirectories(productInformation.BuildsPath))
            {
                Version build;
                // A build is a folder named by its version; other folders are no builds.
                if (Version.TryParse(Path.GetFileName(buildFolder), out build) && build > newestBuild)
                    newestBuild = build;
            }

            if (newestBuild != productInformation.Version)
            {
                StatusStrip statusStrip = new StatusStrip();
                statusStrip.Items.Add("A newer build is available: " + newestBuild);
                Controls.Add(statusStrip);
            }
        }
    }
}
