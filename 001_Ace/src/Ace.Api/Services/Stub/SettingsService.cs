/*
 * Keeps settings only in memory; DisplayOCV starts true and PinCode starts null.
 */
using Ace.Api;

namespace Ace.Api.Services.Stub
{
	public class SettingsService : ISettingsService
	{
		public SettingsService()
		{
			DisplayOCV = true;
		}

		public bool DisplayOCV {get; set;}

		public string PinCode {get; set;}
	}
}
