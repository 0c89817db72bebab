// Stands in for Prism.Forms' navigation (Prism.Navigation): NavigationParameters, INavigationService and the page navigation service,
// INavigationAware / INavigatedAware / INavigatingAware, IDestructible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism.Navigation
{
	public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
	{
		readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

		public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

		public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

		// null when the key is missing
		public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public interface INavigatedAware
	{
		void OnNavigatedFrom(NavigationParameters parameters);
		void OnNavigatedTo(NavigationParameters parameters);
	}

	public interface INavigatingAware
	{
		void OnNavigatingTo(NavigationParameters parameters);
	}

	public interface INavigationAware : INavigatedAware, INavigatingAware
	{
	}

	public interface IDestructible
	{
		void Destroy();
	}

	public interface INavigationService
	{
		Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
		Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
	}

	// One per page (the page its view model was made for); the application's own one has no page and works from the page on screen.
	//   "/A/B"  absolute: A becomes Application.MainPage (old main page and modals are destroyed); B.. go into A when A is a NavigationPage.
	//   "A"     relative: A is pushed on the NavigationPage the page sits in; modal when useModalNavigation is true or there is none.
	//   "N/X"   N a NavigationPage: N holding X (and further segments) is pushed modally.
	// Pages are created by the container under their registered names and bound to their view models. Callbacks (page, then its view model;
	// a navigation page passes them on to its current page): new pages OnNavigatingTo before they show; forward: OnNavigatedFrom on the page
	// left, OnNavigatedTo on the new one; back: OnNavigatingTo on the page revealed, pop, OnNavigatedFrom + Destroy on the popped one,
	// OnNavigatedTo on the page revealed, all with the parameters given.
	public class PageNavigationService : INavigationService
	{
		static readonly HashSet<Page> OwnPops = new HashSet<Page>();
		static readonly Queue<Func<Task>> Pending = new Queue<Func<Task>>();
		static bool _navigating;
		readonly PrismApplication _application;

		public PageNavigationService(PrismApplication application)
		{
			_application = application;
		}

		internal Page Page { get; set; }

		static Page Shown(Page page)
		{
			while (true)
			{
				if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null) page = navigationPage.CurrentPage;
				else if (page is MultiPage<Page> multiPage && multiPage.CurrentPage != null) page = multiPage.CurrentPage;
				else return page;
			}
		}

		internal static Page ShownPage => Shown(Application.Current?.ShownPage);

		static NavigationPage Container(Page page)
		{
			for (Element e = page?.Parent; e != null; e = e.Parent)
				if (e is NavigationPage navigationPage) return navigationPage;
			return null;
		}

		// one navigation at a time: one asked for while another runs (from its callbacks, or a page appearing) runs right after it
		static async Task<T> OneAtATime<T>(Func<Task<T>> navigation)
		{
			TaskCompletionSource<T> queued = null;
			lock (Pending)
			{
				if (_navigating)
				{
					var later = queued = new TaskCompletionSource<T>();
					Pending.Enqueue(async () =>
					{
						try { later.SetResult(await navigation()); }
						catch (Exception e) { later.SetException(e); }
					});
				}
				else _navigating = true;
			}
			if (queued != null) return await queued.Task;
			try
			{
				return await navigation();
			}
			finally
			{
				while (true)
				{
					Func<Task> next;
					lock (Pending)
					{
						if (Pending.Count == 0) { _navigating = false; break; }
						next = Pending.Dequeue();
					}
					await next();
				}
			}
		}

		public Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
			=> OneAtATime(async () =>
			{
				parameters = parameters ?? new NavigationParameters();
				var segments = new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
				if (segments.Count == 0) throw new ArgumentException("No page named in '" + name + "'.", nameof(name));
				var from = name.StartsWith("/") ? null : Page ?? ShownPage;
				while (segments.Count > 0)
					from = await Navigate(from, segments, parameters, useModalNavigation, animated);
				return true;
			});

		// shows the next segment's page, holding the following segments when it is a navigation page, from `from` (null: as the main page);
		// returns the page on screen afterwards
		async Task<Page> Navigate(Page from, Queue<string> segments, NavigationParameters parameters, bool? useModalNavigation, bool animated)
		{
			var page = CreatePage(segments.Dequeue(), parameters);
			var shown = page;
			if (page is NavigationPage navigationPage)
				while (segments.Count > 0 && !typeof(NavigationPage).IsAssignableFrom(_application.PageType(segments.Peek())))
					await navigationPage.PushAsync(shown = CreatePage(segments.Dequeue(), parameters), false);

			if (from == null)
			{
				// the new main page is told before it shows (on Android it appears after the navigation's callbacks)
				var application = Application.Current;
				var replaced = new[] { application.MainPage }.Concat(application.ModalStack).Where(p => p != null).ToList();
				if (application.ShownPage != null) Invoke<INavigatedAware>(application.ShownPage, a => a.OnNavigatedFrom(parameters));
				Invoke<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
				application.MainPage = page; // drops the modal pages
				foreach (var old in replaced) Destroy(old);
				return shown;
			}
			var container = Container(from);
			if (page is NavigationPage || useModalNavigation == true || container == null) await from.Navigation.PushModalAsync(page, animated);
			else await container.PushAsync(page, animated);
			Invoke<INavigatedAware>(from, a => a.OnNavigatedFrom(parameters));
			Invoke<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
			return shown;
		}

		// the page registered under the name, bound to its view model, told it is being navigated to
		Page CreatePage(string name, NavigationParameters parameters)
		{
			var page = _application.CreatePage(name);
			if (page is NavigationPage navigationPage) navigationPage.Popped += (s, e) => OnPopped(e.Page, navigationPage.CurrentPage);
			Invoke<INavigatingAware>(page, a => a.OnNavigatingTo(parameters));
			return page;
		}

		// pops the page from its navigation page, or the top modal page; the page revealed gets the parameters
		public Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
			=> OneAtATime(() => GoBack(parameters, useModalNavigation, animated));

		async Task<bool> GoBack(NavigationParameters parameters, bool? useModalNavigation, bool animated)
		{
			parameters = parameters ?? new NavigationParameters();
			var page = Page ?? ShownPage;
			var container = Container(page);
			var modalStack = Application.Current.ModalStack;
			var canPop = container?.Navigation.NavigationStack.Count > 1;
			// the kind asked for (by default: from the navigation page when it has a page to go back to), else the other kind
			var modal = useModalNavigation ?? !canPop;
			if (modal ? modalStack.Count == 0 : !canPop) modal = !modal;
			if (modal ? modalStack.Count == 0 : !canPop) return false;

			var popped = modal ? modalStack.Last() : container.CurrentPage;
			var revealed = modal ? modalStack.Count > 1 ? modalStack[modalStack.Count - 2] : Application.Current.MainPage
				: container.Navigation.NavigationStack[container.Navigation.NavigationStack.Count - 2];
			if (revealed != null) Invoke<INavigatingAware>(revealed, a => a.OnNavigatingTo(parameters));
			await Pop(popped, modal, animated);
			Invoke<INavigatedAware>(popped, a => a.OnNavigatedFrom(parameters));
			Destroy(popped);
			if (revealed != null) Invoke<INavigatedAware>(revealed, a => a.OnNavigatedTo(parameters));
			return true;
		}

		static async Task Pop(Page page, bool modal, bool animated)
		{
			lock (OwnPops) OwnPops.Add(page);
			try
			{
				if (modal) await page.Navigation.PopModalAsync(animated);
				else await Container(page).PopAsync(animated);
			}
			finally
			{
				lock (OwnPops) OwnPops.Remove(page);
			}
		}

		// a page popped without this service (the back button, the page's own Navigation): left, destroyed, and the page revealed told
		internal static void OnPopped(Page popped, Page revealed)
		{
			lock (OwnPops) if (OwnPops.Contains(popped)) return;
			var parameters = new NavigationParameters();
			Invoke<INavigatedAware>(popped, a => a.OnNavigatedFrom(parameters));
			Destroy(popped);
			if (revealed != null) Invoke<INavigatedAware>(revealed, a => a.OnNavigatedTo(parameters));
		}

		// the page, its view model and, for a navigation page, its current page
		static void Invoke<T>(Page page, Action<T> action, object skip = null) where T : class
		{
			if (page is T aware) action(aware);
			if (page.BindingContext is T viewModel && !ReferenceEquals(viewModel, page) && !ReferenceEquals(viewModel, skip)) action(viewModel);
			if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null) Invoke(navigationPage.CurrentPage, action, page.BindingContext);
		}

		// the page and every page it holds, with their view models
		static void Destroy(Page page, object skip = null)
		{
			if (page is NavigationPage navigationPage)
				foreach (var p in navigationPage.Navigation.NavigationStack.Reverse()) Destroy(p, page.BindingContext);
			if (page is MultiPage<Page> multiPage)
				foreach (var p in multiPage.Children) Destroy(p, page.BindingContext);
			(page as IDestructible)?.Destroy();
			if (page.BindingContext is IDestructible viewModel && !ReferenceEquals(viewModel, page) && !ReferenceEquals(viewModel, skip)) viewModel.Destroy();
		}
	}
}
