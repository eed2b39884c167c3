/*
 * Drives a page whose search frame starts hidden and is shown or hidden by an animation. Clicks,
 * loss of focus and text changes are passed on to vm. The constructor and the "language" handler
 * run the same setup and keep vm.Heading across the rebuild. While the page shows, each "update"
 * message calls vm.PopulateValues again. Tapping an account row opens an account details page
 * built from that row's Account.
 */
using mPass.Helpers;
using mPass.ViewModels;
using mPassCore.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPasswordPage : ContentPage
    {
        public MyPasswordPage(string category = null)
        {
            InitializeComponent();

            // Zero opacity and scale match the end state of the reversed animation, and
            // SearchClicked tests Opacity == 0 to decide whether to reveal the frame.
            searchView.Opacity = 0;
            searchView.Scale = 0;
            searchView.IsVisible = false;

            AddBtn.BgColor = vm.CurrentColor;

            vm.Heading = category;
            vm.PopulateValues();
        }

        private async void SearchAnimation(bool isReversed = false)
        {
            if (isReversed)
            {
                // The scale runs unawaited beside the fade, and IsVisible is cleared only after
                // the fade finishes, so the frame leaves the layout once it is fully transparent.
                _ = searchView.ScaleTo(0, 300);
                await searchView.FadeTo(0, 300);
                searchView.IsVisible = false;
                return;
            }
            searchView.IsVisible = true;
            // The scale finishes at 500 ms while the fade runs to 700 ms, so opacity is the last
            // value to reach 1.
            _ = searchView.ScaleTo(1, 500);
            await searchView.FadeTo(1, 700);
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Rebuilding the layout makes the Translate markup pick up the new language; the
                // new search frame and view model are set up as in the constructor.
                var category = vm.Heading;
                InitializeComponent();
                searchView.Opacity = 0;
                searchView.Scale = 0;
                searchView.IsVisible = false;
                AddBtn.BgColor = vm.CurrentColor;
                vm.Heading = category;
                vm.PopulateValues();
            });
            // Dropped first, so a page that appears again keeps one subscription. It stays while
            // the page is hidden, as "update" comes from the pages shown over it.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "update");
            MessagingCenter.Subscribe<BaseViewModel>(this, "update", (obj) =>
            {
                vm.PopulateValues();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        private void AccountTapped(object sender, EventArgs e)
        {
            // The sender must be a Grid whose BindingContext is an Account, or this line throws.
            var selectedAcc = (Account)(sender as Grid).BindingContext;
            var accDetVm = new AccountDetailsViewModel()
            {
                SelectedAccount = selectedAcc
            };
            vm.LoadMasterDetails(new AccountDetailsPage(accDetVm), false);
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            vm.SearchText = e.NewTextValue;
            vm.SearchAccount();
        }

        private void SearchClicked(object sender, EventArgs e)
        {
            // The test is on Opacity rather than IsVisible, so a click while a hide animation is
            // running, with opacity still above zero, does nothing.
            if (searchView.Opacity == 0)
            {
                SearchAnimation();
            }
        }

        private void SearchBarUnfocused(object sender, FocusEventArgs e)
        {
            if (searchView.Opacity > 0)
            {
                SearchAnimation(true);
            }

        }

        private void AddClicked(object sender, EventArgs e)
        {
            vm.CreateNewCommand.Execute(null);
        }
    }
}
