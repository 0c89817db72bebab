using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Ace.Common.Languages
{
	/// <summary>
	/// Keeps the texts of every culture (one json object of key/text per culture) and picks
	/// the current culture's texts, falling back to English.
	/// </summary>
	public class LanguageHelper : ILanguageHelper
	{
		private const string DefaultCulture = "en";

		private readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Sets the texts of a culture from its json.
		/// </summary>
		/// <param name="culture">Culture code, i.e. "en" or "sv-SE".</param>
		/// <param name="json">Json object of key/text.</param>
		public void Update(string culture, string json)
		{
			_texts[culture.ToLowerInvariant()] = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
		}

		public string Get(string key)
		{
			var culture = CultureInfo.CurrentUICulture;
			string text;

			if (TryGet(culture.Name, key, out text) || TryGet(culture.TwoLetterISOLanguageName, key, out text) || TryGet(DefaultCulture, key, out text))
			{
				return text;
			}

			return key;
		}

		private bool TryGet(string culture, string key, out string text)
		{
			text = null;
			Dictionary<string, string> texts;
			return !string.IsNullOrEmpty(culture) && _texts.TryGetValue(culture.ToLowerInvariant(), out texts) && texts.TryGetValue(key, out text);
		}
	}
}
