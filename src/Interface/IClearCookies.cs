namespace mivanor.Interface
{
    /// <summary>
    /// Clears the web view cookies; the platform project implements it.
    /// </summary>
    public interface IClearCookies
    {
        void Clear();
    }
}
