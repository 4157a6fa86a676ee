/*
 * Runs FormApplication<TestProduct> end to end through RunningApplication and checks its main
 * window, menu, status bar, log and process state. The constructor gives each test a fresh folder
 * as the product's data path and points the static ConfigFile at toolcfg_frameworkConfig.xml
 * inside it, so a test writes that file before it starts the application. Queries on the window go
 * through OnUiThread, and log checks read the log file with RunningApplication.Log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalvaTro.Exceptions;
using Xunit;

namespace CalvaTro.Tests
{
    public class FormApplicationTests
    {
        /// <summary>
        /// Static, so the nested ConfigWritingInitializer can reach the path that the constructor
        /// sets for the current test.
        /// </summary>
        private static string ConfigFile;

        public FormApplicationTests()
        {
            // The new GUID folder means each test starts with no config file and no Builds folder.
            TestProduct.Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CalvaTro.Tests", Guid.NewGuid().ToString())).FullName;
            TestProduct.ShortName = "CalvaTro test";
            ConfigFile = Path.Combine(TestProduct.Folder, "toolcfg_frameworkConfig.xml");
        }

        /// <summary>
        /// Each item's text, '*' when checked, '+' when it has an image, and its submenu in brackets.
        /// </summary>
        private static string Describe(ToolStripItemCollection items)
        {
            return string.Join(",", items.Cast<ToolStripMenuItem>().Select(item => item.Text + (item.Checked ? "*" : "")
                + (item.Image != null ? "+" : "") + (item.HasDropDownItems ? "[" + Describe(item.DropDownItems) + "]" : "")));
        }

        private class IconResources : ResourceManager
        {
            public override object GetObject(string name)
            {
                // Only "PageIcon" resolves to an icon, so a page whose Icon names anything else
                // gets no image.
                return name == "PageIcon" ? SystemIcons.Information : null;
            }
        }

        [Fact]
        public void RunShowsTheMainWindowWithThePagesNestedAndTheDefaultPageChecked()
        {
            // Default names the child page "daily", and "Reports" asks for an icon that
            // IconResources does not resolve.
            File.WriteAllText(ConfigFile, @"<Framework><Pages Default=""daily""><Page ID=""start"" Caption=""Start"" Icon=""PageIcon""/>
                <Page ID=""reports"" Caption=""Reports"" Icon=""NoSuchIcon""/><Page ID=""daily"" ParentID=""reports"" Caption=""Daily""/>
                <Page ID=""monthly"" ParentID=""reports"" Caption=""Monthly""/></Pages></Framework>");
            Form splashScreen = new Form();
            using (RunningApplication running = new RunningApplication(application =>
            {
                application.MainFormSize = new Size(640, 480);
                application.ResourceManager = new IconResources();
                application.SplashScreen = splashScreen;
            }))
            {
                Assert.Equal("CalvaTro test 640", running.OnUiThread(form => form.Text + " " + form.Width));
                Assert.False(running.OnUiThread(form => splashScreen.Visible));
                // Start has an image ('+'), Reports has none and holds Daily and Monthly, and
                // Daily is checked as the default page.
                Assert.Equal("Start+,Reports[Daily*,Monthly]", running.OnUiThread(form => Describe(form.MainMenuStrip.Items)));

                // Choosing a page activates it; choosing an item that holds pages only opens it.
                Assert.Equal("Start+,Reports[Daily,Monthly*]", running.OnUiThread(form =>
                {
                    ToolStripMenuItem reports = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
                    // Clicking Monthly checks it and unchecks Daily; clicking Reports then changes
                    // nothing, because ActivatePage returns early for an item with drop-down
                    // items.
                    reports.DropDownItems[1].PerformClick();
                    reports.PerformClick();
                    return Describe(form.MainMenuStrip.Items);
                }));
            }
        }

        [Fact]
        public void WithoutAConfigOrABuildsFolderTheWindowRunsWithAnEmptyMenuAndNoStatusBar()
        {
            // Expects "0": an empty menu description followed by a count of zero status strips.
            using (RunningApplication running = new RunningApplication(application => application.CheckForNewerBuilds = true))
                Assert.Equal("0", running.OnUiThread(form => Describe(form.MainMenuStrip.Items) + form.Controls.OfType<StatusStrip>().Count()));
        }

        [Fact]
        public void AnUnreadableConfigIsLoggedAndMakesRunThrow()
        {
            // The unclosed element makes XmlDocument.Load throw an XmlException, which
            // Controller.Initialize logs before it returns false.
            File.WriteAllText(ConfigFile, "<Framework><Pages>");

            // The application runs inside RunningApplication's catch, so the exception from Run is
            // found in Error rather than thrown here.
            Assert.IsType<FailedToInitializeException>(new RunningApplication(null).Error);
            Assert.Contains("Framework initialization failed: System.Xml.XmlException", RunningApplication.Log());
            Assert.Contains("Application failed to initialize.", RunningApplication.Log());
        }

        private class ConfigWritingInitializer : IAppInitializer
        {
            public bool Throw;

            public void PreInitialize()
            {
                if (Throw)
                    throw new InvalidOperationException();
                // PreInitialize runs before LoadPages reads the file, so these two top-level pages
                // are loaded; without a Default attribute, the first page, "A", is checked.
                File.WriteAllText(ConfigFile, @"<Framework><Pages><Page ID=""a"" Caption=""A""/><Page ID=""b"" Caption=""B""/></Pages></Framework>");
            }

            public void PostInitialize()
            {
                // Deleting the file after loading leaves the pages that were already read in
                // place.
                File.Delete(ConfigFile);
            }
        }

        [Fact]
        public void TheInitializersHooksRunBeforeAndAfterLoadingAndAThrowingHookFailsRun()
        {
            // The pages that the first hook writes are loaded, and deleting them in the second is too late.
            // With no default page named, the first is the default.
            using (RunningApplication running = new RunningApplication(application => application.ApplicationInitializer = new ConfigWritingInitializer()))
                Assert.Equal("A*,B", running.OnUiThread(form => Describe(form.MainMenuStrip.Items)));

            // A hook that throws makes Initialize return false, so Run ends with
            // FailedToInitializeException.
            RunningApplication failing = new RunningApplication(application => application.ApplicationInitializer = new ConfigWritingInitializer { Throw = true });
            Assert.IsType<FailedToInitializeException>(failing.Error);
        }

        [Fact]
        public void AnExceptionOnTheUiThreadIsLoggedWithItsStackAndTheWindowStaysOpen()
        {
            string marker = Guid.NewGuid().ToString();
            using (RunningApplication running = new RunningApplication(application => application.MainFormSize = new Size(640, 480)))
            {
                running.OnUiThread(form =>
                {
                    // Changing the width raises Resize, whose handler throws on the UI thread.
                    form.Resize += (sender, e) => { throw new InvalidOperationException(marker); };
                    return form.Width += 10;
                });

                // Polls the log for up to 10000 ms; the stack trace also names this test method,
                // because the throwing handler is written in it.
                Assert.True(SpinWait.SpinUntil(() => RunningApplication.Log().Contains("UNHANDLED EXCEPTION: System.InvalidOperationException: " + marker), 10000));
                Assert.Contains(nameof(AnExceptionOnTheUiThreadIsLoggedWithItsStackAndTheWindowStaysOpen), RunningApplication.Log());
                Assert.True(running.OnUiThread(form => form.Visible));
            }
        }

        [Fact]
        public void ASecondInstanceIsRefusedAndTheRunningWindowIsBroughtToFront()
        {
            using (RunningApplication running = new RunningApplication(null))
            {
                // Constructed on a thread-pool thread, while the shared UI thread still holds the
                // instance mutex for the running application.
                Assert.Throws<InstanceAlreadyRunningException>(() => Task.Run(() => new FormApplication<TestProduct>()).GetAwaiter().GetResult());
                Assert.True(running.Application.BringMainAppWindowToFront());
                // The test expects the running window to be found by its title, so a ShortName
                // that no window has makes the lookup fail.
                TestProduct.ShortName = "No window has this title";
                Assert.False(running.Application.BringMainAppWindowToFront());
            }
        }

        [Theory]
        [InlineData("1.0.0.0 2.1.0.0 2.0.5.0 notes", "A newer build is available: 2.1.0.0")]
        [InlineData("1.0.0.0 2.0.0.0 notes", null)]
        public void ANewerBuildInTheBuildsFolderIsNamed(string builds, string status)
        {
            foreach (string build in builds.Split(' '))
                Directory.CreateDirectory(Path.Combine(TestProduct.Folder, "Builds", build));

            using (RunningApplication running = new RunningApplication(application => application.CheckForNewerBuilds = true))
                Assert.Equal(status, running.OnUiThread(form => form.Controls.OfType<StatusStrip>().Select(bar => bar.Items[0].Text).FirstOrDefault()));
        }

        [Fact]
        public void TheConfiguredLibrariesArePreloadedAndOneThatCantBeIsLogged()
        {
            string missing = "lib" + Guid.NewGuid() + ".so";
            // The second entry is a library name that no file has, built from a new GUID.
            File.WriteAllText(ConfigFile, "<Framework><Preload><dll>libsqlite3.so.0</dll><dll>" + missing + "</dll></Preload></Framework>");
            // /proc/self/maps lists the files mapped into this process, so a library must be
            // absent before the run for its later presence to count.
            Assert.DoesNotContain("libsqlite3", File.ReadAllText("/proc/self/maps"));

            using (RunningApplication running = new RunningApplication(null))
            {
                Assert.True(running.OnUiThread(form => form.Visible));
                Assert.Contains("libsqlite3", File.ReadAllText("/proc/self/maps"));
                // The log line is named by its calling method, and its text matches the
                // DllNotFoundException message from InitLibCache.
                Assert.Contains("CacheLibraries: Exception in CacheLibraries: Could not load " + missing, RunningApplication.Log());
            }
        }
    }
}
