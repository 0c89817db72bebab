// Stands in for Xamarin.Forms Behavior / Effect / RoutingEffect / gesture recognizers.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public abstract class Behavior : BindableObject
	{
		/// <summary>
		/// No type check is made here. Xamarin rejects a bindable that is not of the behavior's
		/// associated type with InvalidOperationException, while in this stub a Behavior&lt;T&gt;
		/// on the wrong type fails with InvalidCastException from its cast.
		/// </summary>
		internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
		internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
		protected virtual void OnAttachedTo(BindableObject bindable) { }
		protected virtual void OnDetachingFrom(BindableObject bindable) { }
	}

	public abstract class Behavior<T> : Behavior where T : BindableObject
	{
		protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
		protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
		protected virtual void OnAttachedTo(T bindable) { }
		protected virtual void OnDetachingFrom(T bindable) { }
	}

	// headless: an effect is only attached to its element; there is no platform effect to resolve
	public abstract class Effect
	{
		protected Effect() { }
		public Element Element { get; private set; }
		public string ResolveId { get; protected set; }
		internal void Attach(Element element) { Element = element; OnAttached(); }
		internal void Detach() { OnDetached(); Element = null; }
		protected virtual void OnAttached() { }
		protected virtual void OnDetached() { }
	}

	public class RoutingEffect : Effect
	{
		protected RoutingEffect(string effectId) { ResolveId = effectId; }
	}

	public interface IGestureRecognizer { }

	public class GestureRecognizer : Element, IGestureRecognizer { }

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

		public event EventHandler Tapped;

		// the user taps the view that holds this recognizer
		public void SendTapped(View sender)
		{
			var parameter = CommandParameter;
			if (Command?.CanExecute(parameter) != false)
				Command?.Execute(parameter);
			Tapped?.Invoke(sender, new TappedEventArgs(parameter));
		}
	}

	public class TappedEventArgs : EventArgs
	{
		public TappedEventArgs(object parameter) { Parameter = parameter; }
		public object Parameter { get; }
	}
}
