namespace Ace.Api.Services
{
	/// <summary>
	/// Settings service interface.
	/// </summary>
	public interface ISettingsService
	{
		/// <summary>
		/// Whether OCV values are shown; the stub defaults this to true.
		/// </summary>
		bool DisplayOCV {get; set;}

		string PinCode {get; set;}
	}
}
