/*
 * Shows the password generator page and, only while it is on screen, rebuilds its XAML layout
 * whenever a SettingsViewModel sends the "language" message.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mPass.ViewModels;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordGeneratorPage : ContentPage
    {
        public PasswordGeneratorPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", obj => InitializeComponent());
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Paired with the subscription in OnAppearing, so a hidden page no longer reloads its
            // layout.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }
    }
}
