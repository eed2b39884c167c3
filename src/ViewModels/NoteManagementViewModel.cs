/*
 * Lists the notes of one category, named by Heading, with search and reordering. PopulateValues
 * loads the locally stored notes and keeps the category's list twice: Notes for display and
 * BackupNotes as the unfiltered source. SearchNote and the ordering popup each replace Notes with
 * a new collection and leave BackupNotes untouched.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using mPass.Helpers;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using System;
using Rg.Plugins.Popup.Extensions;

namespace mPass.ViewModels
{
    public class NoteManagementViewModel : BaseViewModel
    {
        public string heading;

        public string SearchText { get; set; }
        public ObservableCollection<Note> SearchList { get; set; }
        public ObservableCollection<Note> BackupNotes { get; set; }
        public Note SelectedNote { get; set; }

        public string Heading
        {
            get { return heading; }
            set { SetProperty(ref heading, value); }
        }
        public Color CurrentColor
        {
            get
            { return _color; }
            set
            { SetProperty(ref _color, value); }
        }


        private ObservableCollection<Note> _notes;

        public ObservableCollection<Note> Notes
        {
            get { return _notes; }
            set
            {
                SetProperty(ref _notes, value);
            }
        }



        private bool _noNotes;

        public bool NoNotes
        {
            get { return _noNotes; }
            set
            {
                SetProperty(ref _noNotes, value);
            }
        }

        public ICommand CreateNewCommand => new Command(() =>
                                       LoadMasterDetails(new NewNotePage(heading), false)
                                       );
        public ICommand OrderByCommand => new Command(() => { OrderBy(); });

        private async void OrderBy()
        {
          OrderingPopup page = new OrderingPopup();
            page.SelectionSucceeded += (s, arg)=>
            {
                // Starting from the current list means an option with no case below leaves the
                // order as it is.
                var sortedList = Notes;
                switch (arg)
                {
                    case OrderingOption.AtoZ:
                        sortedList = Notes.OrderBy(x => x.NoteName).ToObservableCollection();

                        break;
                    case OrderingOption.ZtoA:
                        sortedList = Notes.OrderByDescending(x => x.NoteName).ToObservableCollection();
                        break;
                    case OrderingOption.Favorite:
                        // Sorting a bool in descending order puts favourites first;
                        // RecentlyModified likewise puts the newest LastUpdated first.
                        sortedList = Notes.OrderByDescending(x => x.IsFavorite).ToObservableCollection();
                        break;
                    case OrderingOption.RecentlyModified:
                        sortedList = Notes.OrderByDescending(x => x.LastUpdated).ToObservableCollection();
                        break;
                }
                // Sorting works on the list that is shown, which may be a search result. Clearing
                // the search brings back BackupNotes in its loaded order.
                Notes = sortedList;
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(page);
        }


        /// <summary>
        /// Matches the search text, ignoring case, against note name or details; each search
        /// goes over the whole category.
        /// </summary>
        public void SearchNote()

        {
            string lowerCaseString = SearchText.ToLowerInvariant();
            SearchList = new ObservableCollection<Note>();

            foreach (Note note in BackupNotes)

            {
                // Both tests run, as | does not short-circuit. The lowered "shop" matches a name
                // such as "Shopping list" or details that mention "workshop".
                if (note.NoteName.ToLowerInvariant().Contains(lowerCaseString) | (note.NoteDetails.ToLowerInvariant().Contains(lowerCaseString)))

                {
                    SearchList.Add(note);

                }
            }
            Notes = SearchList;
            // An empty search matches every note anyway, but this hands back the BackupNotes
            // collection itself rather than the rebuilt list.
            if (string.IsNullOrEmpty(lowerCaseString))
            {
                Notes = BackupNotes;
            }
        }

        public async void PopulateValues()
        {

            // No heading (the dashboard's full list) shows every note.
            {
                AllNotes = await this.LoadLocalNotes();
                if (AllNotes != null)
                {
                    // With Heading "Work", only notes whose Category is exactly "Work" are kept.
                    this.Notes = AllNotes.Where(x => this.Heading == null || x.Category == this.Heading).ToObservableCollection();
                    // Both properties point to the same collection until a search or sort replaces
                    // Notes.
                    this.BackupNotes = this.Notes;
                    // NoNotes turns true when the filter leaves zero notes; it is not changed when
                    // nothing was loaded.
                    this.NoNotes = Notes.Count > 0 ? false : true;
                }
            }
        }


        public NoteManagementViewModel()
        {
            Heading = "Uncategorized";
            _color = (Color)Application.Current.Resources["ThemeColor"];

        }
    }
}
