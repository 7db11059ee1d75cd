// Stand-in for Prism (Prism.Forms with Prism.Autofac), not that library: the members this app calls,
// over the real Xamarin.Forms and Autofac. The app initialises when it starts (SendStart), and
// navigation builds pages by their registered names and gives each its view model.
using System;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.ResolveAnything;
using Prism.AppModel;
using Prism.Common;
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

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance<TInterface>(TInterface instance) where TInterface : class;
        void RegisterForNavigation<TView>() where TView : Page;
    }

    public interface IContainerExtension : IContainerRegistry
    {
        void FinishRegistry();
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }
}

namespace Prism.Autofac
{
    public class AutofacContainerExtension : IContainerExtension
    {
        readonly ContainerBuilder builder;
        IContainer container;

        public AutofacContainerExtension(ContainerBuilder builder)
        {
            this.builder = builder;
            // View models are not registered: any concrete type resolves.
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
        }

        public void RegisterInstance<TInterface>(TInterface instance) where TInterface : class
            => builder.RegisterInstance(instance).As<TInterface>();

        // A page is built with its parameterless constructor (a NavigationPage gets its root later).
        public void RegisterForNavigation<TView>() where TView : Page
            => builder.RegisterType<TView>().Named<Page>(typeof(TView).Name).UsingConstructor();

        public void FinishRegistry() => container = builder.Build();

        public object Resolve(Type type) => container.Resolve(type);

        public object Resolve(Type type, string name) => container.ResolveNamed(name, type);
    }

    public abstract class PrismApplication : Application
    {
        readonly IPlatformInitializer initializer;

        protected INavigationService NavigationService { get; private set; }

        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            this.initializer = initializer;
        }

        /// <summary>
        /// Prism's PrismApplication registers types and calls OnInitialized from its constructor;
        /// here that waits for SendStart, so MainPage stays null until the app starts.
        /// </summary>
        protected override void OnStart()
        {
            var container = CreateContainerExtension();
            NavigationService = new PageNavigationService(this, container);
            container.RegisterInstance(NavigationService);
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            container.FinishRegistry();
            OnInitialized();
        }

        protected virtual IContainerExtension CreateContainerExtension() => new AutofacContainerExtension(new ContainerBuilder());

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        /// <summary>
        /// Without a resolver set, no page gets a view model; Prism's default finds one by naming
        /// convention.
        /// </summary>
        static Func<Type, Type> resolver = viewType => null;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver)
            => resolver = viewTypeToViewModelTypeResolver;

        internal static Type ViewModelTypeOf(Type viewType) => resolver(viewType);
    }
}

namespace Prism.AppModel
{
    public interface IPageLifecycleAware
    {
        void OnAppearing();
    }
}

namespace Prism.Common
{
    public static class PageUtilities
    {
        public static void OnNavigatingTo(object page, INavigationParameters parameters)
        {
            (page as INavigatingAware)?.OnNavigatingTo(parameters);
            ((page as BindableObject)?.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
        }
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
    }

    class NavigationParameters : INavigationParameters
    {
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    class PageNavigationService : INavigationService
    {
        readonly Application application;
        readonly IContainerExtension container;

        public PageNavigationService(Application application, IContainerExtension container)
        {
            this.application = application;
            this.container = container;
        }

        // "NavigationPage/AdapterPage": the first page becomes MainPage, and a page after a
        // NavigationPage is its root.
        public async Task<INavigationResult> NavigateAsync(string name)
        {
            try
            {
                var parameters = new NavigationParameters();
                Page first = null, previous = null;
                foreach (var segment in name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var page = (Page)container.Resolve(typeof(Page), segment);
                    WireViewModel(page);
                    if (page is TabbedPage tabs)
                        foreach (var child in tabs.Children)
                            WireViewModel(child);
                    // Only OnNavigatingTo is sent; Prism also calls OnNavigatedTo after the
                    // navigation, which never happens here.
                    PageUtilities.OnNavigatingTo(page, parameters);

                    if (previous is NavigationPage navigationPage)
                        await navigationPage.PushAsync(page);
                    else if (previous != null)
                        throw new NotSupportedException("Only a NavigationPage takes the next page of a path: " + name);
                    first = first ?? page;
                    previous = page;
                }
                // Every path replaces MainPage, even one without a leading slash, which Prism
                // would push onto the current navigation stack instead.
                application.MainPage = first;
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Exception = e };
            }
        }

        void WireViewModel(Page page)
        {
            var viewModelType = ViewModelLocationProvider.ViewModelTypeOf(page.GetType());
            if (viewModelType != null)
                page.BindingContext = container.Resolve(viewModelType);
            page.Appearing += (sender, e) => (page.BindingContext as IPageLifecycleAware)?.OnAppearing();
        }
    }
}
