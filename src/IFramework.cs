namespace CalvaTro
{
    /// <summary>
    /// The application framework, as the application sees it.
    /// </summary>
    public interface IFramework
    {
    }
}
