namespace Ace.Common.Languages
{
	/// <summary>
	/// Gives the texts of the app in the current culture.
	/// </summary>
	public interface ILanguageHelper
	{
		/// <summary>
		/// Gets the text for the specified key (see <see cref="LanguageKeys"/>).
		/// </summary>
		/// <param name="key">Key.</param>
		string Get(string key);
	}
}
