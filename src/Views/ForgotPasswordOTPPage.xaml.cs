/*
 * Builds the page from its compiled XAML and, only while it is on screen, rebuilds it whenever a
 * SettingsViewModel sends the "language" message, so the page's text follows a language change.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordOTPPage : ContentPage
    {
        public ForgotPasswordOTPPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<ViewModels.SettingsViewModel>(this, "language", (obj) =>
            {
                // Running InitializeComponent again re-creates the content from XAML.
                InitializeComponent();
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Removing the subscription here pairs with OnAppearing, so a hidden page ignores
            // language messages and each appearance registers only one handler.
            MessagingCenter.Unsubscribe<ViewModels.SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }
    }
}
