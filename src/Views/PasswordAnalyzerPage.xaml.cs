/*
 * Code-behind that builds the page's XAML interface and, only while the page is visible, rebuilds
 * it whenever a SettingsViewModel sends a "language" message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using mPass.ViewModels;
using MvvmHelpers;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordAnalyzerPage : ContentPage
    {
        public PasswordAnalyzerPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Re-running InitializeComponent reloads the XAML, so the page's text is rebuilt after
            // a language change.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) => InitializeComponent());

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Paired with the subscription in OnAppearing, so hidden pages are not rebuilt.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }
    }
}
