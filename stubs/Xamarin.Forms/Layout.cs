// Stands in for Xamarin.Forms layouts: Layout<T>, StackLayout, Grid, AbsoluteLayout, ContentView, ScrollView (children held, not measured).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
	// a child list that makes its owner the parent of what it holds
	public class ElementCollection<T> : ObservableCollection<T> where T : Element
	{
		readonly Element _owner;
		internal ElementCollection(Element owner) { _owner = owner; }
		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.AddChild(item); }
		protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); _owner.RemoveChild(item); }
		protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); _owner.RemoveChild(old); _owner.AddChild(item); }
		protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var item in old) _owner.RemoveChild(item); }
	}

	public abstract class Layout : View
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

		// headless: nothing is measured or arranged; the layout's own code places children only if a host asks
		protected abstract void LayoutChildren(double x, double y, double width, double height);
		/// <summary>
		/// This does nothing here, whereas Xamarin.Forms invalidates the layout and runs its
		/// children's layout again.
		/// </summary>
		public void ForceLayout() { }
		/// <summary>
		/// The region is passed through unchanged here, whereas Xamarin.Forms first shrinks and
		/// places it by the child's Margin and its HorizontalOptions and VerticalOptions.
		/// </summary>
		public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region) => child.Layout(region);
	}

	[ContentProperty("Children")]
	public abstract class Layout<T> : Layout where T : View
	{
		protected Layout() { Children = new ElementCollection<T>(this); }
		public IList<T> Children { get; protected set; }
		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children);
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
		public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		protected override void LayoutChildren(double x, double y, double width, double height) { }
	}

	[ContentProperty("Content")]
	public class ContentView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
			propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		internal override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Concat(new[] { Content });
		protected override void LayoutChildren(double x, double y, double width, double height) { }
	}

	[ContentProperty("Content")]
	public class ScrollView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
			propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		internal override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Concat(new[] { Content });
		protected override void LayoutChildren(double x, double y, double width, double height) { }
	}

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
		public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
		public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
	}

	public sealed class RowDefinitionCollection : List<RowDefinition> { }
	public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);

		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
		public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
		public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();

		public Grid() { Children = new GridChildren(this); }
		public new IGridList<View> Children { get => (IGridList<View>)base.Children; private set => base.Children = value; }
		protected override void LayoutChildren(double x, double y, double width, double height) { }

		public interface IGridList<T> : IList<T> where T : View
		{
			void Add(View view, int left, int top);
		}

		class GridChildren : ElementCollection<View>, IGridList<View>
		{
			public GridChildren(Grid owner) : base(owner) { }

			/// <summary>
			/// A negative left or top is stored as it is here, whereas Xamarin.Forms throws
			/// ArgumentOutOfRangeException before it adds the view.
			/// </summary>
			public void Add(View view, int left, int top)
			{
				SetColumn(view, left);
				SetRow(view, top);
				Add(view);
			}
		}
	}

	public class AbsoluteLayout : Layout<View>
	{
		public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));
		public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

		public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
		public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

		public const double AutoSize = -1;
		public AbsoluteLayout() { Children = new AbsoluteChildren(this); }
		public new IAbsoluteList<View> Children { get => (IAbsoluteList<View>)base.Children; private set => base.Children = value; }
		protected override void LayoutChildren(double x, double y, double width, double height) { }

		public interface IAbsoluteList<T> : IList<T> where T : View
		{
			void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
		}

		class AbsoluteChildren : ElementCollection<View>, IAbsoluteList<View>
		{
			public AbsoluteChildren(AbsoluteLayout owner) : base(owner) { }
			public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
			{
				SetLayoutBounds(view, bounds); SetLayoutFlags(view, flags); Add(view);
			}
		}
	}
}
