// Stands in for Xamarin.Forms Element / VisualElement / View: the element tree, BindingContext inheritance, effects, behaviors, gestures.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
	public abstract class Element : BindableObject
	{
		Element _parent;
		public string AutomationId { get; set; }
		public IList<Effect> Effects { get; }
		internal Dictionary<string, object> NameScope;

		protected Element()
		{
			var effects = new ObservableCollection<Effect>();
			effects.CollectionChanged += (s, e) =>
			{
				foreach (Effect fx in e.OldItems ?? new Effect[0]) fx.Detach();
				foreach (Effect fx in e.NewItems ?? new Effect[0]) fx.Attach(this);
			};
			Effects = effects;
		}

		public Element Parent
		{
			get => _parent;
			set
			{
				if (_parent == value) return;
				_parent = value;
				// Only a new parent passes its BindingContext down. Setting Parent to null leaves
				// the inherited context in place, whereas Xamarin clears the inherited
				// BindingContext when an element loses its parent.
				if (value != null) SetInheritedBindingContext(value.BindingContext);
				OnParentSet();
				OnPropertyChanged();
			}
		}

		protected virtual void OnParentSet() { }

		// the children this element holds; BindingContext flows down to them
		internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

		public IEnumerable<Element> Descendants()
		{
			foreach (var child in LogicalChildren)
			{
				yield return child;
				foreach (var d in child.Descendants()) yield return d;
			}
		}

		protected virtual void OnChildAdded(Element child) => child.Parent = this;
		protected virtual void OnChildRemoved(Element child) { if (child.Parent == this) child.Parent = null; }
		internal void AddChild(Element child) { if (child != null) OnChildAdded(child); }
		internal void RemoveChild(Element child) { if (child != null) OnChildRemoved(child); }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (var child in LogicalChildren.ToList())
				child.SetInheritedBindingContext(BindingContext);
		}
	}

	public class VisualElement : Element
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
		/// <summary>
		/// Xamarin clamps Opacity to the range 0 to 1, while this stub stores any value, such as
		/// 1.5 or -2, as given.
		/// </summary>
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);

		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
		public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }

		// headless: nothing is measured; the size is what was requested, -1 when nothing was
		public double Width => WidthRequest;
		public double Height => HeightRequest;
		public Rectangle Bounds { get; private set; }
		/// <summary>
		/// Bounds here does not feed Width and Height, which stay on the size requests, and no
		/// SizeChanged event is raised. In Xamarin, Layout sets Width and Height from the bounds
		/// and raises SizeChanged when they change.
		/// </summary>
		public void Layout(Rectangle bounds)
		{
			var resized = bounds.Width != Bounds.Width || bounds.Height != Bounds.Height;
			Bounds = bounds;
			if (resized) OnSizeAllocated(bounds.Width, bounds.Height);
		}

		protected virtual void OnSizeAllocated(double width, double height) { }

		public IList<Behavior> Behaviors { get; }
		public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

		public VisualElement()
		{
			var behaviors = new ObservableCollection<Behavior>();
			behaviors.CollectionChanged += (s, e) =>
			{
				foreach (Behavior b in e.OldItems ?? new Behavior[0]) b.DetachFrom(this);
				foreach (Behavior b in e.NewItems ?? new Behavior[0]) b.AttachTo(this);
			};
			Behaviors = behaviors;
		}
	}

	public class View : VisualElement
	{
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

		public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
		public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
		public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

		public IList<IGestureRecognizer> GestureRecognizers { get; }

		public View()
		{
			var gestures = new ObservableCollection<IGestureRecognizer>();
			gestures.CollectionChanged += (s, e) =>
			{
				foreach (var g in (e.NewItems ?? new object[0]).OfType<Element>()) g.Parent = this;
				foreach (var g in (e.OldItems ?? new object[0]).OfType<Element>()) g.Parent = null;
			};
			GestureRecognizers = gestures;
		}

		internal override IEnumerable<Element> LogicalChildren => GestureRecognizers.OfType<Element>();
	}
}
