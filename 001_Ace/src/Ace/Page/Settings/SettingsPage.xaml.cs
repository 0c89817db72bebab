/*
 * Settings page that loads its XAML layout; the OnDisappearing override only calls the base
 * implementation.
 */
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Ace.Page.Settings
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
