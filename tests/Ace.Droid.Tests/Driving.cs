using System.IO;
using Android.Host;

namespace Ace.Droid.Tests
{
    // How the job tests drive the phone: through its screen, as a user does.
    public static class Driving
    {
        // waits until the page on screen shows the text, then returns the page as printed
        public static string Shown(Screen screen, string text)
        {
            string shown = null;
            // A null print counts as not shown yet; the last print is kept for the caller.
            StartTests.WaitFor(() => (shown = screen.Show(TextWriter.Null))?.Contains(text) == true);
            return shown;
        }

        // waits for the page, then taps or types on it (see Screen.Do)
        public static void Do(Screen screen, string page, params string[] actions)
        {
            // Actions are only performed once the page is on screen.
            Shown(screen, page);
            foreach (var action in actions) screen.Do(action);
        }

        // the view model of the page the user sees
        public static T ViewModel<T>(Phone phone) => (T)SignInTests.Shown(phone);
    }
}
