/*
 * Loads the locally stored categories and notes, labels notes without a category as
 * "Uncategorized", counts the notes in each category, and exposes the note categories for display.
 * NewCommand opens a chooser that leads either to a new note page or to a new category popup for
 * the "Note" module.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using mPassCore.Models;
using System.Linq;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Extensions;
using mPass.Views.Popups;
using mPass.Views;

using Command = Xamarin.Forms.Command;

namespace mPass.ViewModels
{
    public class NoteCategoryViewModel : BaseViewModel
    {
        private List<Category> _categories;

        public bool IsBackButtonVisible { get => false; }

        public string Heading { get; set; }

        public List<Category> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        public ICommand NewCommand => new Command(SelectOption);

        public async void PopulateValues()
        {
            AllCategories = await LoadLocalCategories();
            AllNotes = await LoadLocalNotes();

            // Relabelling and counting run only when both lists are loaded; otherwise the counts
            // stay as loaded.
            if (AllNotes != null && AllCategories != null)
            {
                foreach (var item in AllNotes)
                {
                    // Blank categories are rewritten in memory so those notes count towards
                    // "Uncategorized"; e.g. three notes with no category give that entry a count
                    // of 3.
                    if (string.IsNullOrWhiteSpace(item.Category))
                        item.Category = "Uncategorized";
                }

                foreach (var item in AllCategories)
                {
                    // Counts use exact, case-sensitive name equality.
                    item.Count = AllNotes.Where(x => x.Category == item.Name).Count();
                }
            }

            // Keeps categories of the "Note" module plus "Uncategorized", whatever module that one
            // has.
            Categories = AllCategories.Where(x => x.ModuleName == "Note" || x.Name == "Uncategorized").ToList();
        }

        private async void SelectOption()
        {
            var vc = new NewDialog(DialogOption.Note);
            vc.SelectionSucceeded += async (s, arg) =>
            {
                if (arg == DialogOption.Note)
                {
                    // NewNotePage gets null; each branch returns after acting, so any other option
                    // does nothing.
                    LoadMasterDetails(new NewNotePage(null), false);
                    return;
                }
                if (arg == DialogOption.Category)
                {
                    var newCatVC = new NewCategoryDialog("Note");
                    await Application.Current.MainPage.Navigation.PushPopupAsync(newCatVC);
                    return;
                }
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(vc);
        }
    }
}
