// Stands in for Xamarin.Forms value types and enums: Color, Thickness, LayoutOptions, GridLength, Rectangle, alignments.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public struct Color
	{
		readonly bool _isSet;
		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }

		public Color(double r, double g, double b, double a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); _isSet = true; }
		public Color(double r, double g, double b) : this(r, g, b, 1) { }

		static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

		/// <summary>
		/// This gives 0 for R, G, B and A here, whereas the Xamarin.Forms Color.Default reports -1
		/// for each channel.
		/// </summary>
		public static Color Default => default(Color);
		public bool IsDefault => !_isSet;
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color White = new Color(1, 1, 1);
		public static readonly Color Red = new Color(1, 0, 0);
		public static readonly Color Green = FromRgb(0, 128, 0);
		public static readonly Color Yellow = new Color(1, 1, 0);
		public static readonly Color Aqua = new Color(0, 1, 1);

		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

		// "#rgb", "#argb", "#rrggbb", "#aarrggbb"
		public static Color FromHex(string hex)
		{
			hex = hex?.Trim().TrimStart('#') ?? "";
			if (hex.Length == 3 || hex.Length == 4)
			{
				var expanded = "";
				foreach (var c in hex) expanded += new string(c, 2);
				hex = expanded;
			}
			if (hex.Length == 6) hex = "ff" + hex;
			if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
				return Default;
			return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24) & 255);
		}

		public override bool Equals(object obj) => obj is Color c && c._isSet == _isSet && c.R == R && c.G == G && c.B == B && c.A == A;
		public override int GetHashCode() => (R, G, B, A, _isSet).GetHashCode();
		public static bool operator ==(Color a, Color b) => a.Equals(b);
		public static bool operator !=(Color a, Color b) => !a.Equals(b);
		/// <summary>
		/// This gives "Default" or "#AARRGGBB" here, whereas Xamarin.Forms prints a bracketed list
		/// of A, R, G, B, Hue, Saturation and Luminosity.
		/// </summary>
		public override string ToString() => IsDefault ? "Default" :
			string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
	}

	public struct Thickness
	{
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
		public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
		public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
	}

	public enum LayoutAlignment { Start, Center, End, Fill }

	public struct LayoutOptions
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
		public LayoutAlignment Alignment { get; }
		public bool Expands { get; }
		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
	}

	public enum GridUnitType { Absolute, Star, Auto }

	public struct GridLength
	{
		public GridLength(double value) : this(value, GridUnitType.Absolute) { }
		public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
		public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
		public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
	}

	public struct Rectangle
	{
		public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public static readonly Rectangle Zero = new Rectangle();
		public override string ToString() => $"{X},{Y},{Width},{Height}";
	}

	public enum TextAlignment { Start, Center, End }
	public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
	public enum StackOrientation { Vertical, Horizontal }
	public enum ScrollOrientation { Vertical, Horizontal, Both }
	[Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

	public class Easing
	{
		readonly Func<double, double> _f;
		public Easing(Func<double, double> easingFunc) { _f = easingFunc; }
		public static readonly Easing Linear = new Easing(x => x);
	}
}
