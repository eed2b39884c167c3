/*
 * Fades and scales the login content in after a half-second delay, and reloads the XAML on
 * language messages while the page is visible.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewLoginPage : ContentPage
    {
        public NewLoginPage()
        {
            InitializeComponent();            
            // Starts hidden and shrunk so the entry animation has a start state.
            artImg.Opacity = 0;
            loginView.Opacity = 0;
            loginView.Scale = 0;
            Device.BeginInvokeOnMainThread(EntryAnimation);
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<ViewModels.SettingsViewModel>(this, "language", (obj) =>
            {
                InitializeComponent();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with OnAppearing so repeat appearances don't stack subscriptions.
            MessagingCenter.Unsubscribe<ViewModels.SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        private async void EntryAnimation()
        {
            await Task.Delay(500);
            // Not awaited, so the image fade and the scaling run alongside the 700 ms fade.
            artImg.FadeTo(1, 500);
            loginView.ScaleTo(1, 500);
            await loginView.FadeTo(1, 700);
        }
    }
}
