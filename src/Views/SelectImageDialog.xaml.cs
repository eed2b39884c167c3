/*
 * Shows a popup that looks up logo suggestions for a search text and lets the user pick one from
 * the list or from the photo gallery. The constructor starts a spinner loop and the suggestion
 * request, and GetSuggestions hides LoadingView when it finishes, which also ends the spinner.
 * Both ways of choosing raise SelectionSucceeded with an ImageResult and then close the popup.
 * While the page is visible, a language change message rebuilds its layout.
 */
using mPass.Controls;
using mPass.Helpers;
using mPassCore.Implementations;
using mPassCore.Models;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using mPass.ViewModels;

namespace mPass.Views
{
    public partial class SelectImageDialog : PopupPage
    {
        #region Properties
        /// <summary>
        /// Sent, trimmed, as the request body in GetSuggestions, so it must be set before that call
        /// and must not be null.
        /// </summary>
        public String SearchParam { get; set; }
        #endregion

        #region Events
        public event EventHandler<ImageResult> SelectionSucceeded = null;
        #endregion

        #region Constructor
        public SelectImageDialog(String param)
        {
            InitializeComponent();

            this.SearchParam = param;

            CloseWhenBackgroundIsClicked = true; //Close popup when clicked on background area.


            // Rotates LoadingView one full turn per pass until GetSuggestions hides it. It runs on
            // a worker task so the constructor is not held up.
            Task.Run(async () =>
            {
                while (LoadingView.IsVisible)
                {
                    await LoadingView.RelRotateTo(360d);
                }
            });

            // Not awaited, so the request runs while the popup is already showing.
            GetSuggestions();
        }

        protected override void OnAppearing()
        {
            // Rebuilds the XAML when SettingsViewModel publishes "language", so translated texts
            // reload. OnDisappearing removes this subscription.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                this.InitializeComponent();
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }
        #endregion

        #region Factory
        private async void GetSuggestions()
        {
            NoItemView.IsVisible = false;

            var endpoint = "https://logo-service.example/api/logos";

            try
            {
                var resp = await ApiCaller.Post<String>(endpoint, this.SearchParam.Trim());

                if (resp.Successful)
                {
                    // Each result carries only a relative URL, and the loop below turns it into a
                    // full ImageURL under the logo path.
                    var imgList = JsonConvert.DeserializeObject<List<ImageResult>>(resp.Response.ToString());

                    // The UI changes are sent to the main thread because the awaited call may
                    // resume on another thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        var arrImg = new List<ImageResult>();
                        foreach (var img in imgList)
                        {
                            img.ImageURL = "https://logo-service.example/logos/" + img.URL;

                            arrImg.Add(img);
                        }

                        ImageListView.ItemsSource = arrImg;

                        LoadingView.IsVisible = false;
                    });
                }
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // Runs after success, failure or an exception. On success it is queued after the list
            // update, so it sees the new ItemsSource. A missing or empty list shows NoItemView,
            // and LoadingView is hidden in every case.
            Device.BeginInvokeOnMainThread(() => 
            {
                var items = ImageListView.ItemsSource as List<ImageResult>;
                if (items == null || items.Count < 1)
                {
                    NoItemView.IsVisible = true;
                }

                LoadingView.IsVisible = false;
            });
        }
        #endregion


        #region Events
         private async void AddLogo(object sender, EventArgs e)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    MessageDialog.Show(TranslationHelper.GetValue("ErrorText"), TranslationHelper.GetValue("UnknownErrorText"), DialogType.Error, TranslationHelper.GetValue("OKText"), null);
                    return;
                }

                var options = new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium
                };

                var selectedFile = await CrossMedia.Current.PickPhotoAsync(options);

                if (selectedFile == null)
                    return;

                using MemoryStream ms = new MemoryStream();
                using (var stream = selectedFile.GetStream())
                    await stream.CopyToAsync(ms);
                var bytes = ms.ToArray();

                // Limit of 25000 bytes on the copied data: a 30,000-byte photo is refused with an
                // info dialog, while a 20,000-byte one goes on.
                if (bytes.Length > 25000)
                {
                    MessageDialog.Show(TranslationHelper.GetValue("FileSizeText"), TranslationHelper.GetValue("FileSizeTooLarge25KBText"), DialogType.Info, TranslationHelper.GetValue("OKText"), null);
                    return;
                }

                // Gallery picks carry their data inline as Base64, with the local file path as
                // ImageURL, unlike service results.
                ImageResult img = new ImageResult
                {
                    Base64String = Convert.ToBase64String(bytes),
                    ImageURL = selectedFile.Path
                };

                //Gallery
                SelectionSucceeded?.Invoke(this, img);
                await Navigation.PopPopupAsync();
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void CancelBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        private void ImageListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection == null) return;

            // Takes the first selected item, or null if the selection is empty, passes it to
            // subscribers and closes the popup.
            var item = e.CurrentSelection.FirstOrDefault() as ImageResult;

            SelectionSucceeded?.Invoke(this, item);
            Navigation.PopPopupAsync();
        }
        #endregion

    }
}
