// Stands in for Xamarin.Forms Binding / BindingBase / IValueConverter: paths over INotifyPropertyChanged, modes, converters.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class BindingBase
	{
		public BindingMode Mode { get; set; }
		public string StringFormat { get; set; }
		internal BindingMode RealizedMode(BindableProperty property) => Mode == BindingMode.Default ? property.DefaultBindingMode : Mode;
		internal abstract void Apply(BindableObject target, BindableProperty property);
		internal abstract void Unapply();
		internal abstract void TargetChanged(BindableObject target, BindableProperty property, object value);
	}

	public sealed class Binding : BindingBase
	{
		public const string SelfPath = ".";
		/// <summary>
		/// These setters can be used at any time. Xamarin's Binding throws
		/// InvalidOperationException when Path, Mode, Source or the converter settings change after
		/// it is applied. Here a changed Path is only picked up by the next Apply, PushToTarget or
		/// TargetChanged, and the existing subscriptions stay as they were.
		/// </summary>
		public string Path { get; set; }
		public object Source { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }

		BindableObject _target;
		BindableProperty _property;
		object _source;
		readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
		bool _updating;

		public Binding() { }

		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
			object converterParameter = null, string stringFormat = null, object source = null)
		{
			Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
			StringFormat = stringFormat; Source = source;
		}

		// a binding serves one target; the same description is copied for each further one
		internal Binding Clone() => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);

		BindingMode EffectiveMode => RealizedMode(_property);

		string[] Parts => string.IsNullOrWhiteSpace(Path) || Path.Trim() == SelfPath
			? new string[0] : Path.Trim().Split('.');

		internal override void Apply(BindableObject target, BindableProperty property)
		{
			var source = Source ?? (property == BindableObject.BindingContextProperty
				? (target as Element)?.Parent?.BindingContext : target.BindingContext);
			if (_target == target && _property == property && ReferenceEquals(source, _source) && _subscriptions.Count > 0)
				return;
			Unapply();
			_target = target; _property = property; _source = source;
			Subscribe();
			if (EffectiveMode == BindingMode.OneWayToSource)
				TargetChanged(target, property, target.GetValue(property));
			else
				PushToTarget();
		}

		internal override void Unapply()
		{
			foreach (var (obj, handler) in _subscriptions) obj.PropertyChanged -= handler;
			_subscriptions.Clear();
			_source = null;
		}

		// listen to every object along the path, so that a change anywhere re-reads the value
		void Subscribe()
		{
			foreach (var (obj, handler) in _subscriptions) obj.PropertyChanged -= handler;
			_subscriptions.Clear();
			if (EffectiveMode == BindingMode.OneTime || EffectiveMode == BindingMode.OneWayToSource) return;
			var parts = Parts;
			object current = _source;
			for (int i = 0; i < parts.Length && current != null; i++)
			{
				if (current is INotifyPropertyChanged npc)
				{
					var name = PropertyName(parts[i]);
					PropertyChangedEventHandler handler = (s, e) =>
					{
						if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || e.PropertyName == name + "[]")
						{
							Subscribe();
							PushToTarget();
						}
					};
					// The handler is held strongly, so each source on the path keeps this binding
					// and its target reachable until Unapply or the next Subscribe removes it.
					// Xamarin subscribes through weak proxies instead.
					npc.PropertyChanged += handler;
					_subscriptions.Add((npc, handler));
				}
				current = Read(current, parts[i]);
			}
		}

		static string PropertyName(string part)
		{
			var i = part.IndexOf('[');
			return i < 0 ? part : (i == 0 ? "Item" : part.Substring(0, i));
		}

		// The most derived property of that name: a property hidden with `new` is not ambiguous.
		static PropertyInfo Property(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (p != null) return p;
			}
			return null;
		}

		static object Read(object obj, string part)
		{
			if (obj == null) return null;
			var name = PropertyName(part);
			var i = part.IndexOf('[');
			if (i > 0) { obj = Read(obj, name); name = "Item"; }
			if (obj == null) return null;
			if (i < 0)
			{
				var p = Property(obj.GetType(), name);
				if (p == null || p.GetIndexParameters().Length > 0) return null;
				return p.GetValue(obj);
			}
			var index = part.Substring(i + 1, part.IndexOf(']') - i - 1);
			foreach (var p in obj.GetType().GetRuntimeProperties())
			{
				var ps = p.GetIndexParameters();
				if (p.Name != "Item" || ps.Length != 1) continue;
				try { return p.GetValue(obj, new[] { BindableObject.ConvertTo(index, ps[0].ParameterType) }); }
				catch (FormatException) { }
			}
			return null;
		}

		void PushToTarget()
		{
			if (_updating || _target == null) return;
			var parts = Parts;
			object value = _source;
			bool found = true;
			foreach (var part in parts)
			{
				if (value == null) { found = false; break; }
				value = Read(value, part);
			}
			if (!found) value = _property.DefaultValue;
			else
			{
				if (Converter != null)
					value = Converter.Convert(value, _property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
				if (StringFormat != null && value != null)
					value = string.Format(StringFormat, value);
			}
			_updating = true;
			// A value the target property cannot take is dropped without a trace, and the target
			// keeps its old value because SetValueCore converts before storing. Xamarin likewise
			// leaves the target unchanged but logs a binding warning.
			try { _target.SetValueCore(_property, value, true, false); }
			catch (Exception e) when (e is InvalidCastException || e is FormatException) { }
			finally { _updating = false; }
		}

		internal override void TargetChanged(BindableObject target, BindableProperty property, object value)
		{
			var mode = EffectiveMode;
			if (_updating || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
			var parts = Parts;
			if (parts.Length == 0 || _source == null) return;
			object owner = _source;
			for (int i = 0; i < parts.Length - 1 && owner != null; i++) owner = Read(owner, parts[i]);
			if (owner == null) return;
			var last = parts[parts.Length - 1];
			if (last.Contains("[")) return;
			var p = Property(owner.GetType(), last);
			if (p == null || !p.CanWrite) return;
			if (Converter != null)
				value = Converter.ConvertBack(value, p.PropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
			_updating = true;
			try { p.SetValue(owner, BindableObject.ConvertTo(value, p.PropertyType)); }
			catch (Exception e) when (e is InvalidCastException || e is FormatException) { }
			finally { _updating = false; }
		}
	}
}
