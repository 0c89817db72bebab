// Stands in for Prism.Forms' EventToCommandBehavior (Prism.Behaviors): runs a command when an event of the element fires.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
	public class EventToCommandBehavior : Behavior<VisualElement>
	{
		public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
			propertyChanged: (bindable, oldValue, newValue) => ((EventToCommandBehavior)bindable).Hook());
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);
		public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior), null);
		public static readonly BindableProperty EventArgsParameterPathProperty = BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior), null);

		public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }
		// a property path read off the event arguments (e.g. "Item"), passed to the command
		public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

		VisualElement _element, _hooked;
		EventInfo _event;
		Delegate _handler;

		protected override void OnAttachedTo(VisualElement bindable)
		{
			base.OnAttachedTo(bindable);
			_element = bindable;
			Hook();
			// the behaviour binds against the element's binding context
			BindingContext = bindable.BindingContext;
			bindable.BindingContextChanged += OnElementBindingContextChanged;
		}

		protected override void OnDetachingFrom(VisualElement bindable)
		{
			bindable.BindingContextChanged -= OnElementBindingContextChanged;
			_element = null;
			Hook();
			base.OnDetachingFrom(bindable);
		}

		// listens to the named event of the attached element (again when the name changes)
		void Hook()
		{
			_event?.RemoveEventHandler(_hooked, _handler);
			_event = null;
			_hooked = _element;
			if (_element == null || string.IsNullOrEmpty(EventName)) return;
			_event = _element.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException("EventToCommandBehavior: " + _element.GetType().Name + " has no event " + EventName);
			_handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_event.EventHandlerType, this);
			_event.AddEventHandler(_element, _handler);
		}

		void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = _element.BindingContext;

		/// <summary>
		/// Prism's behaviour also has CommandParameter and EventArgsConverterParameter. Here the
		/// converter runs only when no path is set, and a path that ends in null passes null. Empty
		/// arguments reach the command as EventArgs.Empty, whereas Prism falls back from path to
		/// converter to arguments and passes null for EventArgs.Empty.
		/// </summary>
		void OnEvent(object sender, EventArgs eventArgs)
		{
			var command = Command;
			if (command == null) return;
			object parameter = eventArgs;
			if (!string.IsNullOrEmpty(EventArgsParameterPath))
				foreach (var name in EventArgsParameterPath.Split('.'))
					parameter = parameter?.GetType().GetRuntimeProperty(name)?.GetValue(parameter);
			else if (EventArgsConverter != null)
				parameter = EventArgsConverter.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture);
			if (command.CanExecute(parameter)) command.Execute(parameter);
		}
	}
}
