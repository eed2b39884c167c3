/*
 * Backs a password screen with two tasks. The first generates a password from character-class
 * switches and a length. The second rates a typed password and exposes the result as label text
 * and a colour. Rating is normally done locally. When the vulnerability check is on and the user
 * is premium, the rating comes from a remote service instead, falling back to local rating if the
 * call throws.
 */
using mPass.Models;
using mPass.Views;
using mPassCore.Engine.PasswordAnalyzer;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using mPassCore.Engine;
using MvvmHelpers;
using mPassCore.Responses.Password;
using Microsoft.AppCenter.Crashes;
using mPassCore.Implementations;

namespace mPass.ViewModels
{
    public partial class PasswordViewModel : BaseViewModel
    {
        public string Heading { get; set; }
        public bool IncludeUppercase { get; set; } = true;
        public bool IncludeLowercase { get; set; } = true;
        public bool IncludeSymbol { get; set; }
        public bool IncludeNumeric { get; set; } = true;
        public bool IncludeSpaces { get; set; }
        public string PasswordString { get; set; }

        public int PasswordLength { get; set; } = 10;

        /// <summary>
        /// Backing field for CheckVulnerability; the setter raises change notification so the bound
        /// switch updates when the non-premium dialog turns it off.
        /// </summary>
        public bool checkVulnerability;
        public bool CheckVulnerability { get => checkVulnerability; set => SetProperty(ref checkVulnerability, value); }

        private string _passwordStrength;
        public string PasswordStrength { get => _passwordStrength; set => SetProperty(ref _passwordStrength, value); }

        private Color _strengthColor;
        public Color StrengthColor { get => _strengthColor; set => SetProperty(ref _strengthColor, value); }

        private string _generatedPassword;
        public string GeneratedPassword { get => _generatedPassword; set => SetProperty(ref _generatedPassword, value); }

        private string _passwordStatus;
        public string PasswordStatus { get => _passwordStatus; set => SetProperty(ref _passwordStatus, value); }

        /// <summary>
        /// Each read builds a new Command instance.
        /// </summary>
        public ICommand GenerateCommand { get { return new Command(GeneratePassword); } }

        public ICommand AnalyzeCommand { get { return new Command(AnalyzePassword); } }
        /// <summary>
        /// The clipboard write is started but not awaited, so the command returns before the copy
        /// finishes.
        /// </summary>
        public ICommand CopyCommand { get { return new Command(() => { Clipboard.SetTextAsync(GeneratedPassword); }); } }

        private async void AnalyzePassword()
        {
            // Blank or whitespace-only input only shows an info dialog; no rating is changed.
            if (string.IsNullOrWhiteSpace(PasswordString))
                MessageDialog.Show(GetTranslation("PasswordText"), GetTranslation("AnalyzePawwordValText"), DialogType.Info, GetTranslation("OKText"));
            else if (CheckVulnerability)
            {
                // Only premium users reach the remote check; others get a dialog.
                if(AppInstance.Essentials.CurrentUser.IsPremium)
                {
                    var url = "https://password-manager-api.example/api/password/check";
                    var dialog = await ProgressDialog.Show(GetTranslation("CheckingPasswordVulText"));
                    try
                    {
                        // The raw password text is posted with the current user's token.
                        var response = await ApiCaller.Post(url, PasswordString, AppInstance.Essentials.CurrentUser.Token);
                        if (response.Successful)
                        {
                            await dialog.Dismiss();
                            // The response body is read as an integer and cast to
                            // PasswordVulnerability; non-numeric text makes int.Parse throw, which
                            // lands in the catch below.
                            var passwordVulnerability = (PasswordVulnerability)int.Parse(response.Response.ToString());

                            // A Strong verdict from the service still uses the local strength
                            // rating.
                            if (passwordVulnerability == PasswordVulnerability.Strong)
                            {
                                Analyze();
                            }
                            else
                            {
                                // The cast maps by underlying number, so each non-Strong
                                // PasswordVulnerability value must match the PasswordStrength
                                // value with the same number.
                                var strength = (mPassCore.Engine.PasswordAnalyzer.PasswordStrength)passwordVulnerability;
                                Analyze(strength);
                            }
                        }
                        else
                        {
                            // On an unsuccessful response only the dialog closes, so the
                            // previously shown strength and colour stay.
                            await dialog.Dismiss();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure falls back to local rating, and the exception is reported to
                        // App Center.
                        await dialog.Dismiss();
                        Analyze();
                        Crashes.TrackError(e);
                    }
                }
                else
                {
                    MessageDialog.Show(GetTranslation("PremiumFeatureText"), GetTranslation("PremiumPasswordVulText"), DialogType.Question, GetTranslation("YesText"), () =>  
                    {
                        // This callback turns the check off, then re-runs AnalyzePassword, which
                        // now takes the local branch.
                        CheckVulnerability = false;
                        AnalyzePassword(); 
                    }, GetTranslation("NoText"), () => 
                    {
                        // This callback opens the purchase page on the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoadMasterDetails(new PurchasePage(), false);
                        });                   
                    }); 
                }
                   
            }
            else
            {
                Analyze();
            }
        }

        private void Analyze()
        {
            // Computes a strength from the password text, then maps it to a (colour, label) pair.
            var passwordStrength = mPassCore.Engine.PasswordAnalyzer.PasswordCheck.GetPasswordStrength(PasswordCheck.GetPasswordStrength(PasswordString));
            PasswordStrength = passwordStrength.Item2;
            StrengthColor = passwordStrength.Item1;
        }

        /// <summary>
        /// Used for remote verdicts: skips local scoring and maps the given strength straight to
        /// colour and label.
        /// </summary>
        private void Analyze(mPassCore.Engine.PasswordAnalyzer.PasswordStrength strength)
        {
            var passwordStrength = mPassCore.Engine.PasswordAnalyzer.PasswordCheck.GetPasswordStrength(strength);
            PasswordStrength = passwordStrength.Item2;
            StrengthColor = passwordStrength.Item1;
        }

        private void GeneratePassword()
        {
            try
            {
                // With every character class off, the generator is not called; the password is
                // cleared and a validation message is shown instead.
                if (!IncludeLowercase && !IncludeNumeric && !IncludeSpaces && !IncludeSymbol && !IncludeUppercase)
                {
                    GeneratedPassword = string.Empty;
                    PasswordStatus = GetTranslation("PasswordVulnerabiltyValText");
                }
                else
                {
                    // The returned tuple carries the password in Item1 and a status text in Item2.
                    var result = PasswordGenerator.GeneratePassword(IncludeLowercase, IncludeUppercase, IncludeNumeric, IncludeSymbol, IncludeSpaces, PasswordLength);
                    GeneratedPassword = result.Item1;
                    PasswordStatus = result.Item2;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
