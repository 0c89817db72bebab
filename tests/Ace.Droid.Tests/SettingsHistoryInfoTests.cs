/*
 * Covers the settings, history and info pages with the On, Resolve and Screen helpers from
 * SignInTests. The settings test turns DisplayOCV on in the service, turns it off through the
 * page, and checks that the check list hides every voltage. The history test saves an unfinished
 * install, resumes it, marks it done so the history opens its uploading report page, and deletes
 * it. The info test opens the help text from site setup and the example image from the temperature
 * sensor page.
 */
using System;
using System.IO;
using System.Linq;
using Ace.Api;
using Ace.Api.Services;
using Ace.Common;
using Ace.Droid;
using Ace.Page.Common;
using Ace.ViewModel.Check;
using Ace.ViewModel.Common;
using Ace.ViewModel.Gateway;
using Ace.ViewModel.History;
using Ace.ViewModel.Info;
using Ace.ViewModel.Install;
using Ace.ViewModel.Report;
using Ace.ViewModel.Start;
using Android.Host;
using Xamarin.Forms;
using Xunit;
using static Ace.Droid.Tests.SignInTests;

namespace Ace.Droid.Tests
{
    [Collection("Phone")]
    public class SettingsHistoryInfoTests
    {
        [Fact]
        public void SettingsKeepDisplayOcvForTheCheckListAndShowTheVersion()
        {
            var phone = Phone.Start<MainActivity>();
            var screen = new Screen(phone);
            var settings = Resolve<ISettingsService>(phone);
            // It is set true first, so the page's "No" is seen to change it and not just leave a
            // default.
            settings.DisplayOCV = true;

            On<StartViewModel>(phone, screen, "Settings");
            // "No" turns the OCV display off and OK closes the page. The view model is kept so its
            // version fields can be read afterwards.
            var shown = On<SettingsViewModel>(phone, screen, "No", "OK");
            Assert.Equal("1.2.7", shown.VersionName);
            Assert.Equal("1.2.7.0", shown.Build);
            Assert.False(settings.DisplayOCV);

            On<StartViewModel>(phone, screen, "Check");
            var list = On<BatteryListViewModel>(phone, screen);
            // The list fills in later, so the row labels are looked up only once it has batteries.
            StartTests.WaitFor(() => list.Batteries.Count > 0);
            Assert.False(list.DisplayOcv);
            // each row's voltage sits in a layout bound to the page's DisplayOcv
            var voltages = phone.Application.ShownPage.Descendants().OfType<Label>().Where(l => l.Text?.EndsWith(" V") == true).ToList();
            Assert.NotEmpty(voltages);
            // The label's parent must be hidden; the label's own IsVisible is not what is checked.
            Assert.All(voltages, v => Assert.False(((VisualElement)v.Parent).IsVisible));
            // Turned back on so later tests find the setting as it was before this test.
            settings.DisplayOCV = true;
            phone.Close();
        }

