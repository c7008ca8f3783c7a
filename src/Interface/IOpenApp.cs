namespace mivanor.Interface
{
    /// <summary>
    /// Opens another installed app by its package name; the platform project implements it.
    /// </summary>
    public interface IOpenApp
    {
        void OpenExternalApp(string packageName);
    }
}
