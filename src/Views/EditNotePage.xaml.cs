/*
 * Rebuilds the note-editing page's XAML whenever a SettingsViewModel sends the "language" message
 * while the page is shown, subscribing on appearing and unsubscribing on disappearing.
 */
using System;
using mPass.Models;
using mPass.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNotePage : ContentPage
    {
        public EditNotePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Rerunning InitializeComponent reloads the whole layout from XAML.
                InitializeComponent();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Without this, a hidden page would still rebuild on each language message.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }
    }
}
