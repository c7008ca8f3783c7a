namespace mivanor.Interface
{
    /// <summary>
    /// Shows local notifications; the platform project implements it.
    /// </summary>
    public interface INotificationManager
    {
        void Initialize();

        /// <summary>
        /// data is the push's custom data as "\"key\" : \"value\"" pairs joined by ','.
        /// </summary>
        void ScheduleNotification(string title, string message, string data);
    }
}
