// The phone stand-in, written for this app: does what Android's MainActivity does (registers the platform's
// services, points the app at its server, creates App), runs the app's main loop, prints the screen once the
// loop has been idle about half a second, and takes a user's commands, one a line, on standard input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Plugin.LocalNotification;
using Prism.Common;
using TordaNex;
using TordaNex.Plugins;
using TordaNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

public static class Program
{
    public static void Main(string[] args)
    {
        string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        Config.ApiUrl = Option("--api") ?? Config.ApiUrl;
        var position = (Option("--location") ?? "3.8480,11.5021").Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        // Xamarin.Essentials' Geolocation has no settable Position and takes the location from the
        // device; the stub lets the phone set it, from --location or the default pair.
        Geolocation.Position = new Location(position[0], position[1]);
        // Connectivity.NetworkAccess is read-only in Xamarin.Essentials; the stub's setter lets
        // the phone start online and lets the offline and online commands switch it.
        Connectivity.NetworkAccess = NetworkAccess.Internet;
        var notifications = new LocalNotificationService();
        DependencyService.RegisterSingleton<IAudio>(new Audio());
        DependencyService.RegisterSingleton<ILocalNotificationService>(notifications);

        var loop = new MainLoop();
        var screen = new Screen(notifications);
        var reader = new Thread(() =>
        {
            loop.Do(() => new App());
            string line;
            while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1 && words[0] == "wait")
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                else if (words.Length > 0)
                    loop.Do(() => screen.Command(words));
            }
            loop.Quit();
        }) { IsBackground = true };

        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(loop);
        try
        {
            reader.Start();
            loop.Run(screen.Show);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    class Audio : IAudio
    {
        public void PlayAudio() => Console.WriteLine("[sound]");
    }
}

// The app's main thread: runs what is posted to it, one at a time, and counts the async work still running.
class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
    int _operations;
    ManualResetEventSlim _shown;

    /// <summary>
    /// SynchronizationContext's own Post hands work to the thread pool; this one queues it for the
    /// thread inside Run, which runs each callback in posting order.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) => _work.Add(() => d(state));
    /// <summary>
    /// The base methods do nothing; counting here lets Run hold back the screen while async void
    /// work, such as an async lambda run by a command, is still in flight.
    /// </summary>
    public override void OperationStarted() => Interlocked.Increment(ref _operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
    /// <summary>
    /// SynchronizationContext.CreateCopy returns a new base context; returning this keeps every
    /// copy posting to the same loop.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    // Posts an action and waits until the screen that follows it is printed.
    public void Do(Action action)
    {
        var shown = new ManualResetEventSlim();
        Post(_ => { action(); _shown = shown; }, null);
        shown.Wait();
    }

    public void Quit() => _work.CompleteAdding();

    public void Run(Action show)
    {
        var changed = false;
        var lastWork = DateTime.UtcNow;
        while (!_work.IsCompleted)
        {
            if (_work.TryTake(out var action, 500))
            {
                action();
                changed = true;
                lastWork = DateTime.UtcNow;
            }
            else if (changed && (_operations == 0 || DateTime.UtcNow - lastWork > TimeSpan.FromSeconds(30)))
            {
                show();
                changed = false;
                _shown?.Set();
                _shown = null;
            }
        }
    }
}

class Screen
{
    readonly LocalNotificationService _notifications;
    readonly List<object> _targets = new List<object>();

    public Screen(LocalNotificationService notifications) { _notifications = notifications; }

    // From the main page inwards: through navigation stacks and the current tab.
    static IEnumerable<Page> Pages()
    {
        for (var page = Application.Current?.MainPage; page != null; page = (page as NavigationPage)?.CurrentPage ?? (page as TabbedPage)?.CurrentPage)
            yield return page;
    }

    static IEnumerable<object> Items(object value) =>
        value is IEnumerable items && !(value is string) ? items.Cast<object>() : value == null ? new object[0] : new[] { value };

