namespace mivanor.Interface
{
    /// <summary>
    /// Saves a picture of the screen and returns its bytes; the platform project implements it.
    /// </summary>
    public interface IScreenshotService
    {
        byte[] Capture();
    }
}
