using System;

namespace CalvaTro
{
    /// <summary>
    /// Describes the product that runs on the application framework.
    /// </summary>
    public interface IProductInformation
    {
        /// <summary>
        /// The product's short name; it is the main window's title.
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// The folder of the product's files, which holds toolcfg_frameworkConfig.xml.
        /// </summary>
        string DataPath { get; }

        /// <summary>
        /// The folder where the product's builds are published, one folder a build, named by its version.
        /// </summary>
        string BuildsPath { get; }

        /// <summary>
        /// The version of the running product.
        /// </summary>
        Version Version { get; }
    }
}
