// Stand-in for the Xamarin.Forms package, written for this app: the pages, views and services that its code
// and XAML name. Properties that no C# line reads are kept by name on BindableObject, for the phone to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Element : BindableObject
    {
        Element _parent;
        public Element Parent
        {
            get => _parent;
            set { _parent = value; OnParentSet(); }
        }

        public ResourceDictionary Resources { get; set; }

        protected virtual void OnParentSet() { }

        // What XamlG generates: loads the embedded .xaml whose x:Class is this object's type.
        protected void InitializeComponent() => Xaml.XamlLoader.Load(this);
    }

    public class Application : Element
    {
        internal static SynchronizationContext MainThread;

        public Application()
        {
            Current = this;
            MainThread = SynchronizationContext.Current;
        }

        public static Application Current { get; private set; }

        Page _mainPage;
        public Page MainPage
        {
            get => _mainPage;
            set { _mainPage = value; value.Parent = this; }
        }
    }

    public class VisualElement : Element
    {
        public double Scale { get; set; } = 1;
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();
    }

    public class Page : VisualElement
    {
        public string Title
        {
            get => GetValue(nameof(Title)) as string;
            set => SetValue(nameof(Title), value);
        }
    }

    [ContentProperty("Content")] public class ContentPage : Page { }

    [ContentProperty(nameof(Children))]
    public class TabbedPage : Page
    {
        public IList<Page> Children { get; } = new List<Page>();

        Page _currentPage;
        public Page CurrentPage
        {
            get => _currentPage ?? Children.FirstOrDefault();
            set => _currentPage = value;
        }
    }

    public class NavigationPage : Page
    {
        readonly List<Page> _stack = new List<Page>();

        public NavigationPage(Page root = null)
        {
            if (root != null)
                PushAsync(root);
        }

        public IReadOnlyList<Page> NavigationStack => _stack;
        public Page CurrentPage => _stack.LastOrDefault();

        public Task PushAsync(Page page)
        {
            page.Parent = this;
            _stack.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            var page = _stack.Count > 1 ? CurrentPage : null;
            _stack.Remove(page);
            return Task.FromResult(page);
        }
    }

    public class View : VisualElement
    {
        public IList<Element> GestureRecognizers { get; } = new List<Element>();
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public View Content
        {
            get => GetValue(nameof(Content)) as View;
            set => SetValue(nameof(Content), value);
        }
    }

    public class Frame : ContentView { }
    public class ScrollView : ContentView { }
    [ContentProperty("Children")] public class StackLayout : View { }
    [ContentProperty("Children")] public class Grid : View { }
    public class ColumnDefinition : BindableObject { }
    public class RowDefinition : BindableObject { }
    public class Label : View { }
    public class Entry : View { }
    public class Button : View { }
    public class Image : View { }
    public class BoxView : View { }
    public class Switch : View { }
    [ContentProperty("View")] public class ViewCell : Element { }
    public class TextCell : Element { }
    public class FormattedString : Element { }
    public class Span : Element { }
    public class Behavior : Element { }
    public class TapGestureRecognizer : Element { }

    public class ListView : View
    {
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void NotifyItemTapped(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    public enum GestureStatus { Started, Running }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale) { Status = status; Scale = scale; }
        public GestureStatus Status { get; }
        public double Scale { get; }
    }

    public class PinchGestureRecognizer : Element
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;

        // What the phone's touch screen reports for one pinch: started, then running at that scale.
        public void SendPinch(double scale)
        {
            PinchUpdated?.Invoke(this, new PinchGestureUpdatedEventArgs(GestureStatus.Started, 1));
            PinchUpdated?.Invoke(this, new PinchGestureUpdatedEventArgs(GestureStatus.Running, scale));
        }
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    [ContentProperty(nameof(Setters))]
    public class Style
    {
        public string TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class Setter
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }

    public struct Color
    {
        /// <summary>
        /// Components are kept as given, 0 to 255, where Xamarin.Forms stores each as a double
        /// between 0 and 1.
        /// </summary>
        public int R, G, B;

        public static Color FromRgb(int r, int g, int b) => new Color { R = r, G = g, B = b };
    }

    public enum FontAttributes { None, Bold }

    public sealed class Command : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public Command(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// canExecute is called without a null check, where Xamarin.Forms treats a missing one as
        /// always executable.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute();
        public void Execute(object parameter) => _execute();
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MessagingCenter
    {
        readonly List<(Type sender, string message, Action<object> callback)> _subscriptions = new List<(Type, string, Action<object>)>();

        public static MessagingCenter Instance { get; } = new MessagingCenter();

        /// <summary>
        /// The subscriber argument is ignored and nothing removes a subscription, unlike
        /// Xamarin.Forms, which holds subscribers weakly and offers Unsubscribe.
        /// </summary>
        public void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) =>
            _subscriptions.Add((typeof(TSender), message, sender => callback((TSender)sender)));

        public void Send<TSender>(TSender sender, string message)
        {
            foreach (var subscription in _subscriptions.Where(s => s.sender == typeof(TSender) && s.message == message).ToList())
                subscription.callback(sender);
        }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void RegisterSingleton<T>(T service) where T : class => _services[typeof(T)] = service;
        public static T Get<T>() where T : class => _services.TryGetValue(typeof(T), out var service) ? (T)service : null;
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        // The phone stand-in is neither.
        public static string RuntimePlatform => "Phone";

        /// <summary>
        /// Posts to the SynchronizationContext captured when the Application was built, so it
        /// throws when there was none, where Xamarin.Forms queues the action to the UI thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => Application.MainThread.Post(_ => action(), null);
    }
}
