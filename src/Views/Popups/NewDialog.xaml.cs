/*
 * Shows a popup with two choices: a left choice set from the DialogOption passed in (password or
 * note, each with its own label text and icon resource) and a fixed right choice that reports
 * Category. Tapping either one closes the popup first and then raises SelectionSucceeded with the
 * chosen option. While the popup is visible, a "language" message from SettingsViewModel re-runs
 * InitializeComponent.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        public event EventHandler<DialogOption> SelectionSucceeded;

        public DialogOption Options { get; set; }

        public string LeftIcon { get; set; }

        public NewDialog(DialogOption option)
        {
            InitializeComponent();
            Options = option;
            SetDialog(option);
            // Set after SetDialog so that bindings read LeftIcon, which raises no change notice
            // when it is set later.
            this.BindingContext = this;
            CloseWhenBackgroundIsClicked = true;
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<ViewModels.SettingsViewModel>(this, "language", obj =>
            {
                InitializeComponent();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing so a hidden popup no longer reloads on
            // language messages.
            MessagingCenter.Unsubscribe<ViewModels.SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        void SetDialog(DialogOption option)
        {
            switch (option)
            {
                case DialogOption.Password:
                    LeftTxt.Text = Helpers.TranslationHelper.GetValue("AddPasswordText");
                    LeftIcon = (string)Application.Current.Resources["Password"];
                    break;
                case DialogOption.Note:
                    LeftTxt.Text = Helpers.TranslationHelper.GetValue("AddNoteText");
                    LeftIcon = (string)Application.Current.Resources["Note"];
                    break;
                // Other options keep the XAML label and leave LeftIcon null.
                default:
                    break;
            }
        }

        async void LeftTapped(object sender, EventArgs e)
        {
            // Awaited so the popup is off the stack before handlers run.
            await Navigation.PopPopupAsync();
            SelectionSucceeded?.Invoke(this, Options);
        }

        async void RightTapped(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            SelectionSucceeded?.Invoke(this, DialogOption.Category);
        }

    }
}
