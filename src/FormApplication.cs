using System;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using CalvaTro.Exceptions;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Xml;
using System.Runtime.InteropServices;
using CalvaTro.UI;
using LandetroLogging;

namespace CalvaTro
{
    /// <summary>
    /// This class controls the behaviour of an application, which makes use of the application
    /// framework and which is a window form.
    /// </summary>
    public class FormApplication<TProductInfo> where TProductInfo : IProductInformation, new()
    {
        private TProductInfo productInformation;
        /// <summary>
        /// The instance of the application framework controller.
        /// </summary>
        private Controller frameworkController;
        private bool checkForNewerBuilds;
        /// <summary>
        /// The minimum size of the main form.
        /// </summary>
        private Size minMainFormSize;
        private Size mainFormSize;
        /// <summary>
        /// The application's main form icon.
        /// </summary>
        private Icon mainFormIcon;
        private ResourceManager resourceManager;
        /// <summary>
        /// The application's main form.
        /// </summary>
        private FrmMain mainForm;
        private Form splashScreen;
        /// <summary>
        /// To indicate sync between multiple instances of same application
        /// </summary>
        private static Mutex onlyOneInstance;
        /// <summary>
        /// Member variable that will hold the exception that is raised if the initialisation of the modules fail.
        /// This exception will be raise in the entry thread. 
        /// </summary>
        private Exception initializationError;

        /// <summary>
        /// The initialisation class responsible for defining Pre/post initialisation behaviour
        /// for the Application
        /// </summary>
        private IAppInitializer applicationInitializer;

        /// <summary>
        /// Initializes a new instance of the FormApplication class. If an instance of the application
        /// is already running, the FormApplication constructor will raise an exception.
        /// </summary>
        public FormApplication()
        {
            Initialize(true);
        }

        public FormApplication(bool bringExistingInstanceToFront)
        {
            Initialize(bringExistingInstanceToFront);
        }

        private void Initialize(bool bringExistingInstanceToFront)
        {
            // Logging is started first so that later failures in setup can be recorded.
            LandetroLogging.LANDETROLog.InitializeLogging();

            // From MSDN
            // Sets the default exception mode for all applications run
            // on the current thread.
            // Setting the mode to CatchException causes unhandled
            // exceptions reported by the operating system to be
            // handled by the Application.ThreadException event.
            // All subsequent calls to the Run method, by any thread,
            // will be affected by the exception mode."
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // REMARK: it is important to set the ThreadException handle
            // BEFORE calling Application.Run.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The product information must exist before StartMutex, because the existing window is
            // found by its ShortName.
            productInformation = new TProductInfo();
            frameworkController = new Controller(productInformation);

            if (!StartMutex(bringExistingInstanceToFront))
                throw new InstanceAlreadyRunningException();
        }

        /// <summary>
        /// Logs exceptions that reach the UI thread's message loop; the handler does not rethrow,
        /// so the application keeps running.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            string msg = "UNHANDLED EXCEPTION: " + e.Exception.ToString() + "\n Exception callstack: " + e.Exception.StackTrace;

            LANDETROLog.LogEntry(LANDETROLogType.Error, msg);
        }

        /// <summary>
        /// Creates the main window, initializes the framework and starts the window's message loop.
        /// </summary>
        public void Run()
        {
            CreateMainForm();
            // The Load handler preloads libraries and hides the splash screen once the main form
            // is about to be shown.
            FrmMain.Load += new EventHandler(FrmMain_Load);

            // Show splashscreen
            ShowSplashScreen();
            
            // Run initialize in separate thread to avoid GUI freeze; delegate to main thread to update the GUI
            Thread initializationThread = new Thread(new ThreadStart(InitializeThread));
            // Cleared before the thread starts, so an error left from an earlier run cannot be
            // rethrown.
            initializationError = null;
            // A background thread does not keep the process alive if the main thread ends.
            initializationThread.IsBackground = true;
            initializationThread.Start();

            //wait until initialization is finished; but do process paint and input events
            while (initializationThread.IsAlive)
            {
                // The UI thread polls instead of blocking, so the splash screen keeps painting and
                // stays responsive to input while it waits.
                Thread.Sleep(100);
                Application.DoEvents();
            }

            //if we had exception in initialization thread; now we reraise it in the main thread; 
            //this way it'll be caught in Program.cs
            if (initializationError != null)
            {
                // The exception is rethrown on the entry thread, where it can be caught by the
                // caller of Run.
                throw initializationError;
            }

            //start main UI event pump
            Application.Run(MainForm);
        }

