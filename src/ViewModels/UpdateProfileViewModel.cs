/*
 * Validates the edited profile and posts it with the user's token. Only on success does it copy
 * the fields into the shared CurrentUser and rewrite User.json. A progress dialog covers the
 * request, and a message dialog reports the outcome.
 */
using mPass.Views;
using mPassCore.Implementations;
using mPassCore.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    /// <summary>
    /// Edits the current user's names, username and country, and saves them on the server and in
    /// User.json.
    /// </summary>
    public class UpdateProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Plain auto-properties raise no change notice, so values set in code after binding do not
        /// reach the view.
        /// </summary>
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// The English names of the regions of .NET's specific cultures.
        /// </summary>
        public List<string> Countries { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(x => new RegionInfo(x.Name).EnglishName).Distinct().OrderBy(x => x).ToList();

        public ICommand SaveCommand => new Command(Save);

        public UpdateProfileViewModel()
        {
            var user = AppInstance.Essentials.CurrentUser;
            FirstName = user.FirstName;
            LastName = user.LastName;
            Username = user.Username;
            Country = user.Country;
        }

        async void Save()
        {
            // The first name is the only required field; whitespace alone counts as empty.
            if (string.IsNullOrWhiteSpace(FirstName))
            {
                MessageDialog.Show(GetTranslation("FirstNameText"), GetTranslation("FirstNameValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            var user = AppInstance.Essentials.CurrentUser;
            // Names and username are trimmed, and a null last name or username stays null; the
            // country is sent as chosen.
            var profile = new User { FirstName = FirstName.Trim(), LastName = LastName?.Trim(), Username = Username?.Trim(), Country = Country };

            var pd = await ProgressDialog.Show(GetTranslation("ProcessingRequestText"));

            try
            {
                var result = await ApiCaller.Post("https://mpass-api.example/api/user/update", profile, user.Token);
                // The progress dialog is dismissed before any message dialog, so the two never
                // overlap.
                await pd.Dismiss();
                if (result.Successful)
                {
                    // CurrentUser changes only after the server accepts the update, so a failed
                    // request leaves it as it was.
                    user.FirstName = profile.FirstName;
                    user.LastName = profile.LastName;
                    user.Username = profile.Username;
                    user.Country = profile.Country;
                    await SaveFile(JsonConvert.SerializeObject(user), "User.json", FolderEmum.General);
                    MessageDialog.Show(GetTranslation("UpdateProfileText"), GetTranslation("ProfileUpdatedText"), DialogType.Success, GetTranslation("OKText"));
                }
                else
                {
                    // For a non-success HTTP status, this is ApiCaller's text, such as "500
                    // Internal Server Error".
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
