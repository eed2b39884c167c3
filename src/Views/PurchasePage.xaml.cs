/*
 * Cycles a carousel forward every five seconds while the page is visible, and reloads the page's
 * XAML when a SettingsViewModel sends a "language" message. The timer and the subscription are
 * created in OnAppearing and released in OnDisappearing.
 */
using mPass.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePage : ContentPage
    {
        /// <summary>
        /// Recreated on each appearance and disposed when the page disappears.
        /// </summary>
        System.Timers.Timer timer;

        public PurchasePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            timer = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
            timer.AutoReset = true;
            timer.Enabled = true;
            // Elapsed fires off the UI thread, so the handler marshals to the main thread.
            timer.Elapsed += Timer_Elapsed;

            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Rebuilds the page content so its text follows the newly chosen language.
                InitializeComponent();
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            timer?.Dispose();
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
           {
               // Position 5 wraps back to 0, so positions cycle 0 through 5.
               if (cvPurchase?.Position == 5)
               {
                   cvPurchase.Position = 0;
               }
               else
               {
                   cvPurchase.Position += 1;
               }
           });

        }

    }
}
