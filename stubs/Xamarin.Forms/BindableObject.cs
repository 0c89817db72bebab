// Stands in for Xamarin.Forms BindableObject / BindableProperty: property values, defaults, change callbacks, bindings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

	public sealed class BindableProperty
	{
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

		public string PropertyName { get; private set; }
		public Type ReturnType { get; private set; }
		public Type DeclaringType { get; private set; }
		public object DefaultValue { get; private set; }
		public BindingMode DefaultBindingMode { get; private set; }
		internal BindingPropertyChangedDelegate Changed;

		/// <summary>
		/// Nothing is validated here. Xamarin throws ArgumentNullException for a null name, return
		/// type or declaring type, and ArgumentException for a default value that does not match
		/// the return type; this stub stores them as given.
		/// </summary>
		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
			BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
		{
			if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
				defaultValue = Activator.CreateInstance(returnType);
			return new BindableProperty
			{
				PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
				DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
				Changed = propertyChanged
			};
		}

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
			BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
			=> Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);

		public override string ToString() => DeclaringType.Name + "." + PropertyName;
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		public static readonly BindableProperty BindingContextProperty =
			BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
				propertyChanged: (b, o, n) => b.OnBindingContextChanged());

		class Slot { public object Value; public bool IsSet; public bool Inherited; public BindingBase Binding; }

		readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get => GetValue(BindingContextProperty);
			set => SetValue(BindingContextProperty, value);
		}

		Slot GetSlot(BindableProperty property, bool create)
		{
			if (!_slots.TryGetValue(property, out var slot) && create)
				_slots[property] = slot = new Slot();
			return slot;
		}

		public object GetValue(BindableProperty property)
		{
			if (property == null) throw new ArgumentNullException(nameof(property));
			var slot = GetSlot(property, false);
			return slot != null && slot.IsSet ? slot.Value : property.DefaultValue;
		}

		public void SetValue(BindableProperty property, object value)
		{
			if (property == null) throw new ArgumentNullException(nameof(property));
			// like Xamarin, a value set from code replaces a one-way binding
			var slot = GetSlot(property, false);
			var mode = slot?.Binding?.RealizedMode(property);
			if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) { slot.Binding.Unapply(); slot.Binding = null; }
			SetValueCore(property, value, false, true);
		}

		// fromBinding: the value comes from the binding's source (do not push it back); a plain SetValue keeps one/two-way bindings
		internal void SetValueCore(BindableProperty property, object value, bool fromBinding, bool pushToSource, bool inherited = false)
		{
			value = ConvertTo(value, property.ReturnType);
			var slot = GetSlot(property, true);
			var old = GetValue(property);
			bool same = Equals(old, value);
			slot.Value = value;
			slot.IsSet = true;
			slot.Inherited = inherited;
			if (same) return;
			Changed(property, old, value);
			if (!fromBinding && pushToSource && slot.Binding != null)
				slot.Binding.TargetChanged(this, property, value);
		}

		void Changed(BindableProperty property, object old, object value)
		{
			OnPropertyChanged(property.PropertyName);
			property.Changed?.Invoke(this, old, value);
		}

		internal static object ConvertTo(object value, Type type)
		{
			if (value == null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target == typeof(string)) return value.ToString();
			if (target.IsEnum)
				return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
			if (value is string str)
			{
				var converted = Xaml.Extensions.ConvertString(str, target);
				if (converted != null) return converted;
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
			var op = target.GetMethod("op_Implicit", new[] { value.GetType() });
			if (op != null) return op.Invoke(null, new[] { value });
			throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {type.Name}");
		}

		// BindingContext inheritance: a child that has no BindingContext of its own takes its parent's
		internal void SetInheritedBindingContext(object value)
		{
			var slot = GetSlot(BindingContextProperty, false);
			if (slot?.Binding != null) { slot.Binding.Apply(this, BindingContextProperty); return; }
			if (slot != null && slot.IsSet && !slot.Inherited) return;
			SetValueCore(BindingContextProperty, value, true, false, true);
		}

		protected virtual void OnBindingContextChanged()
		{
			foreach (var slot in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
				if (slot.Value.Binding != null && slot.Key != BindingContextProperty)
					slot.Value.Binding.Apply(this, slot.Key);
			BindingContextChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		/// <summary>
		/// Xamarin throws ArgumentNullException at once for a null property or binding. Here a null
		/// binding first unapplies and drops the old one, and then fails with
		/// NullReferenceException in Apply.
		/// </summary>
		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			var slot = GetSlot(targetProperty, true);
			slot.Binding?.Unapply();
			slot.Binding = binding;
			binding.Apply(this, targetProperty);
		}

	}
}
