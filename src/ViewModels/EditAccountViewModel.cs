/*
 * Backs the account edit screen, working on SelectedAccount, which must be set before any command
 * runs because no handler checks it for null. Bound fields and the colour, image and category
 * popups write straight into the account and copy values into bindable properties. SaveAccount
 * checks name, username and password in that order, passes the account through
 * Helper.DeformAccount, and posts it to the update endpoint with the current user's token. On
 * success it reloads accounts, returns to the password category page and broadcasts an "update"
 * message. On failure it closes the progress dialog and shows an error, and exceptions are also
 * sent to App Center.
 */
using mPass.Models;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Helpers;
using mPassCore.Implementations;
using mPassCore.Models;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class EditAccountViewModel : BaseViewModel
    {
        private Account _account;
        /// <summary>
        /// Display copies of account values, updated by the popups along with the account itself.
        /// </summary>
        private string category, _accountColor, thumbnail;
        private bool _isPassword;

        public Account SelectedAccount
        {
            get { return _account; }
            set { SetProperty(ref _account, value); }
        }

        public string Category
        {
            get { return category; }
            set { SetProperty(ref category, value); }
        }

        public string AccountColor
        {
            get { return _accountColor; }
            set { SetProperty(ref _accountColor, value); }
        }

        /// <summary>
        /// _color is set from the ThemeColor resource in the constructor.
        /// </summary>
        public Color CurrentColor
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }

        public string ImageThumbnail
        {
            get { return thumbnail; }
            set { SetProperty(ref thumbnail, value); }
        }

        public bool IsPassword
        {
            get { return _isPassword; }
            set { SetProperty(ref _isPassword, value); }
        }

        /// <summary>
        /// Flips IsPassword, which starts as true.
        /// </summary>
        public ICommand ShowPasswordCommand => new Command(() =>
        {
            IsPassword = !IsPassword;
        });

        public ICommand SaveCommand => new Command(SaveAccount);

        public ICommand SelectImageCommand => new Command(SelectImage);

        public ICommand SelectColorCommand => new Command(SelectColor);

        public ICommand SelectCategoryCommand => new Command(SelectCategory);

        private async void SaveAccount()
        {
            // Only the first empty field is reported, and text of only whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(SelectedAccount.AccountName))
            {
                MessageDialog.Show(GetTranslation("AccountNameText"), GetTranslation("AccountNameValText"), DialogType.Info, GetTranslation("OKText"), null);
                return;
            }
            else if (string.IsNullOrWhiteSpace(SelectedAccount.Username))
            {
                MessageDialog.Show(GetTranslation("AccountUsernameText"), GetTranslation("AccountUsernameValText"), DialogType.Info, GetTranslation("OKText"), null);
                return;
            }
            else if (string.IsNullOrWhiteSpace(SelectedAccount.Password))
            {
                MessageDialog.Show(GetTranslation("PasswordText"), GetTranslation("PasswordValText"), DialogType.Info, GetTranslation("OKText"), null);
                return;
            }
            else
            {
                // The account is replaced with its DeformAccount result before posting, and that
                // result is what gets sent.
                SelectedAccount = Helper.DeformAccount(SelectedAccount);
                string url = "https://vault-api.example/api/account/update";
                // Every branch below dismisses this dialog: with a success message, without one on
                // an API error, or in the catch.
                var pd = await ProgressDialog.Show(GetTranslation("SavingAccountText"));
                try
                {
                    ApiResponse result = await ApiCaller.Post(url, SelectedAccount, AppInstance.Essentials.CurrentUser.Token);

                    if (result.Successful)
                    {
                        await pd.Dismiss(GetTranslation("SuccessText"));

                        // The accounts reload off the UI thread before the page is shown, so its
                        // tiles and the listeners of "update" read the new list.
                        await Task.Run(LoadAccounts);

                        PopMasterDetails(new PasswordCategoryPage());

                        // Sent with a new BaseViewModel as sender, so subscribers must listen on
                        // that type and the "update" message.
                        MessagingCenter.Send(new BaseViewModel(), "update");
                    }
                    else
                    {
                        await pd.Dismiss();
                        // The server's error message is shown as returned.
                        MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"), null);
                    }
                }
                catch (Exception e)
                {
                    await pd.Dismiss();
                    MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"), null);
                    Crashes.TrackError(e);
                }
            }
        }

        private async void SelectImage()
        {
            // The account name is required because the image dialog is built from it.
            if (string.IsNullOrWhiteSpace(SelectedAccount.AccountName))
            {
                MessageDialog.Show(GetTranslation("AccountNameText"), GetTranslation("AccountNameValText"), DialogType.Info, GetTranslation("OKText"), null);
                return;
            }
            else
            {
                SelectImageDialog dialog = new SelectImageDialog(SelectedAccount.AccountName);
                dialog.SelectionSucceeded += (s, arg) =>
                {
                    // The bound thumbnail and the account's thumbnail both take arg.ImageURL,
                    // whichever way the image was chosen.
                    ImageThumbnail = SelectedAccount.ImageThumbnail = arg.ImageURL;
                    // A URL image clears the stored image data and a picked file clears the URL.
                    if (arg.isUrl)
                    {
                        SelectedAccount.ImageURL = arg.ImageURL;
                        SelectedAccount.ImageData = null;
                    }
                    else
                    {
                        SelectedAccount.ImageData = arg.Base64String;
                        SelectedAccount.ImageURL = null;
                    }
                };

                await Application.Current.MainPage.Navigation.PushPopupAsync(dialog);
            }
        }

        private async void SelectColor()
        {
            SelectColorDialog dialog = new SelectColorDialog();
            dialog.SelectionSucceeded += (s, arg) =>
            {
                // The chosen hex is stored on the account and in AccountColor.
                SelectedAccount.Hex = arg.Hex;
                AccountColor = arg.Hex;
            };

            await Application.Current.MainPage.Navigation.PushPopupAsync(dialog);
        }

        private async void SelectCategory()
        {
            SelectCategoryDialog dialog = new SelectCategoryDialog("Password");
            dialog.SelectionSucceeded += (s, arg) =>
            {
                // A null result clears the category on both the property and the account.
                Category = arg?.Name;
                SelectedAccount.Category = arg?.Name;
            };

            await Application.Current.MainPage.Navigation.PushPopupAsync(dialog);
        }

        public EditAccountViewModel()
        {
            _color = (Color)Application.Current.Resources["ThemeColor"];
            // A placeholder image shows until one is chosen, and IsPassword starts as true.
            thumbnail = "AddLogo.png";
            _isPassword = true;
        }
    }
}
