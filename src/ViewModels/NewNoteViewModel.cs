/*
 * Collects a note's title, details, optional photo, colour and category and posts it to the note
 * service for the signed-in user. The constructor seeds the theme colour and starts an unawaited
 * category load that preselects a category by CategoryName. Photo picking is open only to premium
 * users and stores the image as Base64 for saving, while the colour and category popups write
 * their picks back through event handlers. SaveNote validates title and details, passes the Note
 * through Helper.DeformNote and posts it; on success it reloads notes, closes the page and
 * broadcasts "update".
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using mPass.Views;
using mPassCore.Helpers;
using mPass.Models;
using mPassCore.Models;
using mPass.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using mPassCore.Implementations;
using System.IO;
using Microsoft.AppCenter.Crashes;

using Command = Xamarin.Forms.Command;

namespace mPass.ViewModels
{
    public class NewNoteViewModel : BaseViewModel
    {
        private string categoryName;
        private bool isImageVisible;
        private Category category;
        private string thumbnail;


        public NewNoteViewModel()
        {
            // _color comes from BaseViewModel and backs CurrentColor; SelectColor later replaces
            // it with the picked colour.
            _color = (Color)Application.Current.Resources["ThemeColor"];
            // Setup is async void, so the constructor returns before the category lookup finishes.
            Setup();
        }

        public string NoteName { get; set; }

        public string NoteDetails { get; set; }

        public string ImageBase64 { get; set; }

        public string ImageURL { get; set; }

        public string CategoryName { get => categoryName; set => SetProperty(ref categoryName, value); }

        public Category Category { get => category; set => SetProperty(ref category, value); }

        /// <summary>
        /// Becomes true once a picked photo has a file path, which lets the preview show.
        /// </summary>
        public bool IsImageVisible { get => isImageVisible; set => SetProperty(ref isImageVisible, value); }

        public Color CurrentColor { get => _color; set => SetProperty(ref _color, value); }

        public string ImageThumbnail { get => thumbnail; set => SetProperty(ref thumbnail, value); }

        /// <summary>
        /// Hex string from the colour dialog, sent as the note's Hex; it stays null if no colour
        /// was picked.
        /// </summary>
        public string SelectedColor { get; set; }

        public ICommand SaveCommand => new Command(SaveNote);

        public ICommand SelectImageCommand => new Command(SelectImage);

        public ICommand SelectColorCommand => new Command(SelectColor);

        public ICommand SelectCategoryCommand => new Command(SelectCategory);

        private async void Setup()
        {
            //use local categories for loading
            AllCategories = await LoadLocalCategories();

            // Exact Name match against CategoryName as it is when the load completes; no match
            // falls back to an empty Category, so the later Category?.Name reads that object.
            Category = AllCategories.Where(x => x.Name == CategoryName).FirstOrDefault();
            if (Category == null) Category = new Category();
        }

        private async void SaveNote()
        {
            // Only title and details are required, and whitespace-only counts as empty. Unlike the
            // account fields, neither is trimmed before sending.
            if (string.IsNullOrWhiteSpace(NoteName))
            {
                MessageDialog.Show(GetTranslation("NoteTitleText"), GetTranslation("NoteTitleValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }
            if (string.IsNullOrWhiteSpace(NoteDetails))
            {
                MessageDialog.Show(GetTranslation("NoteDetailsText"), GetTranslation("NoteDetailsValText"), DialogType.Info, GetTranslation("OKText"));
                return;
            }

            var note = new Note()
            {
                NoteName = NoteName,
                NoteDetails = NoteDetails,
                ImageURL = ImageURL,
                ImageData = ImageBase64,
                Hex = SelectedColor,
                Category = Category?.Name,
                UserEmail = AppInstance.Essentials.CurrentUser.Email
            };
            // The note posted is the one returned by Helper.DeformNote, not the instance built
            // above.
            note = Helper.DeformNote(note);

            string url = "https://vault-service.example/api/note/new";

            var pd = await ProgressDialog.Show(GetTranslation("SavingNoteText"));
            try
            {
                ApiResponse result = await ApiCaller.Post(url, note, AppInstance.Essentials.CurrentUser.Token);
                if (result.Successful)
                {
                    // Notes reload before the page closes and "update" is sent, so listeners read
                    // the saved note.
                    await LoadNotes();
                    await pd.Dismiss(GetTranslation("SuccessText"));
                    PopMasterDetails();
                    // A fresh BaseViewModel is the sender, so subscribers must be registered for
                    // BaseViewModel and "update" to receive it.
                    MessagingCenter.Send(new BaseViewModel(), "update");
                }
                else
                {
                    await pd.Dismiss();
                    MessageDialog.Show(GetTranslation("ErrorText"), result.ErrorMessage, DialogType.Error, GetTranslation("OKText"), () =>
                    {
                        // Runs after the error dialog is confirmed; only a Premium restriction
                        // opens the purchase page, on the main thread.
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
            //open image
            if (AppInstance.Essentials.CurrentUser.IsPremium)
            {
                // The media plugin is initialised before IsPickPhotoSupported is read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                    return;
                }

                var options = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Medium
                };

                var selectedFile = await CrossMedia.Current.PickPhotoAsync(options);
                // Null means the user cancelled, and the current image is kept.
                if (selectedFile == null)
                    return;
                using MemoryStream ms = new MemoryStream();
                using (var stream = selectedFile.GetStream())
                    await stream.CopyToAsync(ms);
                var bytes = ms.ToArray();
                //100kb limit
                if (bytes.Length > 100 * 1000)
                {
                    MessageDialog.Show(GetTranslation("FileSizeText"), GetTranslation("FileSizeTooLargeText"), DialogType.Info, GetTranslation("OKText"));
                    return;
                }
                ImageBase64 = Convert.ToBase64String(bytes);
                // The preview uses the local file path while only the Base64 data is sent;
                // ImageURL is not touched here.
                ImageThumbnail = selectedFile.Path;
                IsImageVisible = !string.IsNullOrWhiteSpace(ImageThumbnail);
            }
            else
            {
                // Non-premium users are sent to the purchase page instead of the picker.
                LoadMasterDetails(new PurchasePage(), false);
            }
        }

        private async void SelectColor()
        {
            var vc = new SelectColorDialog();
            vc.SelectionSucceeded += (s, arg) =>
            {
                SelectedColor = arg.Hex;
                // Color.FromHex turns the picked hex, e.g. "#FF0000", into the colour shown, while
                // SelectedColor keeps the string for saving.
                CurrentColor = Color.FromHex(SelectedColor);
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }

        private async void SelectCategory()
        {
            //select category of this module
            var vc = new SelectCategoryDialog("Note");
            // Limited to the "Note" module; the pick replaces the Category chosen in Setup.
            vc.SelectionSucceeded += (s, arg) =>
            {
                Category = arg;
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }
    }
}
