// Stands in for Xamarin.Forms Page / ContentPage / NavigationPage / MultiPage / TabbedPage / INavigation: stacks and appearing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public interface INavigation
	{
		IReadOnlyList<Page> NavigationStack { get; }
		IReadOnlyList<Page> ModalStack { get; }
		Task PushModalAsync(Page page, bool animated);
		Task<Page> PopModalAsync();
		Task<Page> PopModalAsync(bool animated);
	}

	public class Page : VisualElement
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

		internal bool IsAppeared { get; private set; }
		public INavigation Navigation { get; }

		public Page()
		{
			Navigation = new PageNavigation(this);
		}

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }
		/// <summary>
		/// This always returns false here, whereas the Xamarin.Forms base handler pops the page
		/// when it is a modal page other than the application's main page, and then reports the
		/// press as handled.
		/// </summary>
		protected virtual bool OnBackButtonPressed() => false;

		// the page that shows inside this one (NavigationPage's top, TabbedPage's current); null for leaf pages
		internal virtual Page ShownChild => null;

		internal void SendAppearing()
		{
			if (IsAppeared) return;
			IsAppeared = true;
			// Only the virtual hook runs here, whereas Xamarin.Forms also raises the Appearing
			// event at this point, and the Disappearing event in SendDisappearing.
			OnAppearing();
			ShownChild?.SendAppearing();
		}

		internal void SendDisappearing()
		{
			if (!IsAppeared) return;
			ShownChild?.SendDisappearing();
			IsAppeared = false;
			OnDisappearing();
		}

		// the hardware back button: the page may handle it, else the navigation page pops / the modal closes
		public bool SendBackButtonPressed() => OnBackButtonPressed();

		/// <summary>
		/// The task completes only when AlertArguments.Answer is called, whereas Xamarin.Forms has
		/// the platform show a dialog and completes the task when the user taps a button.
		/// </summary>
		public Task DisplayAlert(string title, string message, string cancel)
			=> AlertArguments.Open(title, message, null, cancel);

		public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
			=> await AlertArguments.Open(title, message, accept, cancel) == accept && accept != null;

		public override string ToString() => GetType().Name + (Title != null ? " \"" + Title + "\"" : "");
	}

	// the alert a page has open; the user or a test answers it
	public class AlertArguments
	{
		static readonly List<AlertArguments> _open = new List<AlertArguments>();
		readonly TaskCompletionSource<string> _result = new TaskCompletionSource<string>();

		public string Title { get; private set; }
		public string Message { get; private set; }
		public string Accept { get; private set; }
		public string Cancel { get; private set; }
		// the oldest alert not answered yet, or null
		public static AlertArguments Current { get { lock (_open) return _open.FirstOrDefault(); } }

		internal static Task<string> Open(string title, string message, string accept, string cancel)
		{
			var alert = new AlertArguments { Title = title, Message = message, Accept = accept, Cancel = cancel };
			lock (_open) _open.Add(alert);
			return alert._result.Task;
		}

		// answer with one of the texts shown (accept or cancel); null dismisses (= cancel)
		public void Answer(string button)
		{
			lock (_open) if (!_open.Remove(this)) return;
			_result.TrySetResult(button ?? Cancel);
		}

		// alerts: true = accept, false = cancel
		public void Answer(bool accept) => Answer(accept && Accept != null ? Accept : Cancel);

		public override string ToString()
			=> $"[{Title}] {Message} ({string.Join(" | ", new[] { Accept, Cancel }.Where(b => b != null))})";
	}

	[ContentProperty("Content")]
	public class ContentPage : Page
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
			propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		internal override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Concat(new[] { Content });
	}

	public class NavigationPage : Page
	{
		public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);

		public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

		readonly List<Page> _stack = new List<Page>();
		internal IReadOnlyList<Page> Stack => _stack;

		public event EventHandler<NavigationEventArgs> Popped;

		public NavigationPage() { }
		public NavigationPage(Page root) { PushAsync(root); }

		public Page CurrentPage => _stack.LastOrDefault();
		internal override Page ShownChild => CurrentPage;
		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_stack);

		public Task PushAsync(Page page) => PushAsync(page, true);

		public Task PushAsync(Page page, bool animated)
		{
			if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already belong to a navigation stack.");
			var previous = CurrentPage;
			_stack.Add(page);
			AddChild(page);
			OnPropertyChanged(nameof(CurrentPage));
			if (IsAppeared) { previous?.SendDisappearing(); page.SendAppearing(); }
			return Task.CompletedTask;
		}

		public Task<Page> PopAsync() => PopAsync(true);

		public Task<Page> PopAsync(bool animated)
		{
			if (_stack.Count <= 1) return Task.FromResult<Page>(null);
			var page = CurrentPage;
			_stack.RemoveAt(_stack.Count - 1);
			OnPropertyChanged(nameof(CurrentPage));
			if (IsAppeared) { page.SendDisappearing(); CurrentPage.SendAppearing(); }
			RemoveChild(page);
			Popped?.Invoke(this, new NavigationEventArgs(page));
			return Task.FromResult(page);
		}

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage?.SendBackButtonPressed() == true) return true;
			if (_stack.Count > 1) { PopAsync(); return true; }
			return false;
		}
	}

	public class NavigationEventArgs : EventArgs
	{
		public NavigationEventArgs(Page page) { Page = page; }
		public Page Page { get; }
	}

	[ContentProperty("Children")]
	public abstract class MultiPage<T> : Page where T : Page
	{
		T _current;
		public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

		protected MultiPage()
		{
			Children.CollectionChanged += (s, e) =>
			{
				foreach (T p in e.OldItems ?? new T[0]) { RemoveChild(p); if (p == _current) CurrentPage = Children.FirstOrDefault(); }
				foreach (T p in e.NewItems ?? new T[0]) AddChild(p);
				if (_current == null) CurrentPage = Children.FirstOrDefault();
			};
		}

		public T CurrentPage
		{
			get => _current;
			set
			{
				if (_current == value) return;
				var old = _current;
				_current = value;
				if (IsAppeared) { old?.SendDisappearing(); value?.SendAppearing(); }
				OnPropertyChanged();
			}
		}

		internal override Page ShownChild => _current;
		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);
	}

	public class TabbedPage : MultiPage<Page> { }

	// a page's Navigation: the stack of the navigation page the page sits in; modals go to the application's modal stack
	class PageNavigation : INavigation
	{
		readonly Page _page;
		public PageNavigation(Page page) { _page = page; }

		NavigationPage Owner
		{
			get
			{
				for (Element e = _page; e != null; e = e.Parent)
					if (e is NavigationPage nav) return nav;
				return null;
			}
		}

		static Application App => Application.Current ?? throw new InvalidOperationException("No Application to hold the modal stack.");

		public IReadOnlyList<Page> NavigationStack => Owner?.Stack ?? (IReadOnlyList<Page>)new Page[0];
		public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? (IReadOnlyList<Page>)new Page[0];
		public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
		public Task<Page> PopModalAsync() => App.PopModal();
		public Task<Page> PopModalAsync(bool animated) => App.PopModal();
	}
}
