/*
 * Shows a titled HTML page and closes it again. On navigation it reads an InfoViewPayload. Without
 * an AceView, it shows the payload's own title and HTML. Otherwise it loads the HTML from an
 * embedded resource named after the view's Id and takes the view's title. DoneCommand goes back
 * and is disabled through CanNavigate while that navigation is awaited.
 */
using System.Reflection;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload.Info;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace Ace.ViewModel.Info
{
   public class InfoViewModel : AceViewModelBase, INavigationAware
   {
      #region Constants

      public static string TitleParameter = "Title";
      public static string HtmlParameter = "Html";

      #endregion Constants

      #region Fields

      private HtmlWebViewSource _infoSource;
      private string _viewTitle;

      #endregion Fields

      #region Constructors

      public InfoViewModel(INavigationService navigationService, ILogWriter logWriter) : base(navigationService, logWriter)
      {
         DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
      }

      #endregion Constructors

      #region Properties

      public DelegateCommand DoneCommand { get; }

      public HtmlWebViewSource InfoSource
      {
         get { return _infoSource; }
         set { SetProperty(ref _infoSource, value); }
      }

      public string Title
      {
         get { return _viewTitle; }
         set { SetProperty(ref _viewTitle, value); }
      }

      #endregion Properties

      #region Methods

      public void OnNavigatingTo(NavigationParameters parameters)
      {
         var infoPayload = parameters.GetPayload<InfoViewPayload>();
         // Without a payload, Title and InfoSource keep their previous values.
         if (infoPayload != null)
         {
            if (infoPayload.AceView == null)
            {
               Title = infoPayload.Title;
               InfoSource = new HtmlWebViewSource { Html = infoPayload.Html };
            }
            else
            {
               UpdateSource(infoPayload.AceView.Id);
               Title = infoPayload.AceView.Title;
            }
         }
      }

      public void OnNavigatedFrom(NavigationParameters parameters)
      {
      }

      public void OnNavigatedTo(NavigationParameters parameters)
      {
      }

      public void UpdateSource(string viewId)
      {
         var typeinfo = typeof(Page.Common.InfoPage).GetTypeInfo();
         var assembly = typeinfo.Assembly;

         // The resource name follows the dotted path of the file. For a view Id of Abc the name is
         // Ace.Files.Instructions.Abc.html, looked up in the assembly that holds InfoPage.
         var path = $"Ace.Files.Instructions.{viewId}.html";

         var stream = assembly.GetManifestResourceStream(path);
         // A missing resource leaves InfoSource as it was, while OnNavigatingTo still sets the
         // title afterwards.
         if (stream == null)
         {
            return;
         }

         string text;

         using (var reader = new System.IO.StreamReader(stream))
         {
            // The using block disposes the reader, and with it the resource stream, once the text
            // has been read.
            text = reader.ReadToEnd();
         }

         InfoSource = new HtmlWebViewSource { Html = text };
      }

      private async void Done()
      {
         CanNavigate = false;
         await NavigationService.GoBackAsync(null, true);

         CanNavigate = true;
      }

      #endregion Methods
   }
}
