/*
 * Backs the settings page: language choice, the multi-device and fingerprint switches, and the
 * premium status text. Switch states are read from preferences in the constructor and written back
 * by their commands; the multi-device state is also posted to the server. A free user who turns on
 * a premium switch is sent to the purchase page, and the switch is set back off.
 */
using mPass.Helpers;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Implementations;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    /// <summary>
    /// Settings and subscription status. Sends the "language" message, on which open pages
    /// rebuild their text.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private string languageName;
        private bool allowMultiple, allowFingerprintAuth;

        public string LanguageName
        {
            get => languageName;
            set => SetProperty(ref languageName, value);
        }

        public bool AllowMultiple
        {
            get => allowMultiple;
            set => SetProperty(ref allowMultiple, value);
        }

        public bool AllowFingerprintAuth
        {
            get => allowFingerprintAuth;
            set => SetProperty(ref allowFingerprintAuth, value);
        }

        public string VersionNumber => AppInfo.VersionString;

        public string Image => IsPremium ? "premium.png" : "free.png";

        public string StatusHeading => GetTranslation(IsPremium ? "PremiumUserText" : "FreeUserText");

        public string StatusCaption => GetTranslation(IsPremium ? "PremiumUserCaptionText" : "FreeUserCaptionText");

        public bool SeePremium => !IsPremium;

        /// <summary>
        /// Null for a free user, so the expiry line stays empty.
        /// </summary>
        public DateTime? ExpiryDate => IsPremium ? Preferences.Get("ExpiryDate", AppInstance.Essentials.CurrentUser.ExpiryDate.Date) : (DateTime?)null;

        /// <summary>
        /// Each read of these command properties builds a new Command.
        /// </summary>
        public ICommand UpdateCommand => new Command(() => LoadMasterDetails(new UpdateProfilePage()));

        public ICommand PurchaseCommand => new Command(() => LoadMasterDetails(new PurchasePage()));

        public ICommand StatusCommand => new Command(() => LoadMasterDetails(new SubscriptionStatusPage()));

        /// <summary>
        /// The command parameter is the URL that Launcher opens.
        /// </summary>
        public ICommand LinkCommand => new Command<string>(async (url) => { await Launcher.OpenAsync(url); });

        public ICommand LanguageCommand => new Command(async () =>
        {
            var vc = new SelectLanguageDialog();
            vc.SelectionSucceeded += (s, arg) =>
            {
                // The code is stored before the message is sent, so pages that rebuild on
                // "language" already read the new language through TranslationHelper.
                Preferences.Set("language", arg.LanguageCode);
                LanguageName = arg.LanguageName;
                MessagingCenter.Send(this, "language");
                // The dialog pops itself after this handler, so the restart question is shown
                // once it has gone.
                Device.BeginInvokeOnMainThread(() => RestartApp());
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        });

        /// <summary>
        /// The switch's binding has already set AllowMultiple to the new state.
        /// </summary>
        public ICommand MultipleDeviceCommand => new Command(async () =>
        {
            if (!IsPremium)
            {
                // Turning the switch back off runs this command again, which then only returns.
                if (AllowMultiple)
                    LoadMasterDetails(new PurchasePage());
                // A free user always ends with the switch off; the purchase page opens only on the
                // attempt to turn it on.
                AllowMultiple = false;
                return;
            }

            // The preference is stored before the server call, so it keeps the new state even if
            // the post fails.
            Preferences.Set("AllowMultiple", AllowMultiple);
            try
            {
                // The body is the bare JSON boolean true or false.
                await ApiCaller.Post("https://mpass-api.example/api/user/device/multiple", AllowMultiple, AppInstance.Essentials.CurrentUser.Token);
            }
            catch (Exception ex)
            {
                // Failures are only reported to App Center; the user sees no message.
                Crashes.TrackError(ex);
            }
        });

        public ICommand FingerprintCommand => new Command<bool>((value) =>
        {
            // Only turning the switch on is gated; turning it off is always saved.
            if (value && !IsPremium)
            {
                LoadMasterDetails(new PurchasePage());
                // Reset so that the preference below stores false for a free user.
                value = false;
                AllowFingerprintAuth = false;
            }

            // LoginViewModel reads this preference for the fingerprint sign-in.
            Preferences.Set("AllowFingerprint", value);
        });

        public SettingsViewModel()
        {
            // Defaults to "en" when no language has been chosen.
            var code = Preferences.Get("language", "en");
            LanguageName = Utilities.GetLanguages().FirstOrDefault(x => x.LanguageCode == code)?.LanguageName;
            // The switches start from their stored preferences, and both default to off.
            AllowMultiple = Preferences.Get("AllowMultiple", false);
            AllowFingerprintAuth = Preferences.Get("AllowFingerprint", false);
        }
    }
}
