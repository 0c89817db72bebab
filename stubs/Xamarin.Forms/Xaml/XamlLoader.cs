// Stands in for Xamarin.Forms.Xaml's run-time XAML reader: elements, attributes, property elements, markup extensions, resources, names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
	class XamlLoader
	{
		const BindingFlags StaticMembers = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		readonly Assembly _local;
		readonly object _root;
		readonly List<object> _ancestors;
		readonly Dictionary<string, object> _names = new Dictionary<string, object>();
		readonly Dictionary<string, object> _outerNames;

		public XamlLoader(Assembly local, object root, IEnumerable<object> ancestors = null, Dictionary<string, object> outerNames = null)
		{
			_local = local; _root = root; _ancestors = new List<object>(ancestors ?? Enumerable.Empty<object>()); _outerNames = outerNames;
		}

		public void Fill(object root, XElement element)
		{
			var name = (string)element.Attribute(XName.Get("Name", Extensions.XNs));
			if (name != null) _names[name] = root;
			Populate(root, element);
			if (root is Element e) e.NameScope = _names;
		}

		object Create(XElement element)
		{
			var type = ResolveType(element.Name) ?? throw Error(element, $"Unknown type {element.Name}");
			object value;
			if (type == typeof(DataTemplate))
			{
				var content = element.Elements().FirstOrDefault();
				var ancestors = _ancestors.ToList();
				value = new DataTemplate(content == null ? (Func<object>)null : () =>
				{
					var loader = new XamlLoader(_local, _root, ancestors, _names);
					var made = loader.Create(content);
					if (made is Element e) e.NameScope = loader._names;
					return made;
				});
			}
			else if (!element.HasElements && type.GetConstructor(Type.EmptyTypes) == null || type == typeof(string))
				value = Extensions.ConvertString(element.Value, type) ?? throw Error(element, $"Cannot make a {type.Name} from \"{element.Value}\"");
			else
			{
				// An object is built only through its parameterless constructor. Xamarin.Forms
				// also honours x:Arguments and x:FactoryMethod, but they are not read here:
				// x:FactoryMethod is skipped with the other x: attributes, and an x:Arguments
				// child is taken as content and fails as an unknown type.
				value = Activator.CreateInstance(type);
				Populate(value, element);
			}
			var name = (string)element.Attribute(XName.Get("Name", Extensions.XNs));
			if (name != null)
			{
				_names[name] = value;
				_root.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.SetValue(_root, value);
			}
			return value;
		}

		void Populate(object target, XElement element)
		{
			_ancestors.Add(target);
			try
			{
				bool IsProperty(XElement c) => c.Name.LocalName.Contains('.');
				// resources first, so that attributes may use them
				foreach (var child in element.Elements().Where(c => IsProperty(c) && c.Name.LocalName.EndsWith(".Resources")))
					SetPropertyElement(target, child);
				foreach (var attribute in element.Attributes())
				{
					var ns = attribute.Name.NamespaceName;
					if (attribute.IsNamespaceDeclaration || ns == Extensions.XNs || (ns != "" && !ns.StartsWith("clr-namespace:") && ns != Extensions.FormsNs))
						continue;
					var (owner, name) = SplitMember(attribute.Name.LocalName, ns == "" ? element.GetDefaultNamespace() : attribute.Name.Namespace, target, attribute);
					SetMember(target, owner, name, Value(attribute.Value, element, target, name), attribute);
				}
				var content = new List<XElement>();
				foreach (var child in element.Elements())
				{
					if (!IsProperty(child)) content.Add(child);
					else if (!child.Name.LocalName.EndsWith(".Resources")) SetPropertyElement(target, child);
				}
				if (content.Count > 0)
				{
					if (target is IList || target is IDictionary) AddItems(target, content);
					else SetContent(target, ContentProperty(target, element), content, element);
				}
				else if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && ContentProperty(target, null) is string text)
					SetMember(target, null, text, element.Value.Trim(), element);
			}
			finally { _ancestors.RemoveAt(_ancestors.Count - 1); }
		}

		static string ContentProperty(object target, XElement element)
		{
			var name = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
			if (name == null && element != null) throw Error(element, $"{target.GetType().Name} has no content property");
			return name;
		}

		void SetPropertyElement(object target, XElement property)
		{
			var (owner, name) = SplitMember(property.Name.LocalName, property.Name.Namespace, target, property);
			var children = property.Elements().ToList();
			if (children.Count == 0) SetMember(target, owner, name, property.Value.Trim(), property);
			else SetContent(target, name, children, property, owner);
		}

		// children given to a property: added when the property holds a list/dictionary that they are items of, else set
		void SetContent(object target, string name, List<XElement> children, XElement context, Type owner = null)
		{
			var clr = owner == null ? Property(target.GetType(), name) : null;
			var current = clr?.CanRead == true ? clr.GetValue(target) : null;
			if (current is IList || current is IDictionary)
			{
				var values = children.Select(c => (c, Create(c))).ToList();
				if (values.Count == 1 && clr.GetSetMethod() != null && clr.PropertyType.IsInstanceOfType(values[0].Item2))
					clr.SetValue(target, values[0].Item2);
				else
					AddItems(current, values);
				return;
			}
			if (children.Count != 1) throw Error(context, $"{name} takes one element");
			SetMember(target, owner, name, Provide(Create(children[0]), target, name), context);
		}

		void AddItems(object list, List<XElement> children) => AddItems(list, children.Select(c => (c, Create(c))).ToList());

		void AddItems(object list, List<(XElement element, object value)> items)
		{
			foreach (var (element, value) in items)
			{
				var item = Provide(value, list, null);
				if (list is IDictionary dictionary)
				{
					// A dictionary item without x:Key throws here. A Xamarin.Forms
					// ResourceDictionary also accepts an implicit Style with no key and stores it
					// under its TargetType.
					var key = (string)element.Attribute(XName.Get("Key", Extensions.XNs)) ?? throw Error(element, "A resource needs an x:Key");
					dictionary[key] = item;
				}
				else ((IList)list).Add(item);
			}
		}

		(Type owner, string name) SplitMember(string localName, XNamespace ns, object target, XObject context)
		{
			var dot = localName.LastIndexOf('.');
			if (dot < 0) return (null, localName);
			var owner = ResolveType(ns + localName.Substring(0, dot)) ?? throw Error(context, $"Unknown type {localName.Substring(0, dot)}");
			return (owner.IsInstanceOfType(target) ? null : owner, localName.Substring(dot + 1));
		}

		static PropertyInfo Property(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (p != null) return p;
			}
			return null;
		}

		static BindableProperty FindBindable(Type type, string name)
			=> (type.GetField(name + "Property", StaticMembers)?.GetValue(null) ?? type.GetProperty(name + "Property", StaticMembers)?.GetValue(null)) as BindableProperty;

		// owner != null: an attached property (prism:ViewModelLocator.AutowireViewModel ...)
		void SetMember(object target, Type owner, string name, object value, XObject context)
		{
			var bindable = target as BindableObject;
			var bp = bindable == null ? null : FindBindable(owner ?? target.GetType(), name);
			var clr = owner == null ? Property(target.GetType(), name) : null;
			if (bp == null && clr == null) throw Error(context, $"{(owner ?? target.GetType()).Name} has no property {name}");
			var type = clr?.PropertyType ?? bp.ReturnType;
			if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(type))
			{
				if (bp == null) throw Error(context, $"{name} is not bindable");
				bindable.SetBinding(bp, binding);
				return;
			}
			try
			{
				if (value is string s && type != typeof(string) && type != typeof(object))
					value = Extensions.ConvertString(s, type, clr) ?? throw Error(context, $"Cannot convert \"{s}\" to {type.Name} for {name}");
				if (bp != null) bindable.SetValue(bp, value);
				else if (clr.CanWrite) clr.SetValue(target, BindableObject.ConvertTo(value, type));
				else if (clr.GetValue(target) is IList list) list.Add(value);
				else throw Error(context, $"{name} is read-only");
			}
			catch (Exception e) when (!(e is XamlParseException)) { throw Error(context, $"Cannot set {name}: {e.Message}", e); }
		}

		object Provide(object value, object target, string property)
			=> value is IMarkupExtension ext && !(value is BindingBase) ? ext.ProvideValue(new Services(_root, target, property)) : value;

		// ----- markup extensions: {Binding ...}, {StaticResource k}, {x:Reference n}, {prefix:Custom ...}

		object Value(string text, XElement context, object target, string property)
		{
			if (!text.TrimStart().StartsWith("{")) return text;
			var i = 0;
			return Markup(text.Trim(), ref i, context, target, property);
		}

		object Markup(string s, ref int i, XElement context, object target, string property)
		{
			i++; // '{'
			var start = i;
			while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
			var fullName = s.Substring(start, i - start);
			var positional = new List<object>();
			var named = new List<(string, object)>();
			while (i < s.Length && s[i] != '}')
			{
				while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
				if (i >= s.Length || s[i] == '}') break;
				string key = null;
				var eq = s.IndexOf('=', i);
				var stop = s.IndexOfAny(new[] { ',', '}', '{', '\'' }, i);
				if (eq > 0 && (stop < 0 || eq < stop)) { key = s.Substring(i, eq - i).Trim(); i = eq + 1; while (char.IsWhiteSpace(s[i])) i++; }
				object value;
				if (s[i] == '{') value = Markup(s, ref i, context, target, property);
				else if (s[i] == '\'') { var end = s.IndexOf('\'', i + 1); value = s.Substring(i + 1, end - i - 1); i = end + 1; }
				else
				{
					var end = s.IndexOfAny(new[] { ',', '}' }, i);
					value = s.Substring(i, end - i).Trim();
					i = end;
				}
				if (key == null) positional.Add(value); else named.Add((key, value));
			}
			i++; // '}'

			var colon = fullName.IndexOf(':');
			XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(fullName.Substring(0, colon));
			var name = fullName.Substring(colon + 1);
			string First(string key) => (string)(named.FirstOrDefault(n => n.Item1 == key).Item2 ?? positional.FirstOrDefault());

			if (ns == Extensions.FormsNs && name == "Binding")
			{
				var binding = new Binding(First("Path"));
				foreach (var (key, value) in named.Where(n => n.Item1 != "Path"))
					SetMember(binding, null, key, value, context);
				return binding;
			}
			if (ns == Extensions.FormsNs && name == "StaticResource")
				return Resource(First("Key"), context);
			if (ns == Extensions.XNs && name == "Reference")
			{
				var refName = First("Name");
				return _names.TryGetValue(refName, out var found) || _outerNames?.TryGetValue(refName, out found) == true
					? found : throw Error(context, $"No element named {refName}");
			}
			var extType = ResolveType(ns + (name + "Extension")) ?? ResolveType(ns + name) ?? throw Error(context, $"Unknown markup extension {fullName}");
			var ext = Activator.CreateInstance(extType);
			if (positional.Count > 0) SetMember(ext, null, ContentProperty(ext, context), positional[0], context);
			foreach (var (key, value) in named) SetMember(ext, null, key, value, context);
			return Provide(ext, target, property);
		}

		object Resource(string key, XElement context)
		{
			for (var i = _ancestors.Count - 1; i >= 0; i--)
			{
				var dictionary = _ancestors[i] as ResourceDictionary ?? (_ancestors[i] as VisualElement)?.Resources ?? (_ancestors[i] as Application)?.Resources;
				if (dictionary != null && dictionary.TryGetResource(key, out var value)) return value;
			}
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetResource(key, out var appValue)) return appValue;
			throw Error(context, $"StaticResource not found for key {key}");
		}

		// xmlns: the Forms schema -> Xamarin.Forms, "clr-namespace:N[;assembly=A]" -> N.Name in A or any loaded/referenced assembly
		Type ResolveType(XName name)
		{
			var key = name.NamespaceName + "|" + name.LocalName + "|" + _local.FullName;
			lock (_types) if (_types.TryGetValue(key, out var cached)) return cached;
			Type type = null;
			var ns = name.NamespaceName;
			// The x: namespace maps to no type here. So elements such as x:String or x:Int32, and
			// the extensions x:Static, x:Type, x:Null and x:Array, end in an unknown-type error,
			// though Xamarin.Forms supports them. Only x:Reference is handled, by name, in Markup.
			if (ns == Extensions.FormsNs) type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
			else if (ns.StartsWith("clr-namespace:"))
			{
				var parts = ns.Substring("clr-namespace:".Length).Split(';');
				var full = parts[0].Trim() + "." + name.LocalName;
				var assemblyName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);
				var candidates = new List<Assembly>();
				if (assemblyName != null) try { candidates.Add(Assembly.Load(new AssemblyName(assemblyName))); } catch (Exception) { }
				candidates.Add(_local);
				candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());
				type = candidates.Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
				if (type == null)
					foreach (var reference in _local.GetReferencedAssemblies())
					{
						try { type = Assembly.Load(reference).GetType(full); } catch (Exception) { }
						if (type != null) break;
					}
			}
			lock (_types) _types[key] = type;
			return type;
		}

		static XamlParseException Error(XObject context, string message, Exception inner = null)
		{
			var line = context as System.Xml.IXmlLineInfo;
			return new XamlParseException(line?.HasLineInfo() == true ? $"Position {line.LineNumber}:{line.LinePosition}. {message}" : message, inner);
		}

		class Services : IServiceProvider, IProvideValueTarget, IRootObjectProvider
		{
			public Services(object root, object target, object property) { RootObject = root; TargetObject = target; TargetProperty = property; }
			public object RootObject { get; }
			public object TargetObject { get; }
			public object TargetProperty { get; }
			public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
		}
	}
}
