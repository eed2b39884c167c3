/*
 * Reloads the page's XAML when a SettingsViewModel sends "language" while the page is shown, and
 * opens account details for a tapped account row. Subscribing on appearing and unsubscribing on
 * disappearing limits reloads to the visible page.
 */
using System;
using mPass.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using mPassCore.Models;
using SkiaSharp;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardDetailsPage : ContentPage
	{
        public DashboardDetailsPage()
		{
			InitializeComponent ();
		}

        public bool HasIcon => false;

        public bool IsShortCode => false;

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Rerunning InitializeComponent rebuilds the XAML-defined content, so the new
                // language setting takes effect.
                InitializeComponent();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        void AccountTapped(object sender, EventArgs e)
        {
            // The sender must be a Grid; an item context that is not an Account gives null.
            var account = (sender as Grid).BindingContext as Account;
            var viewModel = new AccountDetailsViewModel { SelectedAccount = account };
            viewModel.LoadMasterDetails(new AccountDetailsPage(viewModel), false);
        }
    }
}
