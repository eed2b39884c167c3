/*
 * Shows one note and acts on it: sharing, copying, reading aloud, editing, toggling the favourite
 * star and deleting. The caller sets SelectedNote, and every command works on that note. Toggling
 * the favourite changes the note locally first and redraws the star through SetFavorite.
 * UpdateNote then saves in the background and turns the change back if the save fails; the working
 * flag ignores further toggles until that ends. Deletion goes through a confirmation dialog and
 * the server call, then removes the local copy and sends an "update" message so lists reload.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using mPass.Helpers;
using mPass.Views;
using mPassCore.Helpers;
using mPassCore.Implementations;
using mPassCore.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;

namespace mPass.ViewModels
{
    public class NoteDetailsViewModel : BaseViewModel
    {
        public Note SelectedNote { get; set; }

        private FontImageSource favImage;
        public FontImageSource FavImage
        {
            get
            { return favImage; }
            set
            { SetProperty(ref favImage, value); }
        }

        public string heading;

        private bool isImageVisible;

        /// <summary>
        /// Set by ToggleFavorite and cleared only when UpdateNote ends, on success or on failure;
        /// while it is set, taps on the star are ignored.
        /// </summary>
        private bool working;

        public string Heading
        {
            get
            { return heading; }
            set
            { SetProperty(ref heading, value); }
        }
        public Color CurrentColor
        {
            get
            { return _color; }
            set
            { SetProperty(ref _color, value); }
        }

        public bool IsImageVisible
        {
            get { return isImageVisible; }
            set
            {
                SetProperty(ref isImageVisible, value);
            }
        }

        public NoteDetailsViewModel()
        {
            Heading = "Uncategorized";
            _color = (Color)Application.Current.Resources["ThemeColor"];
            if (SelectedNote != null)
            {
                SetFavorite(SelectedNote.IsFavorite);
            }
        }

        public ICommand ShareCommand => new Command(ShareNote);

        public ICommand FavoriteCommand => new Command(ToggleFavorite);

        public ICommand EditCommand => new Command(() =>
        {
            // The edit page gets the same note object and its category. The image shows only when
            // the thumbnail text contains ".png", so "photo.png" is shown and any other value
            // hides it.
            LoadMasterDetails(new EditNotePage
            {
                BindingContext = new EditNoteViewModel
                {
                    SelectedNote = SelectedNote,
                    CategoryName = SelectedNote.Category,
                    ImageThumbnail = SelectedNote.ImageThumbnail,
                    IsImageVisible = SelectedNote.ImageThumbnail.Contains(".png") ? true : false
                }
            });
        });
        public ICommand CopyCommand => new Command(() =>
        {
            Clipboard.SetTextAsync(SelectedNote.NoteDetails);
        });
        private async void ShareNote()
        {
            // The shared text is the note name, a line break, then the details; the name is also
            // used as the share sheet title.
            string body = SelectedNote.NoteName + " \r\n " + SelectedNote.NoteDetails;
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
            {
                Text = body,
                Title = SelectedNote.NoteName,
            });
        }

        public ICommand DeleteCommand => new Command(Delete);

        public ICommand ReadCommand => new Command(ReadAloud);

        private async void ReadAloud(object obj)
        {
            // Reading aloud is for premium users only; other users are sent to the purchase page
            // instead.
            if (AppInstance.Essentials.CurrentUser.IsPremium)
            {
                var settings = new SpeechOptions
                {
                    Volume = .5f,
                    Pitch = 2.0f
                };
                // Name and details are spoken one after the other at half volume and pitch 2.0,
                // and the second starts only when the first finishes.
                await  Task.Run(async () =>
                {
                    await TextToSpeech.SpeakAsync(SelectedNote.NoteName, settings);
                    await TextToSpeech.SpeakAsync(SelectedNote.NoteDetails, settings);
                });
            }
            else
            {
                LoadMasterDetails(new PurchasePage(), false);
            }

        }

        private void ToggleFavorite()
        {
            if (!working)
            {
                working = true;
                // The note changes before the save, so the star updates at once; UpdateNote turns
                // it back if saving fails.
                SelectedNote.IsFavorite = !SelectedNote.IsFavorite;
                var status = SelectedNote.IsFavorite;
                SetFavorite(status);
                Task.Run(() =>
                {
                    UpdateNote();
                });
            }
        }

        public void SetFavorite(bool status)
        {
            // A favourite uses the solid icon font in orange and a non-favourite the regular font
            // in light gray. The glyph stays the same, so only the font and colour show the state.
            OnPlatform<string> iconFont = status
                ? (OnPlatform<string>)Application.Current.Resources["IconFontSolid"]
                : (OnPlatform<string>)Application.Current.Resources["IconFont"];
            var colorSource = status ? Color.Orange : Color.LightGray;

            var platforms = iconFont.Platforms;
            string fontFamilyString = string.Empty;
            // Platform entries are read by position, so the resource must list Android, UWP and
            // iOS in that order. On any other platform the font family stays empty.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    fontFamilyString = platforms[0].Value.ToString();
                    break;
                case "UWP":
                    fontFamilyString = platforms[1].Value.ToString();
                    break;
                case "iOS":
                    fontFamilyString = platforms[2].Value.ToString();
                    break;
            }
            var glyph = "\uF005";

            FavImage = new FontImageSource
            {
                FontFamily = fontFamilyString,
                Glyph = glyph,
                Color = colorSource
            };
        }

        private async void UpdateNote()
        {
            Note _note = Helper.DeformNote(SelectedNote);
            var url = "https://vault-service.example/api/note/update";
            try
            {
                // The body sent is the result of Helper.DeformNote on the selected note, posted
                // with the current user's token.
                var res = await ApiCaller.Post<Note>(url, _note, AppInstance.Essentials.CurrentUser.Token);
                if (res.Successful)
                {
                    // Runs only on success; on failure or exception the favourite is turned back
                    // below.
                    await LoadNotes();
                    PopMasterDetails();
                    // Tells subscribers to the "update" message, on the main thread, to refresh
                    // their lists.
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new BaseViewModel(), "update"));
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
                // The assignment flips IsFavorite back and passes its new value on, so the model
                // and the star agree again.
                SetFavorite(SelectedNote.IsFavorite = !SelectedNote.IsFavorite);
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                working = false;
            });
        }

        private void Delete()
        {
            // Choosing yes runs DeleteNote on the main thread; no action is given for the no
            // button.
            MessageDialog.Show(GetTranslation("DeleteNoteText"),
                    GetTranslation("DeleteNoteConfirmationText"),
                    DialogType.Question,
                    GetTranslation("YesText"),
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(DeleteNote);
                    },
                    GetTranslation("NoText"));
        }

        private async void DeleteNote()
        {
            var url = "https://vault-service.example/api/note/delete";
            var _note = SelectedNote;

            var pd = await ProgressDialog.Show(GetTranslation("DeletingNoteText"));
            try
            {
                // Only a successful result removes anything. A failed result shows the server's
                // error message, and an exception shows a generic error and is reported to crash
                // tracking.
                var result = await ApiCaller.Post(url, _note, AppInstance.Essentials.CurrentUser.Token);
                if (result.Successful)
                {
                    await pd.Dismiss(GetTranslation("SuccessText"));
                    PopMasterDetails();
                    // Cleanup runs in the background after the page is closed. The local file
                    // named from the note id (id 42 gives "42.json") is deleted from the notes
                    // folder, the notes are reloaded, and the "update" message tells lists to
                    // refresh.
                    _ = Task.Run(async () =>
                    {
                        await DeleteFile(SelectedNote.Id + ".json", FolderEmum.Notes);
                        await this.LoadNotes();
                        MessagingCenter.Send(new BaseViewModel(), "update");
                    });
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
                Crashes.TrackError(ex);
            }

        }
    }
}
