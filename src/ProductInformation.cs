using System;
using System.IO;
using System.Windows.Forms;

namespace CalvaTro
{
    /// <summary>
    /// The program's own product information.
    /// </summary>
    public class ProductInformation : IProductInformation
    {
        public string ShortName
        {
            get { return "CalvaTro"; }
        }

        /// <summary>
        /// The folder of the program, where its files ship beside the exe.
        /// </summary>
        public string DataPath
        {
            get { return Application.StartupPath; }
        }

        /// <summary>
        /// The builds folder beside the program's files.
        /// </summary>
        public string BuildsPath
        {
            get { return Path.Combine(DataPath, "Builds"); }
        }

        public Version Version
        {
            get { return typeof(ProductInformation).Assembly.GetName().Version; }
        }
    }
}
