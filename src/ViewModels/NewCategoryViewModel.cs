/*
 * Builds a category from a name, an icon code and a colour chosen from a fixed list, and posts it
 * with the current module name to the category service. The constructor preselects the first
 * colour, the icon dialog replaces CategoryIcon, and SaveCategory validates all three before
 * sending. On success the categories are reloaded, the popup is closed and "update" is broadcast;
 * a rejected post shows the service message and exceptions go to App Center.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using mPassCore.Models;
using mPass.Models;
using mPass.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using mPassCore.Implementations;
using mPass.Views;
using Microsoft.AppCenter.Crashes;

using Command = Xamarin.Forms.Command;
using Xamarin.Forms.Internals;

namespace mPass.ViewModels
{
    public class NewCategoryViewModel : BaseViewModel
    {
        private List<ColorHex> allColors;
        private ColorHex selectedColor;
        private string categoryName;
        /// <summary>
        /// Starts non-empty, so the icon check in SaveCategory passes unless the icon is cleared.
        /// </summary>
        private string categoryIcon = "\uf03e";

        /// <summary>
        /// Sent unchanged as the category's ModuleName; nothing in this class sets it, so it is
        /// null unless a caller assigns it.
        /// </summary>
        public string ModuleName { get; set; }

        public List<ColorHex> AllColors { get => allColors; set => SetProperty(ref allColors, value); }

        public ColorHex SelectedColor { get => selectedColor; set => SetProperty(ref selectedColor, value); }

        public string CategoryName { get => categoryName; set => SetProperty(ref categoryName, value); }

        public string CategoryIcon { get => categoryIcon; set => SetProperty(ref categoryIcon, value); }

        public ICommand SaveCategoryCommand => new Command(SaveCategory);

        public ICommand SelectIconCommand => new Command(SelectIcon);

        public NewCategoryViewModel()
        {
            AllColors = Helpers.Utilities.GetColors();
            // The first colour is preselected; an empty list leaves SelectedColor null, and
            // SaveCategory then refuses to save.
            SelectedColor = AllColors.FirstOrDefault();
        }

        private async void SelectIcon()
        {
            var vc = new SelectIconDialog();
            vc.SelectionSucceeded += (s, arg) =>
            {
                // Stores the picked icon's Code as it is, with no validation.
                CategoryIcon = arg.Code;
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }

        private async void SaveCategory()
        {
            // All three checks show the same generic error and return before the progress dialog
            // or any request is started.
            if (string.IsNullOrWhiteSpace(CategoryName))
            {
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                return;
            }
            if (string.IsNullOrWhiteSpace(CategoryIcon))
            {
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                return;
            }
            if (SelectedColor == null)
            {
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                return;
            }

            //add category to datastore
            var pd = await ProgressDialog.Show(GetTranslation("SavingCategoryText"));
            // Building the category is inside the try, so an exception there, such as from reading
            // the current user, is caught, closes the progress dialog and is tracked.
            try
            {
                string url = "https://vault-service.example/api/category/new";
                var category = new Category()
                {
                    Name = CategoryName.Trim(),
                    Icon = CategoryIcon,
                    Color = SelectedColor.Hex,
                    ModuleName = this.ModuleName,
                    UserEmail = AppInstance.Essentials.CurrentUser.Email
                };

                ApiResponse result = await ApiCaller.Post(url, category, AppInstance.Essentials.CurrentUser.Token);
                // The progress dialog is dismissed before the result is checked. A failed response
                // leaves the popup open and shows the service's message.
                await pd.Dismiss();
                if (result.Successful)
                {
                    // Categories reload before "update", so its listeners read the new list.
                    await System.Threading.Tasks.Task.Run(() => LoadCategories(false));
                    // The popup closes only after the awaited Task.Run reload has finished.
                    await PopPopupAsync();
                    // Unlike the account and note screens, this instance is the sender; the
                    // explicit BaseViewModel type argument keeps it matching subscribers
                    // registered for BaseViewModel.
                    MessagingCenter.Send<BaseViewModel>(this, "update");
                }
                else
                {
                    MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"));
                }
            }
            catch (Exception e)
            {
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                //track exception with appcenter
                Crashes.TrackError(e);
            }
        }
    }
}
