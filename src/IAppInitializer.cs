namespace CalvaTro
{
    /// <summary>
    /// Defines the application's behaviour before and after the framework loads its pages.
    /// </summary>
    public interface IAppInitializer
    {
        /// <summary>
        /// Called before the framework loads its pages.
        /// </summary>
        void PreInitialize();

        /// <summary>
        /// Called after the framework has loaded its pages.
        /// </summary>
        void PostInitialize();
    }
}
