// Stands in for Xamarin.Forms ImageSource (file, stream), TypeConverter and ResourceDictionary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public abstract class ImageSource : Element
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };
		public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
		/// <summary>
		/// Every string becomes a FileImageSource here, whereas Xamarin.Forms turns an absolute URI
		/// that is not a file URI into a UriImageSource.
		/// </summary>
		public static implicit operator ImageSource(string source) => FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
		public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
		public override string ToString() => "File: " + File;
	}

	public sealed class StreamImageSource : ImageSource
	{
		public Func<CancellationToken, Task<Stream>> Stream { get; set; }
		public override string ToString() => "Stream";
	}

	public abstract class TypeConverter
	{
		public virtual object ConvertFromInvariantString(string value) => throw new NotImplementedException();
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Interface)]
	public sealed class TypeConverterAttribute : Attribute
	{
		public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; ConverterType = type; }
		public string ConverterTypeName { get; }
		internal Type ConverterType { get; }
	}

	public sealed class ImageSourceConverter : TypeConverter
	{
		/// <summary>
		/// Null gives null here, where Xamarin.Forms throws InvalidOperationException.
		/// </summary>
		public override object ConvertFromInvariantString(string value) => value == null ? null : (ImageSource)value;
	}

	public class ResourceDictionary : Dictionary<string, object>
	{
		public bool TryGetResource(string key, out object value) => TryGetValue(key, out value);
	}
}
