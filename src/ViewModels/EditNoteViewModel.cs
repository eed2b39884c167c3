/*
 * Backs the note edit screen, working on SelectedNote, which must be set before any command runs.
 * SaveNote requires a title and details, passes the note through Helper.DeformNote, and posts it
 * to the update endpoint with the user's token. On success it returns to the note category page at
 * once, then reloads notes in a background task that sends "update" when done. SelectImage, for
 * premium users only, picks a photo, limits its size and stores it as Base64 on the note. The
 * colour and category popups write into the note and copy values into bindable properties.
 */
using mPass.Models;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Helpers;
using mPassCore.Implementations;
using mPassCore.Models;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class EditNoteViewModel : BaseViewModel
    {
        /// <summary>
        /// Category keeps the whole chosen object, while CategoryName and the note store only its
        /// name.
        /// </summary>
        private Category category;
        private string categoryName;
        private bool isImageVisible;
        private string thumbnail;

        public Note SelectedNote { get; set; }

        public string ImageBase64 { get; set; }

        public string ImageURL { get; set; }

        public Category Category
        {
            get { return category; }
            set { SetProperty(ref category, value); }
        }

        public string CategoryName
        {
            get { return categoryName; }
            set { SetProperty(ref categoryName, value); }
        }

        public bool IsImageVisible
        {
            get { return isImageVisible; }
            set { SetProperty(ref isImageVisible, value); }
        }

        public string ImageThumbnail
        {
            get { return thumbnail; }
            set { SetProperty(ref thumbnail, value); }
        }

        public Color CurrentColor
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }

        public string SelectedColor { get; set; }

        public ICommand SaveCommand => new Command(SaveNote);

        public ICommand SelectImageCommand => new Command(SelectImage);

        public ICommand SelectColorCommand => new Command(SelectColor);

        public ICommand SelectCategoryCommand => new Command(SelectCategory);

        private async void SaveNote()
        {
            // The title is checked before the details, and text of only whitespace counts as
            // empty.
            if (string.IsNullOrWhiteSpace(SelectedNote.NoteName))
            {
                MessageDialog.Show(GetTranslation("NoteTitleText"), GetTranslation("NoteTitleValText"), DialogType.Info, GetTranslation("OKText"), null);
                return;
            }
            else if (string.IsNullOrWhiteSpace(SelectedNote.NoteDetails))
            {
                MessageDialog.Show(GetTranslation("NoteDetailsText"), GetTranslation("NoteDetailsValText"), DialogType.Info, GetTranslation("OKText"), null);
                return;
            }
            else
            {
                SelectedNote = Helper.DeformNote(SelectedNote);
                string url = "https://vault-api.example/api/note/update";
                var pd = await ProgressDialog.Show(GetTranslation("SavingNoteText"));
                try
                {
                    ApiResponse result = await ApiCaller.Post(url, SelectedNote, AppInstance.Essentials.CurrentUser.Token);

                    if (result.Successful)
                    {
                        await pd.Dismiss(GetTranslation("SuccessText"));

                        // The page opens before the reload below starts or finishes; the "update"
                        // message is what signals that the notes have been loaded.
                        PopMasterDetails(new NoteCategoryPage());

                        // The task is discarded, not awaited, so exceptions thrown inside it do
                        // not reach the catch below.
                        _ = Task.Run(async () =>
                        {
                            await LoadNotes();

                            // Sent only after LoadNotes completes, from the background task.
                            MessagingCenter.Send(new BaseViewModel(), "update");
                        });
                    }
                    else
                    {
                        await pd.Dismiss();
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
            // Non-premium users are sent to the purchase page instead.
            if (AppInstance.Essentials.CurrentUser.IsPremium)
            {
                // Initialize must finish before the pick-support check and the picker run.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"), null);
                    return;
                }

                var options = new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium
                };

                var selectedFile = await CrossMedia.Current.PickPhotoAsync(options);

                // A cancelled pick returns null, and the method ends without a message.
                if (selectedFile == null)
                {
                    return;
                }

                // The whole photo is copied into memory, and the file stream is closed before the
                // size check.
                using var ms = new System.IO.MemoryStream();
                using (var stream = selectedFile.GetStream())
                    await stream.CopyToAsync(ms);
                byte[] buf = ms.ToArray();

                // The limit applies to raw bytes before Base64 encoding: 100000 bytes pass and
                // 100001 are rejected. The accepted text grows by about a third, up to 133336
                // characters.
                if (buf.Length > 100000)
                {
                    MessageDialog.Show(GetTranslation("FileSizeText"), GetTranslation("FileSizeTooLargeText"),
                        DialogType.Info, GetTranslation("OKText"), null);
                    return;
                }

                ImageBase64 = Convert.ToBase64String(buf);
                // The thumbnail shows the picked file's local path, and the image is visible only
                // if that path is not blank.
                ImageThumbnail = selectedFile.Path;
                IsImageVisible = string.IsNullOrWhiteSpace(ImageThumbnail) ? false : true;
                // This Base64 text on the note is what SaveNote later posts.
                SelectedNote.ImageData = ImageBase64;
            }
            else
            {
                LoadMasterDetails(new PurchasePage());
            }
        }

        private async void SelectColor()
        {
            SelectColorDialog dialog = new SelectColorDialog();
            dialog.SelectionSucceeded += (s, arg) =>
            {
                SelectedColor = arg.Hex;
                SelectedNote.Hex = arg.Hex;
                // Color.FromHex turns the chosen hex into the displayed colour.
                CurrentColor = Color.FromHex(SelectedColor);
            };

            await Application.Current.MainPage.Navigation.PushPopupAsync(dialog);
        }

        private async void SelectCategory()
        {
            SelectCategoryDialog dialog = new SelectCategoryDialog("Note");
            dialog.SelectionSucceeded += (s, arg) =>
            {
                // A null result clears the category object and both names.
                Category = arg;
                SelectedNote.Category = arg?.Name;
                CategoryName = arg?.Name;
            };

            await Application.Current.MainPage.Navigation.PushPopupAsync(dialog);
        }

        public EditNoteViewModel()
        {
            // Starts from the ThemeColor resource until a colour is picked.
            _color = (Color)Application.Current.Resources["ThemeColor"];
        }
    }
}