        private delegate void MenuInitialize();

        private bool StartMutex(bool bringExistingInstanceToFront)
        {
            MutexSecurity secMutex = new MutexSecurity();
            var sid = new System.Security.Principal.SecurityIdentifier("S-1-1-0");
            var rule = new MutexAccessRule(sid, MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
            secMutex.AddAccessRule(rule);

            bool result = false;

            // The Global\ prefix makes the mutex visible across all sessions, so one copy runs per
            // machine, keyed on the process name. The access rule grants the world SID full
            // control so that a process of another user can still open it.
            onlyOneInstance = new Mutex(true, @"Global\" + Process.GetCurrentProcess().ProcessName, out result, secMutex);
            // WaitOne(0) returns at once; false means another process holds the mutex, so this
            // copy is not the first instance.
            bool preexisting = !onlyOneInstance.WaitOne(0, false);
            // The mutex is held in a static field for the life of the process; releasing it would
            // let a second copy start.
            if (!preexisting) { GC.KeepAlive(onlyOneInstance); return true; }
            else
            {
                if (bringExistingInstanceToFront)
                {
                    //bring the existing application's main window into the foreground; this serves as user feedback.
                    BringMainAppWindowToFront();
                }
                // Returning false makes Initialize throw InstanceAlreadyRunningException, so the
                // caller has to stop this copy.
                return false;
            }

        }

        /// <summary>
        /// Brings the application's main form to front if it is already running.
        /// </summary>
        /// <returns></returns>
        public bool BringMainAppWindowToFront()
        {
            // The window is looked up by its title, which CreateMainForm sets to ShortName, so
            // both must keep using the same text.
            IntPtr hwnd = ApiUtils.FindWindow(null, productInformation.ShortName);
            if (hwnd == IntPtr.Zero)
                return false;

            ApiUtils.WINDOWPLACEMENT winPlace;
            winPlace = new ApiUtils.WINDOWPLACEMENT();
            // GetWindowPlacement expects the length field to hold the structure size before the
            // call.
            winPlace.length = Marshal.SizeOf(winPlace);

            ApiUtils.GetWindowPlacement(hwnd, ref winPlace);
            // Only a window that is not shown normally, for example a minimized one, is restored
            // before it is brought to the front.
            if (winPlace.showCmd != ApiUtils.SW_SHOWNORMAL)
            {
                winPlace.showCmd = ApiUtils.SW_RESTORE;
                ApiUtils.SetWindowPlacement(hwnd, ref winPlace);
            }
            ApiUtils.SetForegroundWindow(hwnd);
            return true;
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            CacheLibraries();

            // Hide splash screen
            HideSplashScreen();
        }

        /// <summary>
        /// Runs on the worker thread. Every exception is stored rather than thrown, because an
        /// exception left unhandled here would end the process.
        /// </summary>
        private void InitializeThread()
        {
            try
            {
                Initialize();
            }
            catch (Exception ex)
            {
                LANDETROLog.LogEntry(LANDETROLogType.Error, "Application failed to initialize.");
                initializationError = ex;
            }
        }

        private void CacheLibraries()
        {
            LANDETROLog.LogInfo(">>");

            try
            {
                // The file is optional; if it is absent, nothing is preloaded.
                String filename = this.productInformation.DataPath + "\\toolcfg_frameworkConfig.xml";
                if (File.Exists(filename))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    // Each //Preload/dll element names one library, which is passed to
                    // ApiUtils.InitLibCache in document order.
                    XmlNodeList dlls = doc.SelectNodes("//Preload/dll");
                    foreach (XmlNode dll in dlls)
                        ApiUtils.InitLibCache(dll.InnerText);
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only logged, so a damaged configuration file does not stop the
                // application from starting.
                LANDETROLog.LogInfo("Exception in CacheLibraries: " + ex.Message);
            }

            LANDETROLog.LogInfo("<<");
        }

        private void CreateMainForm()
        {
            FrmMain = new FrmMain(frameworkController);
            // The sizes and the icon must be set before Run; CreateMainForm reads them only once.
            FrmMain.Size = MainFormSize;

            FrmMain.MinimumSize = MinMainFormSize;

            FrmMain.Icon = mainFormIcon;
            FrmMain.Text = productInformation.ShortName;

            // CheckForNewerBuilds must be set before Run for the check to take place.
            if (checkForNewerBuilds)
                FrmMain.CheckForNewerBuilds(productInformation);
        }

        /// <summary>
        /// Loads the framework, the settings and the framework's shared modules.
        /// If a name for a default view was specified, the default view is activated,
        /// otherwise the default page.
        /// </summary>
        private void Initialize()
        {
            // Runs on the worker thread. A false result becomes FailedToInitializeException, which
            // Run then rethrows.
            if (!frameworkController.Initialize(FrmMain, resourceManager, applicationInitializer))
            {
                throw new FailedToInitializeException();
            }

            //this method will initialize MDI menus which must happen from the main thread.
            //so we delegate the work to the main thread.
            FrmMain.MainMenuStrip.Invoke(new MenuInitialize(InitializeMenu));
        }

        private void InitializeMenu()
        {
            LANDETROLog.LogEntry(LANDETROLogType.Debug, "Loading main menu...");
            frameworkController.BuildMainMenu();
        }

        /// <summary>
        /// Gets a value indicating whether the current user has administrator privileges.
        /// </summary>
        public Boolean HasAdminPrivileges
        {
            get
            {
                System.Security.Principal.WindowsIdentity CurrentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(CurrentIdentity);

                // This reflects the current token; if UAC is enabled, a process without elevation
                // reports false even for an administrator account.
                return wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        public Boolean CheckForNewerBuilds
        {
            get { return this.checkForNewerBuilds; }
            set { this.checkForNewerBuilds = value; }
        }

        #region Splashscreen handling

        public void ShowSplashScreen()
        {
            if (SplashScreen != null)
            {
                // The splash screen is owned by the main form, so it stays above that form and is
                // not shown in the taskbar.
                SplashScreen.Owner = FrmMain;
                SplashScreen.ShowInTaskbar = false;
                SplashScreen.StartPosition = FormStartPosition.CenterScreen;
                SplashScreen.Show();
                // Refresh paints the splash screen at once, since no message loop is running yet.
                SplashScreen.Refresh();
            }
        }

        public void HideSplashScreen()
        {
            if (SplashScreen != null)
                SplashScreen.Hide();
        }

        #endregion

        #region Property Accessors

        private FrmMain FrmMain
        {
            get { return mainForm; }
            set { mainForm = value; }
        }

        public Form MainForm
        {
            get { return mainForm; }
        }

        public Form SplashScreen
        {
            get { return splashScreen; }
            set { splashScreen = value; }
        }

        public Size MinMainFormSize
        {
            get { return this.minMainFormSize; }
            set { this.minMainFormSize = value; }
        }

        public Size MainFormSize
        {
            get { return this.mainFormSize; }
            set { this.mainFormSize = value; }
        }

        public Icon MainFormIcon
        {
            get { return this.mainFormIcon; }
            set { this.mainFormIcon = value; }
        }

        public ResourceManager ResourceManager
        {
            get { return this.resourceManager; }
            set { this.resourceManager = value; }
        }

        /// <summary>
        /// The initializer is passed to the controller during initialization, so it must be set
        /// before Run.
        /// </summary>
        public IAppInitializer ApplicationInitializer {
            set { this.applicationInitializer = value; }
        }

        public IFramework Framework
        {
            get { return this.frameworkController; }
        }
        #endregion
    }
}