    /// <summary>
    /// Xamarin.Forms' BindableObject.GetValue takes a BindableProperty; these lookups by property
    /// name, here and throughout Screen, work only against the stub.
    /// </summary>
    static IEnumerable<BindableObject> Children(BindableObject element) =>
        Items(element.GetValue("Content") ?? element.GetValue("Children") ?? element.GetValue("View")).OfType<BindableObject>();

    static IEnumerable<BindableObject> Descendants(BindableObject element) => new[] { element }.Concat(Children(element).SelectMany(Descendants));

    static bool? Flag(BindableObject element, string name) =>
        element.GetValue(name) is bool value ? value : element.GetValue(name) is string text ? bool.Parse(text) : (bool?)null;

    static IEnumerable<object> Gestures(BindableObject element) => element is View view ? view.GestureRecognizers : Items(element.GetValue("GestureRecognizers"));

    static string Bold(BindableObject element, object text) => element.GetValue("FontAttributes")?.ToString() == "Bold" ? $"**{text}**" : $"{text}";

    string Number(object target)
    {
        _targets.Add(target);
        return $"[{_targets.Count}] ";
    }

    string Tappable(BindableObject element) => Gestures(element).OfType<TapGestureRecognizer>().Any() ? Number(element) : "";

    public void Show()
    {
        _targets.Clear();
        var pages = Pages().ToList();
        var page = pages.LastOrDefault();
        Console.WriteLine($"== {string.Join("/", pages.Select(p => p.GetType().Name))}: {page?.Title} ==");
        foreach (var line in page == null ? new string[0] : Lines(page).Where(l => l.Trim() != ""))
            Console.WriteLine(line);
        var tabs = pages.OfType<TabbedPage>().LastOrDefault();
        if (tabs != null)
            Console.WriteLine(string.Join("  ", tabs.Children.Select(tab => Number(tab) + (tab == tabs.CurrentPage ? "*" : "") + tab.Title + Badge(tab))));
    }

    static string Badge(Page tab)
    {
        var text = TabBadge.GetBadgeText(tab is NavigationPage navigationPage ? navigationPage.NavigationStack[0] : tab);
        return string.IsNullOrEmpty(text) ? "" : $" ({text})";
    }

    IEnumerable<string> Lines(BindableObject element)
    {
        if (Flag(element, "IsVisible") == false)
            return new string[0];
        switch (element)
        {
            case ListView list:
                return ListLines(list);
            case Label label:
                var spans = Items((label.GetValue("FormattedText") as BindableObject)?.GetValue("Spans")).OfType<Span>();
                return new[] { Bold(label, label.GetValue("Text") ?? string.Concat(spans.Select(s => Tappable(s) + s.GetValue("Text")))) };
            case Entry entry:
                var text = $"{entry.GetValue("Text")}";
                var shown = Flag(entry, "IsPassword") == true ? new string('*', text.Length) : text == "" && entry.GetValue("Placeholder") != null ? $"({entry.GetValue("Placeholder")})" : text;
                return new[] { $"{Number(entry)}|{shown}|" };
            case Button button:
                return new[] { $"{Number(button)}({button.GetValue("Text")})" };
            case Switch toggle:
                return new[] { Number(toggle) + (Flag(toggle, "IsToggled") == true ? "[x]" : "[ ]") };
            case Image image:
                return new[] { $"{Tappable(image)}[image {image.GetValue("Source")}]" + (image.Scale == 1 ? "" : $" x{image.Scale:0.00}") };
            case TextCell cell:
                return new[] { $"{cell.GetValue("Text")}" };
            case Grid grid:
                return Children(grid).GroupBy(c => int.Parse($"{c.GetValue("Grid.Row") ?? 0}")).OrderBy(row => row.Key)
                    .Select(row => string.Join(" ", row.OrderBy(c => int.Parse($"{c.GetValue("Grid.Column") ?? 0}")).SelectMany(Lines)));
        }
        var pinch = Gestures(element).OfType<PinchGestureRecognizer>().Any() ? Number(element) : "";
        var lines = Children(element).SelectMany(Lines);
        return pinch != "" || $"{element.GetValue("Orientation")}" == "Horizontal" ? new[] { pinch + string.Join(" ", lines) } : lines;
    }

