/*
 * Handles sign-in, registration and re-binding of this device for an account. Login chooses
 * between ServerLogin and LocalLogin. ServerLogin authenticates through AuthenticateUser, loads
 * accounts, notes and categories, and then replaces the main page with the dashboard. LocalLogin
 * compares the entered password with the one from GetStoredPasswordAsync, opens the dashboard from
 * local data, and repeats the server work in the background. State is shared through the
 * Preferences keys ExistingUser, Reimagined, Email, IsPremium and DeviceId, and through the
 * password held in SecureStorage. When the server reports a multiple-devices restriction, SendOTP
 * and VerifyOTP take the user through OTP confirmation and a device update.
 */
using mPass.Views;
using mPassCore.Implementations;
using mPassCore.Models;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static mPass.ViewModels.BaseViewModel;

namespace mPass.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Password has a backing field so that every set, including the clears to empty after a
        /// server login, notifies the bound entry.
        /// </summary>
        string password;
        public string Email { get; set; }
        public string OTP { get; set; }
        public string ConfirmPassword { get; set; }
        public string Password { get => password; set => SetProperty(ref password, value); }

        bool _isPassword = true;
        public bool IsPassword
        {
            get => _isPassword;
            set => SetProperty(ref _isPassword, value);
        }

        public ICommand ShowPasswordCommand => new Command(() => { IsPassword = !IsPassword; });

        public ICommand ForgotPasswordCommand => new Command(() => { PushPageAsync(new ForgotPasswordPage()); });

        public ICommand LoginCommand => new Command(Login);

        public ICommand VerifyCommand => new Command(VerifyOTP);

        public ICommand RegisterCommand => new Command(Register);

        public ICommand GotoRegisterCommand => new Command(() => { PushPageAsync(new SignupPage()); });

        /// <summary>
        /// Fingerprint sign-in is gated twice: non-premium users go to the purchase page, and
        /// premium users without AllowFingerprint get an info dialog. A successful scan does not
        /// contact the server itself; it only supplies the stored password when needed and then
        /// runs the normal Login path.
        /// </summary>
        public ICommand FingerLoginCommand => new Command(async () =>
        {
            if (Preferences.Get("IsPremium", false))
            {
                if (Preferences.Get("AllowFingerprint", false))
                {
                    // The true argument is the plugin's flag for allowing alternative
                    // authentication; if no sensor is available, the command ends without a
                    // message.
                    var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(true);
                    if (isAvailable)
                    {
                        // The token cancels the prompt after 10 seconds; a cancelled or failed
                        // scan leaves Authenticated false and nothing more happens.
                        var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
                        var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(GetTranslation("FingerprintAuthenticationText"), GetTranslation("FingerprintAuthText")), cancelToken);

                        if (result.Authenticated)
                        {
                            // A password the user has already typed takes precedence over the
                            // stored one.
                            if (Preferences.Get("ExistingUser", false) && string.IsNullOrWhiteSpace(Password))
                            {
                                Password = await GetStoredPasswordAsync();
                            }

                            Login();
                        }
                    }
                }
                else
                {
                    MessageDialog.Show(GetTranslation("FingerprintText"), GetTranslation("FingerprintValText"), DialogType.Info, GetTranslation("OKText"));
                }
            }
            else
            {
                await PushPageAsync(new PurchasePage());
            }
        });

        public ICommand GotoLoginCommand => new Command(() =>
        {
            // ExistingUser is set by a successful AuthenticateUser and cleared by a password reset
            // or a background multiple-devices restriction.
            if (Preferences.Get("ExistingUser", false))
            {
                PushPageAsync(new MasterLoginPage());
            }
            else
            {
                PushPageAsync(new NewLoginPage());
            }
        });

        public LoginViewModel()
        {
            RatingNotifier();
        }

        public async void Login()
        {
            bool existingUser = Preferences.Get("ExistingUser", false);
            bool isReimagined = Preferences.Get("Reimagined", false);

            // For a returning user the saved Email fills an empty field, so entering only the
            // password is enough; an email that was typed is kept.
            if (existingUser && Preferences.ContainsKey("Email") && string.IsNullOrWhiteSpace(Email))
            {
                Email = Preferences.Get("Email", null);
            }

            if (string.IsNullOrWhiteSpace(Email))
            {
                MessageDialog.Show(GetTranslation("EmailAddressText"), GetTranslation("EmailAddressValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                MessageDialog.Show(GetTranslation("MasterPasswordText"), GetTranslation("PasswordValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            // Local login needs all three: an earlier login, the Reimagined flag and a non-empty
            // stored password. For example, ExistingUser true with Reimagined unset still goes to
            // the server, and a successful AuthenticateUser then sets Reimagined so the next login
            // can be local.
            if (!existingUser || !isReimagined || string.IsNullOrWhiteSpace(await GetStoredPasswordAsync()))
            {
                await ServerLogin();
            }
            else
            { 
                LocalLogin();
            }
        }

        /// <summary>
        /// Checks the master password offline and opens the dashboard at once from the saved user
        /// record and the lists returned by LoadLocalAccounts, LoadLocalNotes and
        /// LoadLocalCategories; a wrong password only shows an error.
        /// </summary>
        async void LocalLogin()
        {
            // An exact, case-sensitive string comparison with the stored value.
            if (await GetStoredPasswordAsync() == Password)
            {
                try
                {
                    string userJson = await OpenFile("User.json", FolderEmum.General);

                    // A stored password with no User.json falls back to a full server login, which
                    // loads the lists and opens the dashboard itself or shows why it could not.
                    if (string.IsNullOrWhiteSpace(userJson))
                    {
                        await ServerLogin();
                        return;
                    }
                    else
                    {
                        // The saved server response becomes CurrentUser without any network call.
                        var user = JsonConvert.DeserializeObject<User>(userJson);
                        AppInstance.Essentials.CurrentUser = user;
                    }

                        AllAccounts = await LoadLocalAccounts();
                        AllNotes = await LoadLocalNotes();
                        AllCategories = await LoadLocalCategories();

                        SetMainPage(new DashboardMasterDetailPage
                        {
                            Detail = new NavigationPage(new PasswordCategoryPage())
                        });

                    // These tasks start after the dashboard is shown and are not awaited, so their
                    // exceptions do not reach the catch below. The background AuthenticateUser
                    // reuses the Password still held in the field, and on success saves it again
                    // and clears it.
                    Task.Run(() => AuthenticateUser(true));
                    Task.Run(() => CheckPurchase());
                    Task.Run(() => LoadAccounts());
                    Task.Run(() => LoadNotes());
                    Task.Run(() => LoadCategories(false));
                    Task.Run(() => LoadStats());
                }
                catch(Exception ex)
                {
                    MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
            else
            {
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("WrongPasswordText"), DialogType.Error, GetTranslation("OKText"));
            }
        }

        /// <summary>
        /// Shows a progress dialog and authenticates. On success it loads data and switches to the
        /// dashboard; a restriction gets its own dialog and returns early, and any other failure
        /// shows the server's message. Every path dismisses the dialog.
        /// </summary>
        async Task ServerLogin()
        {
            var pd = await ProgressDialog.Show(GetTranslation("ValidatingCredentialsText"));

            try
            {
                var loginResult = await AuthenticateUser();

                if (loginResult.Successful)
                {
                    // A DeviceId is recorded only for premium users and only when none is saved
                    // yet, so an existing value is not overwritten here.
                    if(AppInstance.Essentials.CurrentUser.IsPremium && Preferences.Get("DeviceId", null) == null)
                    {
                        Preferences.Set("DeviceId", AppInstance.Essentials.CurrentUser.DeviceId);
                    }

                    // The lambda is a statement, so awaiting Task.Run waits only for the
                    // CheckPurchase call to return before the lists load.
                    await Task.Run(() => { CheckPurchase(); });

                    // Accounts, notes and categories load one after another before the dashboard
                    // replaces the main page, while stats load in the background.
                    await LoadAccounts();
                    await LoadNotes();
                    await LoadCategories(false);

                    Task.Run(() => LoadStats());

                    await pd.Dismiss(GetTranslation("SuccessText"));

                    SetMainPage(new DashboardMasterDetailPage
                    {
                        Detail = new NavigationPage(new PasswordCategoryPage())
                    });

                    // AuthenticateUser has already cleared this field after saving the value to
                    // secure storage.
                    Password = string.Empty;
                }
                else
                {
                    if(loginResult.Restriction != RestrictionType.None)
                    {
                        await pd.Dismiss();

                        string text;
                        DialogType dt;
                        switch (loginResult.Restriction)
                        {
                            case RestrictionType.MultipleDevices:
                                // The restricted response still carries the user record, and
                                // VerifyOTP later needs its Token.
                                AppInstance.Essentials.CurrentUser = JsonConvert.DeserializeObject<User>(loginResult.Response.ToString());

                                bool isPremium = AppInstance.Essentials.CurrentUser.IsPremium;
                                text = isPremium ? GetTranslation("UnlockDeviceText") : GetTranslation("MultipleDevicePremiumText");
                                dt = isPremium ? DialogType.Info : DialogType.Premium;

                                // Continue sends premium users into the OTP flow to re-bind this
                                // device and everyone else to the purchase page; Cancel passes no
                                // action.
                                MessageDialog.Show(GetTranslation("MultipleDevicesText"), text, dt, GetTranslation("ContinueText"), () =>
                                {
                                    // Navigation triggered by the dialog callback is posted to the
                                    // main thread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (AppInstance.Essentials.CurrentUser.IsPremium)
                                        {
                                            SendOTP();
                                        }
                                        else
                                        {
                                            PushPageAsync(new PurchasePage());
                                        }
                                    });
                                }, GetTranslation("CancelText"), null);
                                break;
                            case RestrictionType.EmailConfirmation:
                                // Continue passes no action; the second button resends the
                                // verification email for the trimmed address and reports the
                                // result through a new progress dialog assigned to pd.
                                MessageDialog.Show(GetTranslation("EmailAddressText"), loginResult.ErrorMessage, DialogType.Info, GetTranslation("ContinueText"), null, GetTranslation("ResendEmailText"), () =>
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                {
                                        pd = await ProgressDialog.Show(GetTranslation("SendingVerifyEmailText"));

                                        var mailResult = await ApiCaller.Post("https://mpass-api.example/api/email/send", Email.Trim());
                                        if (mailResult.Successful)
                                        {
                                            await pd.Dismiss(GetTranslation("SuccessText"));
                                        }
                                        else
                                        {
                                            await pd.Dismiss(GetTranslation("ErrorText"));
                                        }
                                    });
                                });
                                break;
                        }

                        return;
                    }
                    else
                    {
                        await pd.Dismiss();
                        MessageDialog.Show(GetTranslation("ErrorText"), loginResult.ErrorMessage, DialogType.Error, GetTranslation("OKText"));
                    }
                }
            }
            catch(Exception ex)
            {
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Posts the trimmed email, the password and the device identity. On success it sets
        /// CurrentUser, saves Email, the password, ExistingUser, Reimagined and IsPremium, writes
        /// the raw response to User.json without awaiting, and clears Password. In a background
        /// check, a multiple-devices restriction instead removes the stored password and clears
        /// ExistingUser and IsPremium, so the next login goes to the server; it also re-saves any
        /// current user as non-premium.
        /// </summary>
        async Task<ApiResponse> AuthenticateUser(bool isBackgroundAuth = false)
        {
            string url = "https://mpass-api.example/api/login";
            var userInfo = new UserInfo { Email = Email.Trim(), Password = Password, DeviceName = AppInstance.Essentials.DeviceName, DeviceId = AppInstance.Essentials.DeviceId };
            var result = await ApiCaller.Post(url, userInfo);

            if(result.Successful)
            {
                var responseJson = result.Response.ToString();
                AppInstance.Essentials.CurrentUser = JsonConvert.DeserializeObject<User>(responseJson);

                // The request sends the trimmed email, but the Email preference keeps the value as
                // typed.
                Preferences.Set("Email", Email);
                await SetStoredPasswordAsync(Password);
                Preferences.Set("ExistingUser", true);
                Preferences.Set("Reimagined", true);
                Preferences.Set("IsPremium", AppInstance.Essentials.CurrentUser.IsPremium);

                // LocalLogin reads this file back later as the user record.
                Task.Run(() => SaveFile(responseJson, "User.json", FolderEmum.General));

                Password = string.Empty;
            }
            else if(isBackgroundAuth && result.Restriction == RestrictionType.MultipleDevices)
            {
                await SetStoredPasswordAsync(null);
                Preferences.Set("ExistingUser", false);
                Preferences.Set("IsPremium", false);

                if (AppInstance.Essentials.CurrentUser != null)
                {
                    AppInstance.Essentials.CurrentUser.IsPremium = false;
                    var userJson = JsonConvert.SerializeObject(AppInstance.Essentials.CurrentUser);

                    Task.Run(() => SaveFile(userJson, "User.json", FolderEmum.General));
                }
            }

            // Callers get the response on every outcome and decide how to present a failure.
            return result;
        }

        /// <summary>
        /// Reads the password from SecureStorage and moves a value left in Preferences into it. For
        /// example, with SecureStorage empty and Preferences holding "abc", the key is removed,
        /// "abc" is written to SecureStorage and returned. An empty preference is removed and
        /// returned, but not copied.
        /// </summary>
        private static async Task<string> GetStoredPasswordAsync()
        {
            string stored = await SecureStorage.GetAsync("Password");
            if (stored == null && Preferences.ContainsKey("Password"))
            {
                stored = Preferences.Get("Password", null);
                Preferences.Remove("Password");
                if (!string.IsNullOrEmpty(stored))
                {
                    await SecureStorage.SetAsync("Password", stored);
                }
            }
            return stored;
        }

        /// <summary>
        /// Removes the Preferences copy on every call; a null or empty value deletes the
        /// SecureStorage entry, and any other value overwrites it.
        /// </summary>
        private static async Task SetStoredPasswordAsync(string value)
        {
            Preferences.Remove("Password");
            if (string.IsNullOrEmpty(value))
            {
                SecureStorage.Remove("Password");
            }
            else
            {
                await SecureStorage.SetAsync("Password", value);
            }
        }

        /// <summary>
        /// Registers with the trimmed email, the password and the device name but no DeviceId. It
        /// saves the DeviceId the server returns and replaces the main page with NewLoginPage
        /// without logging in.
        /// </summary>
        public async void Register()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                MessageDialog.Show(GetTranslation("EmailAddressText"), GetTranslation("EmailAddressValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                MessageDialog.Show(GetTranslation("MasterPasswordText"), GetTranslation("PasswordValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            // An ordinal, case-sensitive match is required, so "Abc" and "abc" differ.
            if (!Password.Equals(ConfirmPassword))
            {
                MessageDialog.Show(GetTranslation("MasterPasswordText"), GetTranslation("PasswordMatchText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            string url = "https://mpass-api.example/api/register";
            var userInfo = new UserInfo { Email = Email.Trim(), Password = Password, DeviceName = AppInstance.Essentials.DeviceName };

            var pd = await ProgressDialog.Show(GetTranslation("RegisteringAccountText"));

            try
            {
                var result = await ApiCaller.Post(url, userInfo);
                if (result.Successful)
                {
                    var user = JsonConvert.DeserializeObject<User>(result.Response.ToString());
                    // Unlike ServerLogin, registration overwrites any DeviceId already saved.
                    Preferences.Set("DeviceId", user.DeviceId);
                    await pd.Dismiss(GetTranslation("RegisterSuccessText") + Environment.NewLine + GetTranslation("CheckVerifyEmailText"));
                    SetMainPage(new NewLoginPage());
                }
                else
                {
                    await pd.Dismiss();
                    MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"));
                }
            }
            catch (Exception ex)
            {
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Requests an OTP with the reason "reset device", then pushes OTPPage bound to this
        /// instance so VerifyOTP sees the same Email and the CurrentUser set by ServerLogin.
        /// </summary>
        async void SendOTP()
        {
            string url = "https://mpass-api.example/api/otp/send";
            UserOTP userOtp = new UserOTP { Email = Email, Reason = "reset device" };

            var pd = await ProgressDialog.Show(GetTranslation("ProcessingRequestText"));
            try
            {
                var result = await ApiCaller.Post(url, userOtp);
                if (result.Successful)
                {
                    await pd.Dismiss();
                    await PushPageAsync(new OTPPage() { BindingContext = this });
                }
                else
                {
                    await pd.Dismiss();
                    MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"));
                }
            }
            catch (Exception ex)
            {
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Verifies the OTP and then updates the device using CurrentUser.Token; the page is popped
        /// and the new DeviceId saved only when both calls succeed.
        /// </summary>
        async void VerifyOTP()
        {
            if (string.IsNullOrWhiteSpace(OTP))
            {
                MessageDialog.Show(GetTranslation("OTPText"), GetTranslation("PleaseEnterOTPText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            string url = "https://mpass-api.example/api/otp/verify";
            var pd = await ProgressDialog.Show(GetTranslation("ProcessingRequestText"));

            try
            {
                // int.Parse runs inside the try, so input such as "12a" ends in the generic error
                // and an App Center report rather than the OTP prompt.
                UserOTP userOtp = new UserOTP { Email = Email, OTP = int.Parse(OTP), Reason = "reset device" };
                var result = await ApiCaller.Post(url, userOtp);
                if (result.Successful)
                {
                    url = "https://mpass-api.example/api/user/device/update";
                    var deviceInfo = new UserInfo {  DeviceName = AppInstance.Essentials.DeviceName };
                    result = await ApiCaller.Post(url, deviceInfo, AppInstance.Essentials.CurrentUser.Token);

                    // The dialog is dismissed once both requests finish, whatever the second one
                    // returned.
                    await pd.Dismiss();

                    if (result.Successful)
                    {
                        await PopPageAsync();
                        // The body of the device-update response is stored as the new DeviceId.
                        Preferences.Set("DeviceId", result.Response.ToString());
                        MessageDialog.Show(GetTranslation("DeviceUpdateText"), GetTranslation("DeviceUpdateSuccessText"), DialogType.Success, GetTranslation("OKText"));
                    }
                    else
                    {
                        MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"));
                    }
                }
                else
                { 
                    await pd.Dismiss();
                    MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"));
                }
            }
            catch (Exception ex)
            {
                await pd.Dismiss();
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
