// Stand-in for the Prism packages (Prism.Core, Prism.Forms), written for this app: view models, commands,
// events and the behaviour that turns a list's tap into a command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    // No change notification: the stand-in's bindings read the view model each time the phone shows it.
    public abstract class BindableBase
    {
        /// <summary>
        /// Prism's SetProperty returns whether the value changed and skips equal values; this one
        /// always assigns and returns nothing.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value) => storage = value;
    }

    public static class ViewModelLocator
    {
        public static bool? GetAutowireViewModel(BindableObject view) => (bool?)view.GetValue("ViewModelLocator.AutowireViewModel");

        // Views.X gets a ViewModels.XViewModel, built with a navigation service bound to that page.
        public static void SetAutowireViewModel(BindableObject view, bool? value)
        {
            view.SetValue("ViewModelLocator.AutowireViewModel", value);
            if (value != true)
                return;
            var viewType = view.GetType();
            var viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
            var viewModelType = viewType.Assembly.GetType(viewModelName) ?? throw new InvalidOperationException("No view model " + viewModelName);
            view.BindingContext = ((DryIoc.PrismApplication)Application.Current).Container.Resolve(viewModelType, view as Page);
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod) { _executeMethod = executeMethod; }

        /// <summary>
        /// Handlers are discarded and CanExecute is always true; Prism's DelegateCommand takes an
        /// optional canExecute function and raises this event through RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _executeMethod((T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : base(_ => executeMethod()) { }
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var found))
                    _events[typeof(TEventType)] = found = new TEventType();
                return (TEventType)found;
            }
        }
    }

    // Subscribers are called on the publisher's thread.
    public class PubSubEvent<TPayload>
    {
        readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Prism's Subscribe returns a SubscriptionToken and by default holds the subscriber
        /// weakly; here it returns nothing and holds a strong reference until Unsubscribe.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
                _subscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscribers)
                _subscribers.Remove(subscriber);
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToList();
            subscribers.ForEach(s => s(payload));
        }
    }
}

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior
    {
        public string EventName { get; set; }
        public string EventArgsParameterPath { get; set; }
        public ICommand Command => GetValue(nameof(Command)) as ICommand;

        protected override void OnParentSet()
        {
            var eventInfo = Parent.GetType().GetEvent(EventName) ?? throw new ArgumentException("No event " + EventName);
            var handler = GetType().GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(Parent, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        void OnEventRaised(object sender, EventArgs eventArgs)
        {
            object parameter = eventArgs;
            foreach (var part in EventArgsParameterPath?.Split('.') ?? new string[0])
                parameter = parameter?.GetType().GetProperty(part)?.GetValue(parameter);
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}
