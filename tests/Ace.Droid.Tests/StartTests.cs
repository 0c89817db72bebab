/*
 * Sets up the environment all Phone tests share and checks how the app starts. PhoneFixture makes
 * a temporary folder and starts CloudServer on a free port with a cloud subfolder. Before any test
 * starts the app, it points ACE_CLOUD_URL, ACE_DATA and ACE_SETTINGS at them, and its Dispose
 * stops the server and deletes the folder. WaitFor is the polling wait every test class uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Input;
using Ace.Api.Services;
using Ace.Droid;
using Ace.ViewModel.Common;
using Ace.ViewModel.Start;
using Android.Host;
using Xamarin.Forms;
using Xunit;

namespace Ace.Droid.Tests
{
    // The phone's folder, settings file and the cloud stand-in, set up once before the app first starts.
    public sealed class PhoneFixture : IDisposable
    {
        private readonly Process _cloud;
        private readonly string _folder;

        public PhoneFixture()
        {
            // One temporary folder holds the phone data, the settings file and the cloud storage,
            // so deleting it in Dispose removes all three.
            var folder = _folder = Directory.CreateTempSubdirectory("ace-droid-").FullName;
            // Port 0 makes the system choose a free port, and the listener is stopped at once so
            // the server can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _cloud = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "CloudServer.dll"), port.ToString(), Path.Combine(folder, "cloud") },
                RedirectStandardOutput = true
            });
            // Standard output is redirected and read asynchronously, so the server's lines are
            // consumed instead of printed.
            _cloud.BeginOutputReadLine();
            Environment.SetEnvironmentVariable("ACE_CLOUD_URL", $"http://127.0.0.1:{port}/");
            Environment.SetEnvironmentVariable("ACE_DATA", Path.Combine(folder, "phone"));
            Environment.SetEnvironmentVariable("ACE_SETTINGS", Path.Combine(folder, "settings.json"));
            // The constructor returns only once the server accepts TCP connections, or throws
            // TimeoutException after 60 seconds.
            StartTests.WaitFor(() => Connects(port));
        }

        private static bool Connects(int port)
        {
            // A refused connection throws SocketException, which is read as the server not being
            // up yet.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            // WaitForExit after Kill lets the server end before its folder is deleted.
            _cloud.Kill();
            _cloud.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }

    // One phone at a time: the app, its settings and the cloud's address are process-wide.
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }

    [Collection("Phone")]
    public class StartTests
    {
        // the page the user sees: the top modal, inside its navigation page
        private static Xamarin.Forms.Page Shown(Phone phone)
        {
            var page = phone.Application.ShownPage;
            while (page is NavigationPage navigation) page = navigation.CurrentPage;
            return page;
        }

        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked every 50 ms, and after 60 seconds without it a
                // TimeoutException fails the test.
                if (watch.Elapsed > TimeSpan.FromSeconds(60)) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void AppStartsOnStartPageWithItsCommandsEnabled()
        {
            var phone = Phone.Start<MainActivity>();

            WaitFor(() => Shown(phone)?.BindingContext is StartViewModel);
            var page = Shown(phone);
            var viewModel = (StartViewModel)page.BindingContext;
            var commands = new ICommand[] { viewModel.InstallCommand, viewModel.ReplaceCommand, viewModel.ConfigureModemCommand,
                viewModel.CheckCommand, viewModel.HistoryCommand, viewModel.SettingsCommand };
            Assert.All(commands, c => Assert.True(c.CanExecute(null)));
            // The buttons bound to any of the six commands must number six.
            var buttons = page.Descendants().OfType<Button>().Where(b => commands.Contains(b.Command)).ToList();
            Assert.Equal(commands.Length, buttons.Count);
            Assert.All(buttons, b => Assert.True(b.IsEnabled));
            // No alert may have been raised during start.
            Assert.Null(AlertArguments.Current);
            phone.Close();
        }

        // the link's pin signs in, not the one stored (Contoso Power's), and is stored on Continue
        [Fact]
        public void InstallLinkOpensThePinPageWithThePinAndSignsIn()
        {
            // A first start stores another pin, so the second start shows that the link's pin wins
            // over the stored one.
            var stored = Phone.Start<MainActivity>();
            var settings = SignInTests.Resolve<ISettingsService>(stored);
            settings.PinCode = "5678";
            stored.Close();
            var phone = Phone.Start<MainActivity>("aceonsite://install/1234");

            WaitFor(() => Shown(phone)?.BindingContext is PinCodeViewModel pin && pin.DisplayState == DisplayState.UserInfo);
            var viewModel = (PinCodeViewModel)Shown(phone).BindingContext;
            Assert.Equal("1234", viewModel.PinCode);
            Assert.Equal(Ace.Payload.Common.Mode.Install, viewModel.Mode);
            Assert.Equal("Northwind Telecom", viewModel.CompanyName);
            var screen = new Screen(phone);
            Assert.DoesNotContain("UserInfo", Driving.Shown(screen, "Change customer")); // the state shows through its labels only
            screen.Do("Continue");
            WaitFor(() => SignInTests.Resolve<ISettingsService>(phone).PinCode == "1234");
            phone.Close();
        }
    }
}
