/*
 * Hides the signup art and form, then scales and fades them in, and reloads the page's XAML when a
 * language message arrives while the page is showing.
 */
using System;
using mPass.Helpers;
using mPass.ViewModels;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPage : ContentPage
    {
        public SignupPage()
        {
            InitializeComponent();

            // Start hidden, and the form at zero size, so the animation has a starting point.
            artImg.Opacity = 0;
            signupView.Opacity = 0;
            signupView.Scale = 0;

            System.Threading.Tasks.Task.Run(EntryAnimation);
        }


        protected override void OnAppearing()
        {       
            // Rebuilding reloads the page's text after the language changes.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (_) => 
            {
                InitializeComponent();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        async void EntryAnimation()
        {
            await System.Threading.Tasks.Task.Delay(500);
            // Not awaited, so the image fade and scale play alongside the form's longer fade.
            artImg.FadeTo(1, 500);
            signupView.ScaleTo(1, 500);
            await signupView.FadeTo(1, 700);
        }
    }
}
