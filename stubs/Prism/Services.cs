// Stands in for Prism.Forms' page dialog service (Prism.Services): alerts shown by the page on screen.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
	/// <summary>
	/// Only the two alert methods; Prism's interface also offers action sheets.
	/// </summary>
	public interface IPageDialogService
	{
		Task DisplayAlertAsync(string title, string message, string cancelButton);
		Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
	}

	public class PageDialogService : IPageDialogService
	{
		public Task DisplayAlertAsync(string title, string message, string cancelButton)
			=> PageNavigationService.ShownPage.DisplayAlert(title, message, cancelButton);

		public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
			=> PageNavigationService.ShownPage.DisplayAlert(title, message, acceptButton, cancelButton);
	}
}
