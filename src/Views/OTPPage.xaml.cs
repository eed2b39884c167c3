/*
 * Page that rebuilds its XAML content whenever a SettingsViewModel sends the "language" message,
 * listening only while visible.
 */
using System;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using mPass.ViewModels;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPPage : ContentPage
    {
        public OTPPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", obj =>
            {
                // Running InitializeComponent again reloads the page's XAML content.
                InitializeComponent();

            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so a hidden page is not rebuilt.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }

    }
}
