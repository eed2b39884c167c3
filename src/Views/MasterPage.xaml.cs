using mPass.Models;
using mPass.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
   
        public event EventHandler<DashboardMenuItem> MenuSelected;

        public MasterPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Subscribed only while visible; OnDisappearing removes it, so language changes made
            // elsewhere don't reach this page until it appears again.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Re-running InitializeComponent rebuilds the XAML tree, so the Translate markup
                // re-reads the strings in the new language. It also creates a new MasterViewModel
                // as BindingContext, so menu state held by the old one is lost.
                // The old names go first, or registering them again throws.
                ClearValue(Xamarin.Forms.Internals.NameScope.NameScopeProperty);
                InitializeComponent();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        private void MenuTapped(object sender, EventArgs e)
        {
            // Both item templates put MenuTapped on the StackLayout whose BindingContext is the
            // DashboardMenuItem, so menu and sub-menu taps raise the same event.
            var selected = (DashboardMenuItem)(sender as StackLayout).BindingContext;
            MenuSelected?.Invoke(this, selected);
        }
    }
}
