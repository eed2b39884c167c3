/*
 * Auto-advances the walkthrough carousel every ten seconds while the page is visible and rebuilds
 * the page when a "language" message arrives from SettingsViewModel. Appearing creates the timer
 * and subscription; disappearing tears both down.
 */
using CarouselView.FormsPlugin.Abstractions;
using mPass.ViewModels;
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughPage : ContentPage
    {
        Timer timer;

        public WalkthroughPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // A fresh timer is created on each appearance, so OnDisappearing must dispose it to
            // keep ticks from piling up.
            timer = new Timer(TimeSpan.FromSeconds(10).TotalMilliseconds)
            {
                AutoReset = true,
                Enabled = true
            };
            timer.Elapsed += Timer_Elapsed;

            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) => { InitializeComponent(); });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            timer?.Dispose();

            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires off the UI thread, so the carousel position is changed on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Cycles 0→1→2→0, treating position 2 as the last slide.
                if (cvWalkthrough?.Position == 2)
                    cvWalkthrough.Position = 0;
                else
                    cvWalkthrough.Position += 1;
            });
        }
    }
}
