/*
 * Builds the real App with a test Platform that registers the device-side services and a fresh
 * temporary SQLite database. Environment variables point the settings file at a new temporary path
 * and the cloud at a loopback address. The test takes every page name registered for navigation
 * and navigates to each as an absolute URI with a matching payload. It then checks the resulting
 * MainPage's type, its view model, its content and its tab children. The variables are
 * process-wide, which is why the collection disables parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ace.Api.Services;
using Ace.Common;
using Ace.Model;
using Ace.Payload;
using Ace.Payload.Battery;
using Ace.Payload.Gateway;
using Ace.Payload.Gateway.Modem;
using Ace.Payload.Info;
using Ace.Payload.Install;
using Ace.Payload.Report;
using Prism.Navigation;
using Prism.Unity;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Peripheral;
using SQLite;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Xamarin.Forms;
using Xunit;

namespace Ace.Tests
{
    // runs alone: the app is Application.Current and reads the settings file named by ACE_SETTINGS
    [CollectionDefinition(nameof(PagesTests), DisableParallelization = true)]
    public class PagesCollection { }

    // Every page App.RegisterTypes registers is made from its .xaml and bound to its view model when the app navigates to it.
    [Collection(nameof(PagesTests))]
    public class PagesTests
    {
        // what MainActivity's PlatformInitializer registers
        class Platform : IPlatformInitializer, IAppInfo
        {
            /// <summary>
            /// Fixed version and build values served to anything that resolves IAppInfo.
            /// </summary>
            public string Version => "2.0";
            public string Build => "1";

            public void RegisterTypes(IUnityContainer container)
            {
                container.RegisterInstance<IAppInfo>(this);
                // ContainerControlledLifetimeManager makes each Bluetooth manager a singleton of
                // the container.
                container.RegisterType<ICentralManager, ReactiveBluetooth.Android.Central.CentralManager>(new ContainerControlledLifetimeManager());
                // InjectionConstructor picks the constructor that takes a server callback and a
                // factory and passes null for both, so Unity does not try to resolve those types.
                container.RegisterType<IPeripheralManager, ReactiveBluetooth.Android.Peripheral.PeripheralManager>(new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(new InjectionParameter<ReactiveBluetooth.Android.Peripheral.GattServer.IServerCallback>(null),
                    new InjectionParameter<IBluetoothAbstractFactory>(null)));
                // A new GUID-named file gives each run an empty database.
                container.RegisterInstance(new SQLiteConnection(Path.Combine(Path.GetTempPath(), $"ace-pages-{Guid.NewGuid()}.db"), true));
            }
        }

        /// <summary>
        /// The pages expected to have a null BindingContext after navigation.
        /// </summary>
        static readonly string[] WithoutViewModel = { "NavigationPage", "CompatibilityProblemPage", "HistoryTabbedPage", "ScanPage" };

        [Fact]
        public async Task EveryRegisteredPage_LoadsItsXaml_AndGetsItsViewModel()
        {
            // Both variables are set before the App is built, so its construction already sees
            // them.
            Environment.SetEnvironmentVariable("ACE_SETTINGS", Path.Combine(Path.GetTempPath(), $"ace-pages-{Guid.NewGuid()}.json"));
            Environment.SetEnvironmentVariable("ACE_CLOUD_URL", "http://127.0.0.1:9/"); // no page reaches the production cloud
            var app = new App(new Platform());
            var navigation = app.Container.Resolve<INavigationService>();

            // the payload each page gets from the page before it
            var cabinet = new Cabinet { Name = "Cabinet 1", Shelves = 1, BatteriesPerShelf = 2, Strings = 1, BatteriesPerString = 2 };
            cabinet.Batteries.AddRange(new[] { new Battery { ShelfNumber = 1, PositionOnShelf = 1 }, new Battery { ShelfNumber = 1, PositionOnShelf = 2 } });
            var powerDomain = new PowerDomain { Name = "Power Domain 1", Cabinets = { cabinet } };
            var site = new Site { Name = "Site 1", PowerDomains = { powerDomain } };
            var report = new Report { Site = site };
            var payloads = new Dictionary<string, Payload.Payload>
            {
                ["ImageViewerPage"] = new ImageViewerPayload("place_temp_sensor.png"),
                ["InfoPage"] = new InfoViewPayload(AceViews.SiteSetup),
                ["FindBatteryScanPage"] = new FindBatteryScanQrPayload { MacAddress = "C4BE84A10001" },
                ["ModemConfigurationPage"] = new ConfigurationPayload("0123456789AB", "NG1801000001"),
                ["ModemStatusPage"] = new ConfigurationPayload("0123456789AB", "NG1801000001"),
                ["ConfigurationPage"] = new GatewayConfigurationPayload("0123456789AB", "NG1801000001", 2, 1, false, 2, 1) { Batteries = cabinet.Batteries },
                ["ReportPage"] = new ReportPayload { Report = report },
            };
            // Pages registered for navigation show up as registrations of type object named by the
            // page, and Distinct keeps one entry per name.
            var names = app.Container.Registrations.Where(r => r.RegisteredType == typeof(object)).Select(r => r.Name).Distinct().ToList();
            // The count fixes how many pages exist, so adding or removing one fails here until the
            // number is changed.
            Assert.Equal(40, names.Count);

            foreach (var name in names)
            {
                // A page not in the dictionary gets a SetupPayload carrying the whole chain from
                // report to cabinet, at step 1 of 10.
                var payload = payloads.TryGetValue(name, out var p) ? p
                    : new SetupPayload { Report = report, Site = site, PowerDomain = powerDomain, Cabinet = cabinet, CurrentStep = 1, TotalSteps = 10 };
                // The leading "/" makes Prism reset the navigation stack, so app.MainPage is the
                // page just navigated to.
                await navigation.NavigateAsync("/" + name, payload);

                var page = app.MainPage;
                Assert.Equal(name, page.GetType().Name);
                // For a page without a BindingContext the name is null, and Assert.EndsWith fails
                // on it.
                if (WithoutViewModel.Contains(name)) Assert.Null(page.BindingContext);
                else Assert.EndsWith("ViewModel", page.BindingContext?.GetType().Name);
                if (page is ContentPage content) Assert.NotNull(content.Content);
                // The tabbed page must hold exactly two children, bound to the install and replace
                // history view models in that order.
                if (page is TabbedPage tabs)
                    Assert.Equal(new[] { "InstallHistoryViewModel", "ReplaceHistoryViewModel" }, tabs.Children.Select(x => x.BindingContext?.GetType().Name));
            }
            // Cleared so later tests in the same process do not read them.
            Environment.SetEnvironmentVariable("ACE_SETTINGS", null);
            Environment.SetEnvironmentVariable("ACE_CLOUD_URL", null);
        }
    }
}
