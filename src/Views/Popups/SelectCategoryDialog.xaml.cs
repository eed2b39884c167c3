/*
 * Shows the categories of one module in a popup, reloads them whenever an "update" message arrives
 * while the popup is visible, and reports a tapped category through SelectionSucceeded after
 * closing itself, except the first entry, which opens a dialog for a new category.
 */
using mPass.ViewModels;
using mPassCore.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCategoryDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        public SelectCategoryDialog(string moduleName)
        {
            InitializeComponent();

            ModuleName = moduleName;
            
            // ModuleName is kept as well, so later reloads query the same module.
            vm.Populate(moduleName);
        }

        public string ModuleName { get; set; }
        public event EventHandler<Category> SelectionSucceeded;

        protected override void OnAppearing()
        {
            CategoriesListView.SelectedItem = null;

            // Subscribing on every appearance stays balanced only because OnDisappearing removes
            // it again.
            MessagingCenter.Subscribe<BaseViewModel>(this, "update", (obj) =>
            {
                vm.Populate(ModuleName);
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // A closed popup is not shown again, so it stops listening.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "update");
            base.OnDisappearing();
        }

        private void CloseDialog(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        private async void CategoryTapped(object sender, EventArgs e)
        {
            Category selection = (Category)(sender as Grid).BindingContext;

            if(selection != null)
            {
                // This popup stays open here and no selection event is raised.
                if (selection == vm.Categories[0]) // Если новая категория
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new NewCategoryDialog(ModuleName));
                    return;
                }

                // The popup is removed before handlers run, so they see it already closed.
                await Navigation.PopPopupAsync();
                SelectionSucceeded?.Invoke(this, selection);
            }
        }
    }
}