        [Fact]
        public void HistoryResumesAnInstallOpensADoneOnesReportAndDeletes()
        {
            var phone = Phone.Start<MainActivity>();
            var screen = new Screen(phone);
            var data = Resolve<IDataService>(phone);
            // Every stored report is deleted, so LoadReports().Single() later finds only the one
            // this test makes.
            data.LoadReports().ForEach(data.DeleteReport);
            // With a stored pin the pin page signs in by itself, so the test only waits for it and
            // taps Continue.
            Resolve<ISettingsService>(phone).PinCode = "1234";

            On<StartViewModel>(phone, screen, "Install");
            var pin = On<PinCodeViewModel>(phone, screen);
            StartTests.WaitFor(() => pin.DisplayState == Ace.ViewModel.Common.DisplayState.UserInfo);
            On<PinCodeViewModel>(phone, screen, "Continue");
            // Fields 1 and 12 take the site name and the comments. Going back twice after Next
            // leaves the install unfinished for the history to resume.
            On<SiteSetupViewModel>(phone, screen, "1=History site", "12=Key under the mat", "Next");
            On<PowerDomainsSetupViewModel>(phone, screen, "back");
            On<SiteSetupViewModel>(phone, screen, "back");

            On<StartViewModel>(phone, screen, "History");
            On<InstallHistoryViewModel>(phone, screen, "tab Replace");
            // The replace tab's list must be empty, because only an install was made.
            Assert.Empty(On<ReplaceHistoryViewModel>(phone, screen, "tab Install").Reports);
            On<InstallHistoryViewModel>(phone, screen, "History site");
            var resumed = On<SiteSetupViewModel>(phone, screen, "Next"); // saved again as shown
            // The resumed page must show the saved name and comments, plus the company from the
            // stored pin's sign-in.
            Assert.Equal(("History site", "Key under the mat", "Northwind Telecom"), (resumed.SiteIdName.Value, resumed.Comments, resumed.Company));
            On<PowerDomainsSetupViewModel>(phone, screen, "back");
            On<SiteSetupViewModel>(phone, screen, "back");

            // Finalize marks it done; the history then opens its report page, which uploads it
            var report = data.LoadReports().Single();
            // The report is marked done in the data service instead of through Finalize. Leaving
            // and reopening History then makes the list read it again.
            report.Site.Status = SiteStatusTypes.Done;
            data.Save(report);
            On<InstallHistoryViewModel>(phone, screen, "back");
            On<StartViewModel>(phone, screen, "History");
            On<InstallHistoryViewModel>(phone, screen, "History site");
            var reportPage = On<ReportViewModel>(phone, screen);
            StartTests.WaitFor(() => reportPage.Status == Status.Complete);
            Assert.Equal(SiteStatusTypes.Uploaded, data.LoadReports().Single().Site.Status);
            var cloud = Path.Combine(Path.GetDirectoryName(Phone.DataFolder), "cloud", "reports", report.Site.Id + ".json");
            Assert.Contains("Key under the mat", File.ReadAllText(cloud));

            On<ReportViewModel>(phone, screen, "Close");
            On<InstallHistoryViewModel>(phone, screen, "Delete");
            // The shown list is polled until it is empty, and only then must the store be empty
            // too.
            StartTests.WaitFor(() => ((InstallHistoryViewModel)Shown(phone)).Reports.Count == 0);
            Assert.Empty(data.LoadReports());
            phone.Close();
        }

        [Fact]
        public void InfoShowsTheStepsInstructionsAndTheTempSensorImageOpensTheViewer()
        {
            var phone = Phone.Start<MainActivity>();
            var screen = new Screen(phone);

            On<StartViewModel>(phone, screen, "Install");
            On<PinCodeViewModel>(phone, screen, "Continue without signing in");
            On<SiteSetupViewModel>(phone, screen, "Info");
            var info = On<InfoViewModel>(phone, screen, "OK");
            Assert.Equal("Site Setup", info.Title);
            Assert.Contains("number of power domains", info.InfoSource.Html);

            On<SiteSetupViewModel>(phone, screen, "1=Info site", "Next");
            On<PowerDomainsSetupViewModel>(phone, screen, "Next");
            On<PowerDomainConfigurationViewModel>(phone, screen, "Select gateway");
            On<GatewaySelectViewModel>(phone, screen, "1=0123456789AB", "2=NG1801000001", "Done");
            On<PowerDomainConfigurationViewModel>(phone, screen, "Next");
            On<CabinetSetupViewModel>(phone, screen, "Next");
            On<PlaceTempSensorViewModel>(phone, screen, "Show example");
            var image = On<ImageViewerViewModel>(phone, screen, "OK");
            // The viewer is given the image's file name as its source.
            Assert.Equal("place_temp_sensor.png", image.ImageSource);
            On<PlaceTempSensorViewModel>(phone, screen);
            phone.Close();
        }
    }
}
