// Stands in for Prism.Core's BindableBase and Prism.Forms' ViewModelLocator (Prism.Mvvm).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
	public abstract class BindableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
			storage = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	// prism:ViewModelLocator.AutowireViewModel="True": the view gets the view model registered for its type (RegisterTypeForNavigation<TView, TViewModel>),
	// resolved from the application's container with a navigation service of its own page
	public static class ViewModelLocator
	{
		internal static readonly ConcurrentDictionary<Type, Type> ViewModelTypes = new ConcurrentDictionary<Type, Type>();

		public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
			propertyChanged: (bindable, oldValue, newValue) => { if ((bool)newValue) Autowire(bindable); });

		public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);
		public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

		/// <summary>
		/// Only views registered with a view model type are wired. Prism also finds one by naming
		/// convention. Here nothing happens when the type is unregistered or the application is not
		/// a PrismApplication.
		/// </summary>
		static void Autowire(BindableObject view)
		{
			if (!ViewModelTypes.TryGetValue(view.GetType(), out var viewModelType) || !(Application.Current is Unity.PrismApplication app)) return;
			view.BindingContext = app.ResolveViewModel(viewModelType, view as Page);
		}
	}
}
