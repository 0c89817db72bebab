/*
 * Holds the helpers the other test classes drive the app with, along with the sign-in tests. Shown
 * digs the visible page out of navigation and tab pages and returns its view model. On waits for a
 * view model of the requested type and then performs each action through Screen, and Resolve takes
 * a service from the app's Unity container. The tests cover a typed pin, a wrong pin, an
 * unreachable cloud, a stored pin that signs in by itself, and offline mode, reading the stored
 * pin back from ISettingsService.
 */
using System;
using System.IO;
using Ace.Api.Services;
using Ace.Droid;
using Ace.ViewModel.Common;
using Ace.ViewModel.Install;
using Ace.ViewModel.Start;
using Android.Host;
using Prism.Unity;
using Unity;
using Xamarin.Forms;
using Xunit;

namespace Ace.Droid.Tests
{
    [Collection("Phone")]
    public class SignInTests
    {
        // the view model of the page the user sees (the top modal, inside its navigation page and tab)
        public static object Shown(Phone phone)
        {
            var page = phone.Application.ShownPage;
            while (page is NavigationPage || page is TabbedPage) page = page is TabbedPage tabs ? tabs.CurrentPage : ((NavigationPage)page).CurrentPage;
            return page?.BindingContext;
        }

        // waits for the page whose view model is T, then taps or types on it (see Screen.Do); returns that view model
        public static T On<T>(Phone phone, Screen screen, params string[] actions) where T : class
        {
            // Waits up to WaitFor's limit, so a page that never shows fails the test with a
            // TimeoutException.
            StartTests.WaitFor(() => Shown(phone) is T);
            var viewModel = (T)Shown(phone);
            foreach (var action in actions)
            {
                screen.Show(TextWriter.Null);
                screen.Do(action);
            }
            // This is the view model found before the actions, even when they have led to another
            // page.
            return viewModel;
        }

        /// <summary>
        /// The cast to PrismApplication means this works only on an app built on Prism with its
        /// Unity container.
        /// </summary>
        public static T Resolve<T>(Phone phone) => ((PrismApplication)phone.Application).Container.Resolve<T>();

        private static Phone StartSignedOut(out ISettingsService settings)
        {
            var phone = Phone.Start<MainActivity>();
            settings = Resolve<ISettingsService>(phone);
            // A null pin starts each test with no stored sign-in, whatever an earlier test left in
            // the shared settings file.
            settings.PinCode = null;
            return phone;
        }

        [Fact]
        public void PinSignsInShowsTheUserAndContinuesToSiteSetupKeepingThePin()
        {
            var phone = StartSignedOut(out var settings);
            var screen = new Screen(phone);

            On<StartViewModel>(phone, screen, "Install");
            var pin = On<PinCodeViewModel>(phone, screen, "1=1234", "Sign in");
            StartTests.WaitFor(() => pin.DisplayState == DisplayState.UserInfo);
            Assert.Equal("Northwind Telecom", pin.CompanyName);
            Assert.Equal("Alex Installer", pin.UserName);
            On<PinCodeViewModel>(phone, screen, "Continue");

            var site = On<SiteSetupViewModel>(phone, screen);
            Assert.Equal("Northwind Telecom", site.Company);
            // After Continue, the typed pin is the stored one.
            Assert.Equal("1234", settings.PinCode);
            phone.Close();
        }

        [Fact]
        public void WrongPinFailsAndInstallGoesOnWithoutSigningIn()
        {
            var phone = StartSignedOut(out var settings);
            var screen = new Screen(phone);

            On<StartViewModel>(phone, screen, "Install");
            var pin = On<PinCodeViewModel>(phone, screen, "1=9999", "Sign in");
            StartTests.WaitFor(() => pin.DisplayState == DisplayState.Failed);
            On<PinCodeViewModel>(phone, screen, "Continue without signing in");

            var site = On<SiteSetupViewModel>(phone, screen);
            Assert.True(string.IsNullOrEmpty(site.Company));
            // Continuing without signing in leaves the stored pin empty, not null.
            Assert.Equal("", settings.PinCode);
            phone.Close();
        }

        // no answer from the cloud (the network is down) is a failed sign-in, not a page that signs in for ever
        [Fact]
        public void UnreachableCloudFailsTheSignIn()
        {
            var url = Environment.GetEnvironmentVariable("ACE_CLOUD_URL");
            // Set before the app starts, and restored in finally even when the test fails, because
            // the variable is process-wide.
            Environment.SetEnvironmentVariable("ACE_CLOUD_URL", "http://127.0.0.1:9/");
            try
            {
                var phone = StartSignedOut(out _);
                var screen = new Screen(phone);

                On<StartViewModel>(phone, screen, "Install");
                var pin = On<PinCodeViewModel>(phone, screen, "1=1234", "Sign in");
                StartTests.WaitFor(() => pin.DisplayState == DisplayState.Failed);
                phone.Close();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ACE_CLOUD_URL", url);
            }
        }

        // the stored pin stays stored when it signed in by itself (it was written back empty), until the customer is changed
        [Fact]
        public void StoredPinSignsInByItselfEachTimeUntilTheCustomerIsChanged()
        {
            var phone = StartSignedOut(out var settings);
            var screen = new Screen(phone);
            // Stored after start so that the first Install signs in with it by itself.
            settings.PinCode = "5678";

            // Two rounds show the pin is still stored after a sign-in that used it.
            for (var time = 0; time < 2; time++)
            {
                On<StartViewModel>(phone, screen, "Install");
                var pin = On<PinCodeViewModel>(phone, screen);
                StartTests.WaitFor(() => pin.DisplayState == DisplayState.UserInfo);
                Assert.Equal("Contoso Power", pin.CompanyName);
                On<PinCodeViewModel>(phone, screen, "Continue");
                On<SiteSetupViewModel>(phone, screen, "back");
                Assert.Equal("5678", settings.PinCode);
            }

            On<StartViewModel>(phone, screen, "Install");
            var signedIn = On<PinCodeViewModel>(phone, screen);
            StartTests.WaitFor(() => signedIn.DisplayState == DisplayState.UserInfo);
            On<PinCodeViewModel>(phone, screen, "Change customer");
            // Change customer puts the page back to pin input and clears the stored pin.
            Assert.Equal(DisplayState.Input, signedIn.DisplayState);
            Assert.Equal("", settings.PinCode);
            phone.Close();
        }

        [Fact]
        public void OfflineInstallGoesStraightToSiteSetup()
        {
            // Offline mode is set before the app starts and removed afterwards, so later tests run
            // online.
            Environment.SetEnvironmentVariable("ACE_OFFLINE", "1");
            try
            {
                var phone = StartSignedOut(out _);
                var screen = new Screen(phone);

                On<StartViewModel>(phone, screen, "Install");
                On<SiteSetupViewModel>(phone, screen); // shown, so no pin page (a modal) covers it
                phone.Close();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ACE_OFFLINE", null);
            }
        }
    }
}
