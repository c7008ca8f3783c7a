namespace mivanor.Interface
{
    /// <summary>
    /// Reads the device's IMEI; the platform project implements it.
    /// </summary>
    public interface IServiceImei
    {
        string GetImei();
    }
}
