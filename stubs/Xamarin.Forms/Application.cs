// Stands in for Xamarin.Forms Application / Device / DependencyService: main page, modal stack, lifecycle, main thread, services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class Application : Element
	{
		static Application _current;
		Page _mainPage;
		readonly List<Page> _modalStack = new List<Page>();

		public static Application Current { get => _current; set => _current = value; }

		public Application()
		{
			Current = this;
		}

		public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

		public IReadOnlyList<Page> ModalStack => _modalStack;
		internal override IEnumerable<Element> LogicalChildren
			=> (_mainPage == null ? Enumerable.Empty<Element>() : new Element[] { _mainPage }).Concat(_modalStack);

		// the page on screen: the top modal page, else the main page
		public Page ShownPage => _modalStack.LastOrDefault() ?? _mainPage;

		public Page MainPage
		{
			get => _mainPage;
			set
			{
				if (_mainPage == value) return;
				var old = _mainPage;
				// like Xamarin on Android, a new main page drops the modal pages
				ShownPage?.SendDisappearing();
				foreach (var modal in _modalStack) RemoveChild(modal);
				_modalStack.Clear();
				_mainPage = value;
				RemoveChild(old);
				AddChild(value);
				if (IsRunning) value?.SendAppearing();
				OnPropertyChanged();
			}
		}

		// true between SendStart and SendSleep: pages only appear while the app is on screen
		public bool IsRunning { get; private set; }

		internal Task PushModal(Page page)
		{
			var previous = ShownPage;
			_modalStack.Add(page);
			AddChild(page);
			if (IsRunning) { previous?.SendDisappearing(); page.SendAppearing(); }
			return Task.CompletedTask;
		}

		internal Task<Page> PopModal()
		{
			if (_modalStack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty.");
			var page = _modalStack[_modalStack.Count - 1];
			_modalStack.RemoveAt(_modalStack.Count - 1);
			if (IsRunning) { page.SendDisappearing(); ShownPage?.SendAppearing(); }
			RemoveChild(page);
			ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
			return Task.FromResult(page);
		}

		public event EventHandler<ModalPoppedEventArgs> ModalPopped;

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		// the host (the platform's activity) runs the lifecycle through these
		public void SendStart()
		{
			IsRunning = true;
			OnStart();
			ShownPage?.SendAppearing();
		}

		public void SendSleep()
		{
			OnSleep();
			ShownPage?.SendDisappearing();
			IsRunning = false;
		}

		public void SendResume()
		{
			IsRunning = true;
			OnResume();
			ShownPage?.SendAppearing();
		}

		// the hardware back button: the shown page handles it, else the top modal closes; false = the app would close
		public bool SendBackButtonPressed()
		{
			var page = ShownPage;
			if (page == null) return false;
			if (page.SendBackButtonPressed()) return true;
			if (_modalStack.Count > 0) { PopModal(); return true; }
			return false;
		}
	}

	public class ModalPoppedEventArgs : EventArgs
	{
		public ModalPoppedEventArgs(Page modal) { Modal = modal; }
		public Page Modal { get; }
	}

	public static class Device
	{
		// the platform's main thread (set by its Forms.Init); without one the action runs at once on the calling thread
		public static SynchronizationContext MainThread { get; set; }

		public static void BeginInvokeOnMainThread(Action action)
		{
			if (MainThread == null || SynchronizationContext.Current == MainThread) action();
			else MainThread.Post(_ => action(), null);
		}

		// nothing to open: the uri asked for is written out for the host (the console is the phone's screen)
		public static void OpenUri(Uri uri) => Console.WriteLine("[open] " + uri);
	}

	public static class DependencyService
	{
		static readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

		public static void Register<T, TImpl>() where T : class where TImpl : class, T
		{
			lock (_types) { _types[typeof(T)] = typeof(TImpl); _instances.Remove(typeof(T)); }
		}

		public static T Get<T>() where T : class
		{
			lock (_types)
			{
				if (!_types.TryGetValue(typeof(T), out var impl)) return null;
				if (!_instances.TryGetValue(typeof(T), out var instance))
					_instances[typeof(T)] = instance = Activator.CreateInstance(impl);
				return (T)instance;
			}
		}
	}
}