    IEnumerable<string> ListLines(ListView list)
    {
        var grouped = Flag(list, "IsGroupingEnabled") == true;
        foreach (var group in grouped ? Items(list.GetValue("ItemsSource")) : new[] { list.GetValue("ItemsSource") })
        {
            if (grouped)
                yield return "-- " + string.Join(" ", Lines(Cell(list, "GroupHeaderTemplate", group))) + " --";
            foreach (var item in Items(group))
                yield return Number((list, item)) + string.Join(" ", Lines(Cell(list, "ItemTemplate", item)));
        }
    }

    static BindableObject Cell(ListView list, string template, object item)
    {
        var cell = (BindableObject)((DataTemplate)list.GetValue(template)).CreateContent();
        cell.BindingContext = item;
        return cell;
    }

    public void Command(string[] words)
    {
        try
        {
            object Target() => _targets[int.Parse(words[1]) - 1];
            var page = Pages().Last();
            switch (words[0])
            {
                case "show":
                    break;
                case "tap":
                    Tap(Target());
                    break;
                case "type":
                    var entry = (Entry)Target();
                    var text = words.Length > 2 ? words[2] : "";
                    var maxLength = int.TryParse($"{entry.GetValue("MaxLength")}", out var max) ? max : text.Length;
                    entry.SetValue("Text", text.Substring(0, Math.Min(maxLength, text.Length)));
                    break;
                case "pinch":
                    Gestures((BindableObject)Target()).OfType<PinchGestureRecognizer>().First().SendPinch(double.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "back":
                    var navigationPage = Pages().OfType<NavigationPage>().LastOrDefault(n => n.NavigationStack.Count > 1);
                    if (navigationPage != null)
                        PageUtilities.DestroyPage(navigationPage.PopAsync().Result);
                    break;
                case "refresh":
                    var list = Descendants(page).OfType<ListView>().First(l => Flag(l, "IsPullToRefreshEnabled") == true);
                    Execute(list.GetValue("RefreshCommand") as ICommand, null);
                    break;
                case "notification":
                    _notifications.NotifyNotificationTapped();
                    break;
                case "offline":
                case "online":
                    Connectivity.NetworkAccess = words[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None;
                    break;
                default:
                    Console.WriteLine($"[phone] unknown command {words[0]}: type N TEXT, tap N, back, refresh, pinch N SCALE, notification, offline, online, wait SECONDS, show, quit");
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is InvalidOperationException || e is IndexOutOfRangeException)
        {
            Console.WriteLine($"[phone] can't do \"{string.Join(" ", words)}\" on this screen");
        }
    }

    static void Execute(ICommand command, object parameter)
    {
        if (command?.CanExecute(parameter) == true)
            command.Execute(parameter);
    }

    static void Tap(object target)
    {
        switch (target)
        {
            case ValueTuple<ListView, object> row:
                row.Item1.NotifyItemTapped(row.Item2);
                break;
            case Page tab:
                ((TabbedPage)tab.Parent).CurrentPage = tab;
                break;
            case Switch toggle:
                toggle.SetValue("IsToggled", Flag(toggle, "IsToggled") != true);
                break;
            case Button button:
                Execute(button.GetValue("Command") as ICommand, button.GetValue("CommandParameter"));
                break;
            case BindableObject element:
                foreach (var tap in Gestures(element).OfType<TapGestureRecognizer>())
                    Execute(tap.GetValue("Command") as ICommand, tap.GetValue("CommandParameter"));
                break;
        }
    }
}
