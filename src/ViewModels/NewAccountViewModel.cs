/*
 * Collects a new password entry's name, username, password, image, colour and category from
 * bindings, then posts it to the account service for the signed-in user. Construction starts an
 * unawaited category load that preselects a category by CategoryName, and the select commands open
 * popups whose SelectionSucceeded handlers write back into the bound properties. SaveAccount
 * validates the fields in order, passes the Account through Helper.DeformAccount and posts it with
 * the user's token. On success it reloads accounts, closes the page and broadcasts "update"; a
 * rejected post shows the service message and may lead to the purchase page, and exceptions are
 * reported to App Center.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using mPass.Views;
using mPassCore.Helpers;
using mPass.Models;
using mPassCore.Models;
using Microsoft.AppCenter.Crashes;
using mPass.Views.Popups;
using Rg.Plugins.Popup.Extensions;

using Command = Xamarin.Forms.Command;
using mPassCore.Implementations;
using System.ComponentModel;

namespace mPass.ViewModels
{
    public class NewAccountViewModel : BaseViewModel
    {
        private string categoryName;
        private string appName;
        private string username;
        private Category category;
        private string thumbnail;
        private string _accountColor;
        private bool _isPassword;

        public NewAccountViewModel()
        {
            // _color is declared in BaseViewModel; seeding it from the ThemeColor resource gives
            // CurrentColor the app theme until something replaces it, and the cast throws if that
            // resource is missing or not a Color.
            _color = (Color)Application.Current.Resources["ThemeColor"];
            // Starts with the password masked; ShowPasswordCommand flips this flag.
            _isPassword = true;
            // Setup is async void, so the constructor returns before the category lookup finishes.
            Setup();
        }

        public string Password { get; set; }

        /// <summary>
        /// SelectImage keeps ImageBase64 and ImageURL mutually exclusive: choosing one source
        /// clears the other.
        /// </summary>
        public string ImageBase64 { get; set; }

        public string ImageURL { get; set; }

        public string CategoryName { get => categoryName; set => SetProperty(ref categoryName, value); }

        public string AppName { get => appName; set => SetProperty(ref appName, value); }

        public string Username { get => username; set => SetProperty(ref username, value); }

        public Category Category { get => category; set => SetProperty(ref category, value); }

        public string ImageThumbnail { get => thumbnail; set => SetProperty(ref thumbnail, value); }

        public Color CurrentColor { get => _color; set => SetProperty(ref _color, value); }

        /// <summary>
        /// Hex string from the colour dialog, sent as the account's Hex; it stays null if no colour
        /// was picked.
        /// </summary>
        public string AccountColor { get => _accountColor; set => SetProperty(ref _accountColor, value); }

        public bool IsPassword { get => _isPassword; set => SetProperty(ref _isPassword, value); }

        /// <summary>
        /// Each read of these command properties builds a new Command, and a binding that reads
        /// once keeps that instance. Toggling turns true (masked) into false (shown) and back.
        /// </summary>
        public ICommand ShowPasswordCommand => new Command(() => { IsPassword = !IsPassword; });

        public ICommand SaveCommand => new Command(SaveAccount);

        public ICommand SelectImageCommand => new Command(SelectImage);

        public ICommand SelectColorCommand => new Command(SelectColor);

        public ICommand SelectCategoryCommand => new Command(SelectCategory);

        private async void Setup()
        {
            //use local categories for loading
            AllCategories = await LoadLocalCategories();

            // Matches on exact Name against CategoryName as it is when the load completes; if
            // nothing matches, an empty Category is used, so this step never leaves Category null.
            Category = AllCategories.Where(x => x.Name == CategoryName).FirstOrDefault();
            if (Category == null) Category = new Category();
        }

        private async void SaveAccount()
        {
            // Checks run in the order name, username, password; the first blank or whitespace-only
            // field shows its own message and stops the save before anything is sent.
            if (string.IsNullOrWhiteSpace(AppName))
            {
                MessageDialog.Show(GetTranslation("AccountNameText"), GetTranslation("AccountNameValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }
            if (string.IsNullOrWhiteSpace(Username))
            {
                MessageDialog.Show(GetTranslation("AccountUsernameText"), GetTranslation("AccountUsernameValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }
            if (string.IsNullOrWhiteSpace(Password))
            {
                MessageDialog.Show(GetTranslation("PasswordText"), GetTranslation("PasswordValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            // Name and username are trimmed, but the password is sent exactly as typed,
            // surrounding spaces included.
            var account = new Account()
            {
                AccountName = AppName.Trim(),
                Username = Username.Trim(),
                Password = Password,
                ImageURL = ImageURL,
                ImageData = ImageBase64,
                Category = Category?.Name,
                Hex = AccountColor,
                UserEmail = AppInstance.Essentials.CurrentUser.Email
            };
            // The object posted is the one returned by Helper.DeformAccount, not the instance
            // built above.
            account = Helper.DeformAccount(account);

            string url = "https://vault-service.example/api/account/new";

            // Every path below dismisses this dialog once: with a success text, plainly on a
            // rejected response, or in the catch.
            var pd = await ProgressDialog.Show(GetTranslation("SavingAccountText"));
            try
            {
                ApiResponse result = await ApiCaller.Post(url, account, AppInstance.Essentials.CurrentUser.Token);
                if (result.Successful)
                {
                    // Accounts are reloaded before the page closes and before "update" is sent, so
                    // listeners see the new entry.
                    await LoadAccounts();
                    await pd.Dismiss(GetTranslation("SuccessText"));
                    PopMasterDetails();
                    // A fresh BaseViewModel is the sender, so the type argument is BaseViewModel;
                    // only subscribers registered for that sender type and the "update" message
                    // receive it.
                    MessagingCenter.Send(new BaseViewModel(), "update");
                }
                else
                {
                    await pd.Dismiss();
                    MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"), () =>
                    {
                        // Runs when the error dialog's button is pressed; only a Premium
                        // restriction leads to the purchase page, which is opened on the main
                        // thread.
                        if (result.Restriction == RestrictionType.Premium)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LoadMasterDetails(new PurchasePage(), false);
                            });
                        }
                    });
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

        private async void SelectImage()
        {
            // The image dialog is built from AppName, so a name is required before an image can be
            // chosen.
            if (string.IsNullOrWhiteSpace(AppName))
            {
                MessageDialog.Show(GetTranslation("AccountNameText"), GetTranslation("AccountNameValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }
            var vc = new SelectImageDialog(AppName);
            vc.SelectionSucceeded += (s, arg) =>
            {
                // The thumbnail always shows arg.ImageURL; the chosen source then decides whether
                // the URL or the Base64 data is kept for saving, and the other is cleared.
                ImageThumbnail = arg.ImageURL;
                if (arg.isUrl)
                {
                    ImageURL = arg.ImageURL;
                    ImageBase64 = null;
                }
                else
                {
                    ImageBase64 = arg.Base64String;
                    ImageURL = null;
                }
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }

        private async void SelectColor()
        {
            var vc = new SelectColorDialog();
            vc.SelectionSucceeded += (s, arg) =>
            {
                // Only the hex string is stored; CurrentColor is left unchanged here.
                AccountColor = arg.Hex;
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }

        private async void SelectCategory()
        {
            //select category of this module
            var vc = new SelectCategoryDialog("Password");
            // The dialog is limited to the "Password" module, and the picked Category replaces the
            // one preselected in Setup.
            vc.SelectionSucceeded += (s, arg) =>
            {
                Category = arg;
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }
    }
}
