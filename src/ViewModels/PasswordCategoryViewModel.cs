/*
 * Builds the password category list with an account count for each category. PopulateValues loads
 * categories and accounts, files accounts with a blank category under "Uncategorized" and counts
 * accounts per category name. It then keeps the Password categories plus "Uncategorized". The new
 * command opens a chooser for creating an account or a category.
 */
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Models;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class PasswordCategoryViewModel : BaseViewModel
    {
        private List<Category> _categories;

        public bool IsBackButtonVisible => false;

        public string Heading { get; set; }

        public List<Category> Categories
        {
            get { return _categories; }
            set { SetProperty(ref _categories, value); }
        }
        public ICommand NewCommand => new Command(SelectOption);

        public async void PopulateValues()
        {
            AllCategories = await this.LoadLocalCategories();
            AllAccounts = await LoadLocalAccounts();
            if (AllAccounts != null && AllCategories != null)
            {

                foreach (var account in AllAccounts)
                {
                    if (string.IsNullOrWhiteSpace(account.Category))
                    {
                        // Blank or whitespace categories are changed on the loaded accounts, so
                        // they are counted under Uncategorized below.
                        account.Category = "Uncategorized";
                    }
                }

                foreach (var item in AllCategories)
                {
                    // Counts match names exactly: three accounts in "Email" and one blank account
                    // give Email 3 and Uncategorized 1.
                    item.Count = AllAccounts.Where(x => x.Category == item.Name).Count();
                }

            }

            // Uncategorized is kept whatever module it belongs to.
            Categories = AllCategories.Where(x => x.ModuleName == "Password" || x.Name == "Uncategorized").ToList();
        }

        private async void SelectOption()
        {
            var page = new NewDialog(DialogOption.Password);

            page.SelectionSucceeded += async (s, arg) =>
                                {
                                    switch (arg)
                                    {
                                        case DialogOption.Password:
                                            {
                                                // The new account page gets a null heading here,
                                                // unlike the per-category account list, which passes
                                                // its own heading.
                                                LoadMasterDetails(new NewAccountPage(null), false);
                                                break;
                                            }
                                        case DialogOption.Category:
                                            {
                                                // The new category dialog is given the Password
                                                // module name, the same one the filter above keeps.
                                                var newCategoryDialog = new NewCategoryDialog("Password");
                                                await Application.Current.MainPage.Navigation.PushPopupAsync(newCategoryDialog);
                                                break;
                                            }
                                    }
                                };
            await Application.Current.MainPage.Navigation.PushPopupAsync(page);
        }
    }
}
