// Stand-in for the Acr.UserDialogs package (the phone's dialogs), written for this app: each dialog is printed
// on the phone's screen as it happens.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        Task AlertAsync(string message, string title = null, string okText = null);
        void Toast(string title, TimeSpan? dismissTimer = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title = null) => Console.WriteLine($"[loading] {title}");
        public void HideLoading() => Console.WriteLine("[loading] done");

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Console.WriteLine($"[alert] {title}: {message} [{okText}]");
            return Task.CompletedTask;
        }

        public void Toast(string title, TimeSpan? dismissTimer = null) => Console.WriteLine($"[toast] {title}");
    }
}
