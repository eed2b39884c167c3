/*
 * Rebuilds the page's XAML while it is on screen whenever a SettingsViewModel sends the "language"
 * message, subscribing on appearing and unsubscribing on disappearing.
 */
using Xamarin.Forms;
using mPass.ViewModels;
using SkiaSharp;
using System;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewPasswordPage : ContentPage
	{
        public NewPasswordPage ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            // Subscribe to language change event
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Running InitializeComponent again reloads the XAML, so the page content is built
                // afresh.
                InitializeComponent();
            });

            base.OnAppearing();
        }

        /// <summary>
        /// Unsubscribing here means a page that is off screen is no longer rebuilt when the message
        /// is sent.
        /// </summary>
        protected override void OnDisappearing()
        {
            // UnSubscribe to language event.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }
    }
}
