using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using CalvaTro.Data;
using CalvaTro.UI;
using LandetroLogging;

namespace CalvaTro
{
    /// <summary>
    /// Controls the application framework: it loads the pages that the framework config lists and
    /// puts them into the main menu.
    /// </summary>
    public class Controller : IFramework
    {
        private IProductInformation productInformation;
        private FrmMain mainForm;
        private List<BasicPageData> pages = new List<BasicPageData>();
        /// <summary>
        /// The page that the framework config names as the default; null when it names none.
        /// </summary>
        private string defaultPageID;
        private ToolStripMenuItem activePageItem;

        public Controller(IProductInformation productInformation)
        {
            this.productInformation = productInformation;
        }

        /// <summary>
        /// Loads the pages that the framework config lists, between the initializer's hooks.
        /// </summary>
        /// <returns>false when the config can't be read or a hook fails; the reason is logged.</returns>
        public bool Initialize(FrmMain mainForm, ResourceManager resourceManager, IAppInitializer applicationInitializer)
        {
            this.mainForm = mainForm;
            try
            {
                if (applicationInitializer != null)
                    applicationInitializer.PreInitialize();
                LoadPages(resourceManager);
                if (applicationInitializer != null)
                    applicationInitializer.PostInitialize();
                return true;
            }
            catch (Exception ex)
            {
                LANDETROLog.LogEntry(LANDETROLogType.Error, "Framework initialization failed: " + ex.ToString());
                return false;
            }
        }

        private void LoadPages(ResourceManager resourceManager)
        {
            // The file is optional; if it is absent, there are no pages.
            String filename = productInformation.DataPath + "\\toolcfg_frameworkConfig.xml";
            if (!File.Exists(filename))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            foreach (XmlElement page in doc.SelectNodes("//Pages/Page"))
            {
                BasicPageData pageData = new BasicPageData();
                pageData.ID = page.GetAttribute("ID");
                pageData.ParentID = page.GetAttribute("ParentID");
                pageData.Caption = page.GetAttribute("Caption");
                // The icon is a resource that the application's ResourceManager resolves.
                if (resourceManager != null)
                    pageData.Icon = resourceManager.GetObject(page.GetAttribute("Icon")) as Icon;
                pages.Add(pageData);
            }
            XmlNode defaultPage = doc.SelectSingleNode("//Pages/@Default");
            if (defaultPage != null)
                defaultPageID = defaultPage.Value;
        }

        /// <summary>
        /// Puts each page into the main menu, under its parent's item, and activates the default page.
        /// </summary>
        public void BuildMainMenu()
        {
            Dictionary<string, ToolStripMenuItem> items = new Dictionary<string, ToolStripMenuItem>();
            foreach (BasicPageData page in pages)
                items.Add(page.ID, new ToolStripMenuItem(page.Caption, page.Icon == null ? null : page.Icon.ToBitmap(), ActivatePage));

            foreach (BasicPageData page in pages)
            {
                if (String.IsNullOrEmpty(page.ParentID))
                    mainForm.MainMenuStrip.Items.Add(items[page.ID]);
                else
                    items[page.ParentID].DropDownItems.Add(items[page.ID]);
            }

            // If the config names a default page, it is activated, otherwise the first page.
            if (pages.Count > 0)
                ActivatePage(items[defaultPageID ?? pages[0].ID], EventArgs.Empty);
        }

        /// <summary>
        /// Activates the page of the menu item that was chosen; only the active page's item is checked.
        /// An item that holds other pages only opens its submenu.
        /// </summary>
        private void ActivatePage(object sender, EventArgs e)
        {
            ToolStripMenuItem pageItem = (ToolStripMenuItem)sender;
            if (pageItem.HasDropDownItems)
                return;
            if (activePageItem != null)
                activePageItem.Checked = false;
            activePageItem = pageItem;
            activePageItem.Checked = true;
        }
    }
}
