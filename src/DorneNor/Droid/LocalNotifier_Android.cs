// Plain stand-in: hands each notification on to the Plugin.LocalNotifications stand-in (the phone's log).
using DorneNor.Shared;
using Plugin.LocalNotifications;

namespace DorneNor.Droid
{
    public class LocalNotifier_Android : ILocalNotifier
    {
        public void Notify(LocalNotification notification)
        {
            CrossLocalNotifications.Current.Show(notification.Title, notification.Text, notification.Id, notification.NotifyTime);
        }

        public void Cancel(int id)
        {
            CrossLocalNotifications.Current.Cancel(id);
        }
    }
}
