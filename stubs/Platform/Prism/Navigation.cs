// Stand-in for the Prism packages (Prism.Forms, Prism.DryIoc.Forms), written for this app: the application
// start, a small container and navigation by URI as Prism 7.2 does it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        internal ContainerRegistry Container { get; }
        protected INavigationService NavigationService { get; }

        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            Container = new ContainerRegistry(this);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            NavigationService = new PageNavigationService(this, null);
            initializer?.RegisterTypes(Container);
            RegisterTypes(Container);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance<TInterface>(TInterface instance);
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterForNavigation<TView>() where TView : Page;
    }

    class ContainerRegistry : IContainerRegistry
    {
        readonly DryIoc.PrismApplication _application;
        readonly Dictionary<Type, Func<Page, object>> _registrations = new Dictionary<Type, Func<Page, object>>();
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public ContainerRegistry(DryIoc.PrismApplication application) { _application = application; }

        public void RegisterInstance<TInterface>(TInterface instance) => _registrations[typeof(TInterface)] = _ => instance;

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            object instance = null;
            _registrations[typeof(TFrom)] = page => instance ?? (instance = Resolve(typeof(TTo), page));
        }

        public void RegisterForNavigation<TView>() where TView : Page => _pages[typeof(TView).Name] = typeof(TView);

        public Page CreatePage(string name) =>
            (Page)Resolve(_pages.TryGetValue(name, out var type) ? type : throw new InvalidOperationException("No page registered as " + name), null);

        // Builds through the greediest public constructor; an INavigationService is bound to the page being built.
        public object Resolve(Type type, Page page)
        {
            if (type == typeof(INavigationService))
                return new PageNavigationService(_application, page);
            if (_registrations.TryGetValue(type, out var registration))
                return registration(page);
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException("Cannot resolve " + type);
            return constructor.Invoke(constructor.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : Resolve(p.ParameterType, page)).ToArray());
        }
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        int Count { get; }
        object this[string key] { get; }
    }

    public class NavigationParameters : INavigationParameters, IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public int Count => _entries.Count;
        public object this[string key] => _entries.TryGetValue(key, out var value) ? value : null;
        public void Add(string key, object value) => _entries.Add(key, value);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        /// <summary>
        /// Prism 7.2 returns Task&lt;INavigationResult&gt; from both and reports a failed
        /// navigation there rather than throwing; here the result is a bare Task and an
        /// unregistered page name throws out of CreatePage.
        /// </summary>
        Task NavigateAsync(string name, INavigationParameters parameters = null);
        Task GoBackAsync();
    }

    // "/A/B" replaces the main page; "B" from a page pushes on its NavigationPage; "NavigationPage/B" wraps B.
    class PageNavigationService : INavigationService
    {
        readonly DryIoc.PrismApplication _application;
        readonly Page _page;

        public PageNavigationService(DryIoc.PrismApplication application, Page page)
        {
            _application = application;
            _page = page;
        }

        public async Task NavigateAsync(string name, INavigationParameters parameters = null)
        {
            var page = CreatePage(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            // From a page outside any NavigationPage, a relative name replaces MainPage here,
            // whereas Prism pushes it as a modal page.
            if (name.StartsWith("/") || !(_page?.Parent is NavigationPage navigationPage))
            {
                var previous = _application.MainPage;
                _application.MainPage = page;
                PageUtilities.DestroyPage(previous);
            }
            else
                await navigationPage.PushAsync(page);
            // Called after the page is in place; Prism calls OnNavigatingTo before pushing or
            // setting MainPage and follows with OnNavigatedTo and OnNavigatedFrom, which this stub
            // never raises.
            PageUtilities.OnNavigatingTo(page, parameters ?? new NavigationParameters());
        }

        Page CreatePage(IEnumerable<string> segments)
        {
            var page = _application.Container.CreatePage(segments.First());
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, !(page is NavigationPage));
            if (page is NavigationPage navigationPage && segments.Count() > 1)
                navigationPage.PushAsync(CreatePage(segments.Skip(1)));
            return page;
        }

        public async Task GoBackAsync()
        {
            if (_page?.Parent is NavigationPage navigationPage)
                PageUtilities.DestroyPage(await navigationPage.PopAsync());
        }
    }
}

namespace Prism.Common
{
    public static class PageUtilities
    {
        // Reaches the page and its view model; through a NavigationPage, its page; through a TabbedPage, every tab.
        public static void OnNavigatingTo(Page page, INavigationParameters parameters)
        {
            if (page is NavigationPage navigationPage)
            {
                OnNavigatingTo(navigationPage.CurrentPage, parameters);
                return;
            }
            (page as INavigatingAware)?.OnNavigatingTo(parameters);
            (page.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
            foreach (var tab in (page as TabbedPage)?.Children ?? new List<Page>())
                OnNavigatingTo(tab, parameters);
        }

        public static void DestroyPage(Page page)
        {
            foreach (var child in (page as NavigationPage)?.NavigationStack.ToList() ?? (page as TabbedPage)?.Children.ToList() ?? new List<Page>())
                DestroyPage(child);
            (page as IDestructible)?.Destroy();
            (page?.BindingContext as IDestructible)?.Destroy();
        }
    }
}
