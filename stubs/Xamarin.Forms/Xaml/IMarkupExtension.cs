// Stands in for Xamarin.Forms.Xaml markup extension interfaces and the services the loader hands them.
using System;

namespace Xamarin.Forms.Xaml
{
	public interface IMarkupExtension
	{
		object ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IMarkupExtension<out T> : IMarkupExtension
	{
		new T ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IProvideValueTarget
	{
		object TargetObject { get; }
		object TargetProperty { get; }
	}

	public interface IRootObjectProvider
	{
		object RootObject { get; }
	}

	public class XamlParseException : Exception
	{
		public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
	}
}
