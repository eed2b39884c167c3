/*
 * View model for one account's detail screen: it shows a favorite star, masks or reveals the
 * password, copies it, opens an edit page and deletes the account after a confirmation. A favorite
 * toggle flips the flag locally, redraws the star, then posts the account on a background task.
 * The `working` flag holds off further toggles until that request ends, and a failure flips flag
 * and star back. A delete posts the account, closes the page, then removes the local file and
 * reloads accounts before broadcasting "update". SelectedAccount must be set before any command
 * runs.
 */
using mPassCore.Implementations;
using System;
using mPassCore.Models;
using Xamarin.Forms;
using System.Windows.Input;
using mPass.Views;
using System.Threading.Tasks;
using mPassCore.Helpers;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;

namespace mPass.ViewModels
{
    public class AccountDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards ToggleFavorite against overlapping requests; it is set when a request starts and
        /// cleared after success, or after the failure rollback on the main thread.
        /// </summary>
        private bool working = false;
        public AccountDetailsViewModel()
        {
            // Reads the app-level ThemeColor resource so the page starts in the theme color.
            _color = (Color)Application.Current.Resources["ThemeColor"];
            // The password starts masked; with ShowPassword false, the two flags begin as
            // opposites.
            _isPassword = true;
            if (SelectedAccount != null)
            {
                SetFavorite(SelectedAccount.IsFavorite);
            }
        }

        FontImageSource favImage;
        public FontImageSource FavImage
        {
            get => favImage;
            set => SetProperty(ref favImage, value);
        }

        public Account SelectedAccount { get; set; }

        public Color CurrentColor { 
            get => _color; 
            set => SetProperty(ref _color, value); 
        }

        private bool _isPassword;
        public bool IsPassword
        {
            get => _isPassword;
            set => SetProperty(ref _isPassword, value);
        }

        private bool _showPassword;
        public bool ShowPassword
        {
            get => _showPassword;
            set => SetProperty(ref _showPassword, value);
        }

        #region Commands

        /// <summary>
        /// Each read of these expression-bodied properties builds a new Command instance.
        /// </summary>
        public ICommand FavoriteCommand =>
            new Command(ToggleFavorite);

        /// <summary>
        /// Both flags flip together, so they stay opposite: from true/false one tap gives
        /// false/true.
        /// </summary>
        public ICommand ProcessPasswordCommand => new Command(() =>
        {
            IsPassword = !IsPassword;
            ShowPassword = !ShowPassword;
        });

        public ICommand EditCommand => new Command(() =>
        {
            // The edit page gets a fresh view model seeded from the selected account; a blank or
            // whitespace thumbnail such as "  " falls back to "AddLogo.png".
            var editpage = new EditAccountPage()
            {
                BindingContext = new EditAccountViewModel
                {
                    SelectedAccount = this.SelectedAccount,
                    AccountColor = this.SelectedAccount.Hex,
                    Category = this.SelectedAccount.Category,
                    ImageThumbnail = !string.IsNullOrWhiteSpace(this.SelectedAccount.ImageThumbnail) ? this.SelectedAccount.ImageThumbnail : "AddLogo.png"
                }
            };

            LoadMasterDetails(editpage, true);
        });

        public ICommand CopyCommand => new Command(() =>
        {
            Clipboard.SetTextAsync(SelectedAccount.Password);
        });

        public ICommand DeleteCommand =>
            new Command(Delete);

        #endregion

        /// <summary>
        /// Toggles the favorite status of an account
        /// </summary>
        void ToggleFavorite()
        {
            // A second tap while a request is in flight does nothing.
            if (working == false)
            {
                IsBusy = true;
                working = true;

                // TOGGLE FIRST
                SelectedAccount.IsFavorite = !SelectedAccount.IsFavorite;
                // Read after the toggle, so the star reflects the new state before the server
                // answers.
                var isFavorite = SelectedAccount.IsFavorite;

                // THEN SET
                SetFavorite(isFavorite);

                // The update runs off the UI thread; the icon changes at once and is turned back if
                // the request fails.
                Task.Run(() =>
                {
                    UpdateAccount();
                });
            }
        }

