using mPassCore.Models;
using mPass.Helpers;
using mPass.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordCategoryPage : ContentPage
    {
        public PasswordCategoryPage()
        {
            InitializeComponent();
            vm.PopulateValues();
        }

        protected override void OnAppearing()
        {
            // Subscribed on each appearance and dropped again in OnDisappearing.
            MessagingCenter.Subscribe(this, "language", (SettingsViewModel obj) =>
            {
                // Rerunning the XAML re-evaluates the Translate bindings in the new language; it
                // also creates a new view model instance, so the vm field then refers to that new
                // one, which is filled again.
                InitializeComponent();
                vm.PopulateValues();
            });
            // Dropped first, so a page that appears again keeps one subscription. It stays while
            // the page is hidden, as "update" comes from the pages shown over it.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "update");
            MessagingCenter.Subscribe(this, "update", (BaseViewModel obj) =>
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

        private void ShowMenu(object sender, EventArgs e)
        {
            vm.ShowMenu();
        }

        private void AddClicked(object sender, EventArgs e)
        {
            vm.NewCommand.Execute(null);
        }

        private void CategoryTapped(object sender, EventArgs e)
        {
            // The sender is the tile Grid from the item template, whose BindingContext is that
            // tile's Category.
            var item = (Category)(sender as Grid).BindingContext;
            vm.LoadMasterDetails(new MyPasswordPage(item.Name), false);
        }
    }
}
