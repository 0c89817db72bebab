// Stands in for Xamarin.Forms.Xaml's loader (LoadFromXaml): builds an x:Class instance from its embedded .xaml at run time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
	public static partial class Extensions
	{
		internal const string FormsNs = "http://xamarin.com/schemas/2014/forms";
		internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

		static readonly Dictionary<Assembly, Dictionary<string, string>> _xamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();

		// what the generated InitializeComponent calls: fills the instance from the embedded .xaml whose x:Class is callingType
		public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
		{
			Dictionary<string, string> map;
			lock (_xamlByClass)
			{
				// Reads every embedded .xaml of an assembly once and indexes it by its x:Class;
				// Xamarin.Forms instead finds the resource named for the type through
				// XamlResourceIdAttribute.
				if (!_xamlByClass.TryGetValue(callingType.Assembly, out map))
					_xamlByClass[callingType.Assembly] = map = ReadXamlResources(callingType.Assembly);
			}
			if (!map.TryGetValue(callingType.FullName, out var xaml))
				throw new XamlParseException($"No embedded .xaml has x:Class=\"{callingType.FullName}\".");
			return LoadFromXaml(view, xaml, callingType.Assembly);
		}

		public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml) => LoadFromXaml(view, xaml, view.GetType().Assembly);

		static TXaml LoadFromXaml<TXaml>(TXaml view, string xaml, Assembly local)
		{
			var root = XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root;
			new XamlLoader(local, view).Fill(view, root);
			return view;
		}

		static Dictionary<string, string> ReadXamlResources(Assembly assembly)
		{
			var map = new Dictionary<string, string>();
			foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
			{
				using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
				{
					var text = reader.ReadToEnd();
					var cls = (string)XDocument.Parse(text).Root.Attribute(XName.Get("Class", XNs));
					if (cls != null) map[cls] = text;
				}
			}
			return map;
		}

		// attribute text -> value of the property's type; null when the type has no text form here
		internal static object ConvertString(string value, Type type, MemberInfo member = null)
		{
			var converter = member?.GetCustomAttribute<TypeConverterAttribute>() ?? type.GetCustomAttribute<TypeConverterAttribute>();
			if (converter != null)
				return ((TypeConverter)Activator.CreateInstance(converter.ConverterType)).ConvertFromInvariantString(value);
			type = Nullable.GetUnderlyingType(type) ?? type;
			var text = value.Trim();
			if (type == typeof(string) || type == typeof(object)) return value;
			if (type.IsEnum) return Enum.Parse(type, text, true);
			if (type == typeof(bool)) return bool.Parse(text);
			if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			if (type == typeof(Color) && text.StartsWith("#")) return Color.FromHex(text);
			if (type == typeof(Thickness))
			{
				var n = Numbers(text);
				return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
			}
			if (type == typeof(GridLength))
			{
				if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
				if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
				return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
			}
			// named static members (Color.Red, LayoutOptions.FillAndExpand ...)
			var named = (object)type.GetField(text, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
				?? type.GetProperty(text, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
			if (named != null && type.IsInstanceOfType(named)) return named;
			// implicit string conversions (ImageSource ...)
			var op = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(string));
			return op?.Invoke(null, new object[] { value });
		}

		static double[] Numbers(string text) => text.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
	}
}
