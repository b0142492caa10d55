namespace DorneNor.Shared
{
    /// <summary>
    /// Schedules and cancels the phone's local notifications (Android implementation, registered
    /// by MainActivity).
    /// </summary>
    public interface ILocalNotifier
    {
        void Notify(LocalNotification notification);

        void Cancel(int id);
    }
}
