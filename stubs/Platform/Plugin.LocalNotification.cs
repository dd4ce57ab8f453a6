// Stand-in for the Plugin.LocalNotification package, written for this app: a notification is printed and kept;
// tapping it sends LocalNotificationTappedEvent through MessagingCenter, as the plugin does.
using System;
using Xamarin.Forms;

namespace Plugin.LocalNotification
{
    public class LocalNotification
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
    }

    public class LocalNotificationTappedEvent
    {
        public string Data { get; set; }
    }

    public interface ILocalNotificationService
    {
        void Show(LocalNotification notification);
    }

    public class LocalNotificationService : ILocalNotificationService
    {
        LocalNotification _last;

        public void Show(LocalNotification notification)
        {
            _last = notification;
            Console.WriteLine($"[notification] {notification.Title}: {notification.Description}");
        }

        public void NotifyNotificationTapped()
        {
            if (_last != null)
                MessagingCenter.Instance.Send(new LocalNotificationTappedEvent { Data = _last.ReturningData }, typeof(LocalNotificationTappedEvent).FullName);
        }
    }
}
