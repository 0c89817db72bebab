// Stands in for Xamarin.Forms ListView, cells and DataTemplate: one templated cell per item, tapping a row, pull-to-refresh state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class DataTemplate
	{
		readonly Func<object> _loadTemplate;
		public DataTemplate() { }
		public DataTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate; }
		public object CreateContent() => _loadTemplate?.Invoke() ?? throw new InvalidOperationException("The DataTemplate has no content.");
	}

	public abstract class Cell : Element
	{
		// a group's header cell when the list is grouped
		public bool IsGroupHeader { get; internal set; }
	}

	[ContentProperty("View")]
	public class ViewCell : Cell
	{
		View _view;
		public View View
		{
			get => _view;
			set { RemoveChild(_view); _view = value; AddChild(value); }
		}
		internal override IEnumerable<Element> LogicalChildren => _view == null ? base.LogicalChildren : base.LogicalChildren.Concat(new[] { _view });
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public ItemTappedEventArgs(object item) { Item = item; }
		public object Item { get; }
	}

	public class ListView : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).SourceChanged((IEnumerable)o, (IEnumerable)n));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
		public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
			propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
		public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
		public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
		public BindingBase GroupDisplayBinding { get; set; }
		public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
		public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
		public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

		public event EventHandler<ItemTappedEventArgs> ItemTapped;

		readonly List<Cell> _cells = new List<Cell>();
		readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();

		// the cells on screen: one per item (grouped: each group's header cell, then its items' cells)
		internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_cells);

		void SourceChanged(IEnumerable old, IEnumerable items) => Rebuild();

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

		void Watch(object list)
		{
			if (list is INotifyCollectionChanged n) { n.CollectionChanged += OnCollectionChanged; _watched.Add(n); }
		}

		/// <summary>
		/// Every call drops all cells and makes a new cell for each item, unsubscribing from the
		/// old collections first; Xamarin.Forms ListView instead updates only the rows a collection
		/// change touches and makes cells as rows are shown.
		/// </summary>
		void Rebuild()
		{
			foreach (var n in _watched) n.CollectionChanged -= OnCollectionChanged;
			_watched.Clear();
			foreach (var cell in _cells) RemoveChild(cell);
			_cells.Clear();
			var source = ItemsSource;
			if (source == null) return;
			Watch(source);
			foreach (var item in source)
			{
				if (!IsGroupingEnabled) { _cells.Add(MakeCell(ItemTemplate, item, false)); continue; }
				_cells.Add(MakeCell(null, item, true));
				Watch(item);
				foreach (var child in (IEnumerable)item ?? new object[0])
					_cells.Add(MakeCell(ItemTemplate, child, false));
			}
		}

		Cell MakeCell(DataTemplate template, object item, bool header)
		{
			Cell cell = template?.CreateContent() as Cell;
			if (cell == null)
			{
				var text = new TextCell();
				if (header && GroupDisplayBinding != null) text.SetBinding(TextCell.TextProperty, ((Binding)GroupDisplayBinding).Clone());
				else text.Text = item?.ToString();
				cell = text;
			}
			cell.IsGroupHeader = header;
			cell.BindingContext = item;
			cell.Parent = this;
			return cell;
		}

		// the user taps a row
		public void SendItemTapped(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
	}
}
