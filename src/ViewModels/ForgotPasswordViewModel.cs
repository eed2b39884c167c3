/*
 * Runs a three-step password reset: an email on the first page, a new password and its
 * confirmation on the second, and an OTP on the third. Each page is pushed with this same instance
 * as its BindingContext, so values typed earlier are still here at the last step. GotoNewPassword
 * and GotoOTP check their input before pushing the next page, and GotoOTP also asks the server to
 * send an OTP to the email. ChangePassword posts the email, the new password and the parsed OTP,
 * and on success leaves a login page as the only page.
 */
using mPass.Views;
using mPassCore.Implementations;
using mPassCore.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        public string Email { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public string OTP { get; set; }

        /// <summary>
        /// Starts true so password entries are masked; ShowPasswordCommand flips it, and
        /// SetProperty raises the change notification that updates bound entries.
        /// </summary>
        bool _isPassword = true;
        public bool IsPassword
        {
            get => _isPassword;
            set => SetProperty(ref _isPassword, value);
        }

        /// <summary>
        /// These command properties build a new Command on every read instead of caching one.
        /// </summary>
        public ICommand ShowPasswordCommand => new Command(() => { IsPassword = !IsPassword; });

        public ICommand NewPasswordCommand => new Command(GotoNewPassword);

        public ICommand OTPCommand => new Command(GotoOTP);

        public ICommand ChangePasswordCommand => new Command(ChangePassword);

        async void GotoNewPassword()
        {
            // A whitespace-only email counts as empty, but a valid email is not trimmed here or
            // when it is sent later.
            if (string.IsNullOrWhiteSpace(Email))
            {
                MessageDialog.Show(GetTranslation("EmailAddressText"), GetTranslation("EmailAddressValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            // Binding the next page to this instance lets it write NewPassword and ConfirmPassword
            // into the object that already holds Email.
            await PushPageAsync(new NewPasswordPage() { BindingContext = this });
        }

        async void GotoOTP()
        {
            if (string.IsNullOrWhiteSpace(NewPassword))
            {
                MessageDialog.Show(GetTranslation("MasterPasswordText"), GetTranslation("PasswordValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            // String.Equals is ordinal and case-sensitive, so "Abc" and "abc" do not match; a null
            // ConfirmPassword also fails without throwing, because NewPassword is known to be
            // non-null here.
            if (!NewPassword.Equals(ConfirmPassword))
            {
                MessageDialog.Show(GetTranslation("MasterPasswordText"), GetTranslation("PasswordMatchText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            string url = "https://mpass-api.example/api/otp/send";
            UserOTP userOtp = new UserOTP { Email = Email, Reason = "change password" };

            // The progress dialog is created before the try, and each branch below dismisses it
            // before showing a message or navigating.
            var pd = await ProgressDialog.Show(GetTranslation("ProcessingRequestText"));

            try
            {
                var result = await ApiCaller.Post(url, userOtp);
                if (result.Successful)
                {
                    await pd.Dismiss();
                    await PushPageAsync(new ForgotPasswordOTPPage() { BindingContext = this });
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

        async void ChangePassword()
        {
            // TryParse rejects empty, non-numeric and out-of-range input, for example "12a" shows
            // the prompt, while "00123" is accepted as 123.
            if (!int.TryParse(OTP, out int otp))
            {
                MessageDialog.Show(GetTranslation("OTPText"), GetTranslation("PleaseEnterOTPText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            string url = "https://mpass-api.example/api/user/password/reset";
            // The parsed number is sent, not the typed text, along with the Email and NewPassword
            // gathered on the earlier pages.
            UserPassword userPw = new UserPassword { Email = Email, NewPassword = NewPassword, OTP = otp };

            var pd = await ProgressDialog.Show(GetTranslation("ProcessingRequestText"));

            try
            {
                var result = await ApiCaller.Post(url, userPw);
                if (result.Successful)
                {
                    await pd.Dismiss(GetTranslation("PasswordResetSuccessText"));

                    // With ExistingUser false, LoginViewModel.Login skips the local password check
                    // and goes to the server.
                    Preferences.Set("ExistingUser", false);
                    // Inserting the login page before the current root and then popping to root
                    // leaves that login page as the only page, dropping every reset page.
                    AppInstance.MainPage.Navigation.InsertPageBefore(new NewLoginPage(), AppInstance.MainPage.Navigation.NavigationStack.First());
                    await AppInstance.MainPage.Navigation.PopToRootAsync();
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
