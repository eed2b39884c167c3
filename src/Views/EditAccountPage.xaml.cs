/*
 * Rebuilds the page's XAML-defined content whenever a SettingsViewModel sends the "language"
 * message, listening only between OnAppearing and OnDisappearing.
 */
using mPass.ViewModels;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAccountPage : ContentPage
    {
        public EditAccountPage()
        {
            InitializeComponent();
        }
        public bool HasIcon { get { return false; } }
        public bool IsShortCode { get { return false; } }
        protected override void OnAppearing()
        {
            // Calling InitializeComponent again reloads the XAML so the page reflects the new
            // language setting.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                InitializeComponent();
            });
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Matches the subscription made in OnAppearing, so a hidden page is not rebuilt.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }
    }
}
