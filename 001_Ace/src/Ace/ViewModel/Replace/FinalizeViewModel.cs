/*
 * Shows the last step of a replacement as a flat list of site, power domain and cabinet rows, each
 * flagged when something still needs attention. The list is built when a SetupPayload arrives.
 * Tapping a flagged row fills an embedded HTML template with that row's warnings and opens it on
 * InfoPage. Sending the report marks the site done, saves the current report through the data
 * service, and opens ReportPage set to return to the start page.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Page;
using Ace.Page.Common;
using Ace.Page.Report;
using Ace.Payload;
using Ace.Payload.Common;
using Ace.Payload.Info;
using Ace.Payload.Install;
using Ace.Payload.Report;
using Ace.ViewModel.Install.Finalize;
using Ace.ViewModel.Install;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Ace.ViewModel.Replace
{
    using Battery = Ace.Model.Battery;
    public class FinalizeViewModel : AceInstallViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IDataService _dataService;
        private ObservableCollection<Item> _items;

        public FinalizeViewModel(INavigationService navigationService, IDataService dataService, ILogWriter logWriter) : base(AceViews.FinalizeInstallation, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _dataService = dataService;
            // Both commands are disabled whenever CanNavigate is false, so neither starts while
            // the other is navigating.
            SendReportCommand = new DelegateCommand(NextStep).ObservesCanExecute(() => CanNavigate);

		    ItemSelectedCommand = new DelegateCommand<object>(ItemSelected).ObservesCanExecute(() => CanNavigate);
	    }

	    public DelegateCommand<object> ItemSelectedCommand { get; }

	    public ObservableCollection<Item> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

	    public DelegateCommand SendReportCommand { get; }

	    public void OnNavigatingTo(NavigationParameters parameters)
		{
		    SetupPayload setupPayload = parameters.GetPayload<SetupPayload>();

		    if (setupPayload != null)
		    {
		        // UpdateData comes from the base class; the list is rebuilt from the same payload
		        // on each arrival at this page.
		        UpdateData(setupPayload);

		        Items = CreateItems(setupPayload);
		    }

		    if (parameters?.ContainsKey(nameof(ModeInfoPayload)) ?? false)
		    {
				_ = (ModeInfoPayload)parameters[nameof(ModeInfoPayload)];
            }
		}
		
	    public void OnNavigatedFrom(NavigationParameters parameters)
		{
		}

		public void OnNavigatedTo(NavigationParameters parameters)
		{
			
		}

		private ObservableCollection<Item> CreateItems(SetupPayload setupPayload)
		{
			var items = new ObservableCollection<Item>();

		    // The list is flat: the site first, then each power domain followed by three rows per
		    // cabinet (cabinet, batteries, gateway configuration). One domain with two cabinets
		    // gives 1 + 1 + 6 = 8 rows.
		    Item siteItem = new Item(setupPayload.Site.Name, false, Item.TableID.Site);

			items.Add(siteItem);

			foreach (var powerDomain in setupPayload.Site.PowerDomains)
			{
				// A power domain row is flagged when the domain has no gateway MAC address.
				var powerDomainItem = new Item(powerDomain.Name, powerDomain.GatewayMacAddress == null, Item.TableID.PowerDomain);

                items.Add(powerDomainItem);

				foreach(var cabinet in powerDomain.Cabinets)
				{
				    // A cabinet with a null battery list aborts building the whole list with an
				    // exception.
				    List<Battery> batteries = cabinet.Batteries ?? throw new Exception($"No configured batteries for cabinet {cabinet.Id}");

				    bool batteriesNotConfigured = batteries.Any(x => x.AddedWithWarning);
				    // Only installed batteries the gateway has not confirmed count here; batteries
				    // in any other install status are ignored.
				    bool batteriesNotConfirmed = batteries.Any(x => !x.ConfirmedGatewayConnection && x.InstallStatus == InstallStatus.Installed);

				    Item cabinetItem = new Item(cabinet.Name, false, Item.TableID.Cabinet);
                    Item batteriesItem = new Item(AceViews.InstallBatteries.Title, batteriesNotConfirmed || batteriesNotConfigured, Item.TableID.CabinetComponent);

				    if (batteriesNotConfigured)
				    {
				        batteriesItem.Warnings.Add("One or more batteries not configured");
				    }

                    if (batteriesNotConfirmed)
				    {
				        batteriesItem.Warnings.Add("Batteries not confirmed by gateway");
				    }

					Item config = new Item("Gateway Configuration", !cabinet.GatewayConfigured, Item.TableID.CabinetComponent);

				    if (!cabinet.GatewayConfigured)
				    {
				         config.Warnings.Add("Gateway is not configured");
				    }

					items.Add(cabinetItem);
					items.Add(batteriesItem);
					items.Add(config);
				}
			}

			return items;
		}

	    protected override async void NextStepNavigation()
	    {
            CanNavigate = false;

		    // Save marks the site done and persists the report before the report page opens.
		    await Save();

		    await _navigationService.NavigateAsync(nameof(ReportPage), new ReportPayload {Report = CurrentReport, ReturnToStartPage = true}, true);

			CanNavigate = true;
		}

	    private Task Save()
	    {
            CurrentSite.Status = SiteStatusTypes.Done;
            _dataService.Save(CurrentReport);
	        // Save works synchronously and returns an already completed task, so the await above
	        // continues at once.
	        return Task.FromResult(true);
	    }

        private void ItemSelected(object o)
        {
            CanNavigate = false;

            // Only items flagged with a warning open a detail page; anything else just re-enables
            // navigation.
            if (o is Item item && item.Warning)
            {
                var assembly = typeof(FinalizeViewModel).GetTypeInfo().Assembly;

				var resourceName = "Ace.Files.FinalizeWarningLayout.html";

				var stream = assembly.GetManifestResourceStream(resourceName);

				if (stream == null)
				{
					CanNavigate = true;
					return;
				}

				string text = null;

				using (var reader = new StreamReader(stream))
				{
					text = reader.ReadToEnd();
				}

			    // Each warning becomes an HTML list entry, and the newline-joined entries replace
			    // the {{Errors}} placeholder in the embedded layout.
			    var rows = item.Warnings.Select(x => $"<li>{x}</li>");

			    var errors = string.Join("\n", rows);

			    text = text.Replace("{{Errors}}", errors);

			    _navigationService.NavigateAsync($"{nameof(BaseNavigationPage)}/{nameof(InfoPage)}", new InfoViewPayload(item.Title, text), true);
            }

            CanNavigate = true;
        }
    }
}