        public void SetFavorite(bool status)
        {
            // Favorites use the solid icon font in orange, others the regular font in light gray;
            // the glyph is the same in both states.
            var favorite = status ? (OnPlatform<string>)Application.Current.Resources["IconFontSolid"] : (OnPlatform<string>)Application.Current.Resources["IconFont"];
            var favoriteColor = status ? Color.Orange : Color.LightGray;

            var favIcon = favorite.Platforms;
            var favIconSource = string.Empty;

            // The resource's platform entries are read by position, so their order must be
            // Android, UWP, iOS; any other platform gets no font family chosen here.
            switch(Device.RuntimePlatform)
            {
                case "Android":
                    favIconSource = favIcon[0].Value.ToString();
                    break;
                case "UWP":
                    favIconSource = favIcon[1].Value.ToString();
                    break;
                case "iOS":
                    favIconSource = favIcon[2].Value.ToString();
                    break;
            }
            FavImage = new FontImageSource()
            {
                FontFamily = favIconSource,
                Glyph = "\uF005",
                Color = favoriteColor
            };
        }

        async void UpdateAccount()
        {
            // The request body is the account as returned by Helper.DeformAccount, not the raw
            // object.
            var deformedAcc = Helper.DeformAccount(this.SelectedAccount);
            var updateAccountUrl = "https://vault-api.example/api/account/update";
            try
            {
                var result = await ApiCaller.Post(updateAccountUrl, deformedAcc, AppInstance.Essentials.CurrentUser.Token);
                if (result.Successful)
                {
                    // The list is reloaded before the page is popped, so the screen underneath
                    // sees the new favorite state.
                    await LoadAccounts();
                    PopMasterDetails();
                    // Subscribers listening for "update" refresh on the main thread after the list
                    // has been reloaded.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new BaseViewModel(), "update"));
                    // On success the flag is cleared on the background thread; the failure path
                    // clears it on the main thread.
                    working = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // Not saved: the star is turned back and the user is told.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The assignment flips the flag back and passes the restored value to SetFavorite
                // in one step.
                SetFavorite(SelectedAccount.IsFavorite = !SelectedAccount.IsFavorite);
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                working = false;
            });
        }

        /// <summary>
        /// Nothing is sent unless the user picks Yes; the callback moves DeleteAccount onto the
        /// main thread.
        /// </summary>
        void Delete()
        {
            MessageDialog.Show(GetTranslation("DeleteAccountText"),
                                GetTranslation("DeleteAccountConfirmationText"),
                                DialogType.Question,
                                GetTranslation("YesText"),
                                () => { Device.BeginInvokeOnMainThread(() => DeleteAccount()); },
                                GetTranslation("NoText"));
        }

        async void DeleteAccount()
        {
            string url = "https://vault-api.example/api/account/delete";
            // The progress dialog opens before the request and is dismissed on every path below.
            var pd = await ProgressDialog.Show(GetTranslation("DeletingAccountText"));
            try
            {
                ApiResponse result = await ApiCaller.Post(url, SelectedAccount, AppInstance.Essentials.CurrentUser.Token);
                if (result.Successful)
                {
                    await pd.Dismiss(GetTranslation("SuccessText"));
                    PopMasterDetails();

                    // Local cleanup runs after the page is closed: for an Id of 42 it deletes
                    // "42.json" in the Accounts folder, then reloads accounts and notifies
                    // "update" subscribers.
                    Task.Run(async () =>
                    {
                        await this.DeleteFile(SelectedAccount.Id + ".json", FolderEmum.Accounts);
                        await LoadAccounts();
                        MessagingCenter.Send(new BaseViewModel(), "update");
                    });

                    return;
                }

                // A rejected request shows the server's ErrorMessage, while an exception shows the
                // generic unknown-error text and is reported to Crashes.
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"),
                                    result.ErrorMessage,
                                    DialogType.Error,
                                    GetTranslation("OKText"));
                return;
            }
            catch (Exception ex)
            {
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"),
                             GetTranslation("UnknownErrorText"),
                             DialogType.Error,
                             GetTranslation("OKText"));

                Crashes.TrackError(ex);
                return;
            }
        }
    }
}
