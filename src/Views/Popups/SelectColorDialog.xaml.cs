/*
 * Popup page listing colors: picking one raises SelectionSucceeded with the chosen ColorHex and
 * closes the popup. While shown, a "language" message from SettingsViewModel rebuilds its XAML.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectColorDialog : PopupPage
    {
        public event EventHandler<Models.ColorHex> SelectionSucceeded;

        public SelectColorDialog()
        {
            InitializeComponent();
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
            MessagingCenter.Unsubscribe<ViewModels.SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        private void ColorListView_SelectionChanged(object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection == null)
                return;

            // An empty selection or an item that is not a ColorHex yields null, which is still
            // passed to handlers.
            var selectedColor = e.CurrentSelection?.FirstOrDefault() as Models.ColorHex;

            SelectionSucceeded?.Invoke(this, selectedColor);

            // Subscribers are notified before the popup is popped, and the pop is not awaited.
            Navigation.PopPopupAsync(true);
        }
    }
}
