// Stands in for Prism.Unity.Forms (Prism.Unity): PrismApplication on a Unity container, IPlatformInitializer, RegisterTypeForNavigation.
using System;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Unity
{
	public interface IPlatformInitializer
	{
		void RegisterTypes(IUnityContainer container);
	}

	public abstract class PrismApplication : Application
	{
		protected PrismApplication(IPlatformInitializer initializer = null)
		{
			Container = new UnityContainer();
			Container.RegisterInstance(this);
			Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
			Container.RegisterType<INavigationService, PageNavigationService>();
			Container.RegisterType<IPageDialogService, PageDialogService>(new ContainerControlledLifetimeManager());
			NavigationService = Container.Resolve<INavigationService>();
			ModalPopped += (s, e) => PageNavigationService.OnPopped(e.Modal, ModalStack.LastOrDefault() ?? MainPage);
			RegisterTypes();
			initializer?.RegisterTypes(Container);
			OnInitialized();
		}

		public IUnityContainer Container { get; }

		// the application's own navigation service: it works from the page on screen
		protected INavigationService NavigationService { get; }

		protected abstract void RegisterTypes();
		protected abstract void OnInitialized();

		internal Type PageType(string name)
			=> Container.Registrations.LastOrDefault(r => r.RegisteredType == typeof(object) && r.Name == name)?.MappedToType;

		internal Page CreatePage(string name)
		{
			if (PageType(name) == null) throw new InvalidOperationException("No page is registered for navigation under the name '" + name + "'.");
			var page = (Page)Container.Resolve<object>(name);
			if (!ViewModelLocator.GetAutowireViewModel(page)) ViewModelLocator.SetAutowireViewModel(page, true);
			return page;
		}

		// the view model gets a navigation service of the page it is made for
		internal object ResolveViewModel(Type viewModelType, Page page)
		{
			var navigationService = Container.Resolve<INavigationService>();
			if (navigationService is PageNavigationService pageNavigationService) pageNavigationService.Page = page;
			return Container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), navigationService));
		}
	}

	public static class UnityExtensions
	{
		// the page is created by the container under the name (default: the view's class name)
		public static IUnityContainer RegisterTypeForNavigation<TView>(this IUnityContainer container, string name = null) where TView : Page
			=> RegisterView(container, typeof(TView), null, name ?? typeof(TView).Name);

		public static IUnityContainer RegisterTypeForNavigation<TView, TViewModel>(this IUnityContainer container, string name = null)
			where TView : Page where TViewModel : class
			=> RegisterView(container, typeof(TView), typeof(TViewModel), name ?? typeof(TView).Name);

		// this stand-in plays Android: the Android view (when given) is the one created under the name
		public static IUnityContainer RegisterTypeForNavigationOnPlatform<TView, TViewModel>(this IUnityContainer container, string name = null, Type androidView = null)
			where TView : Page where TViewModel : class
		{
			RegisterView(container, typeof(TView), typeof(TViewModel), null);
			return RegisterView(container, androidView ?? typeof(TView), typeof(TViewModel), name ?? typeof(TView).Name);
		}

		static IUnityContainer RegisterView(IUnityContainer container, Type view, Type viewModel, string name)
		{
			if (viewModel != null) ViewModelLocator.ViewModelTypes[view] = viewModel;
			if (name == null) return container;
			// a page that can be made without arguments is made so (as XAML would), e.g. NavigationPage rather than NavigationPage(new Page())
			return view.GetConstructor(Type.EmptyTypes) != null ? container.RegisterType(typeof(object), view, name, new InjectionConstructor())
				: container.RegisterType(typeof(object), view, name);
		}
	}
}
