/*
 * Shows a modal popup with a message and a spinning indicator. Show creates and pushes it, and
 * callers keep the returned instance to update Message or call Dismiss. A background loop spins
 * the indicator until OnDisappearing clears isAnimated.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;

namespace mPass.Views
{
    public partial class ProgressDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        private bool isAnimated = true;

        public ProgressDialog(string message)
        {
            InitializeComponent();

            // Tapping outside does not close the popup; only Dismiss does.
            CloseWhenBackgroundIsClicked = false;
            msg.Text = message;

            Task.Run(async () =>
            {
                // The flag is checked only between turns, so a turn already running finishes after
                // OnDisappearing.
                while (isAnimated)
                {
                    // Each call turns the indicator a further 360 degrees over 500 ms.
                    await Indicator.RelRotateTo(360, 500);
                }
            });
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
            isAnimated = false;
            // Pairs with the subscription made in OnAppearing.
            MessagingCenter.Unsubscribe<ViewModels.SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        public async Task Dismiss(string doneMsg)
        {
            msg.Text = doneMsg;

            // Keeps the final message visible for 1.5 seconds before closing.
            await Task.Delay(1500);
            await Dismiss();
        }

        public async Task Dismiss()
        {
            // Any exception from popping is swallowed, so callers never see it.
            try
            {
                await Navigation.PopPopupAsync();
            }
            catch
            {
                //ignored
            }
        }

        public string Message
        {
            set
            {
                msg.Text = value;
            }
            get
            {
                return msg.Text;
            }
        }

        public static async Task<ProgressDialog> Show(string message)
        {
            var dialog = new ProgressDialog(message);
            // The push is awaited, so the dialog is already shown when it is returned.
            await Application.Current.MainPage.Navigation.PushPopupAsync(dialog);
            return dialog;
        }
    }
}
