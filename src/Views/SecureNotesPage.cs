/*
 * Code-behind for a page listing notes of one category. The constructor and the "language" handler
 * both run Setup, which hides the search panel, colours the add button and hands the category to
 * vm before PopulateValues. The search button and the search bar losing focus fade and scale that
 * panel in or out. Typed text is passed on for filtering, and a tapped note opens a details page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mPass.ViewModels;
using System;
using mPassCore.Models;
using Xamarin.Essentials;
using mPass.Controls;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecureNotesPage : ContentPage
    {
        public SecureNotesPage(string category = null)
        {
            InitializeComponent();
            Setup(category);
        }
        /// <summary>
        /// Runs again after InitializeComponent on a language change, so it must set every start
        /// value itself.
        /// </summary>
        private void Setup(string category)
        {
            //Set default for searchView
            searchView.Opacity = 0;
            // Opacity 0 is the hidden state that SearchClicked and SearchBarUnfocused test.
            searchView.Scale = 0;
            searchView.IsVisible = false;

            //Style.
            AddBtn.BgColor = vm.CurrentColor;

            vm.Heading = category;
            vm.PopulateValues();
        }
        /// <summary>
        /// The scale is not awaited, so it runs alongside the fade. On show, the 700 ms fade
        /// outlasts the 500 ms scale.
        /// </summary>
        private async void SearchAnimation(bool isReversed = false)
        {
            if (isReversed)
            {
                searchView.ScaleTo(0, 300);
                await searchView.FadeTo(0, 300);
                // Hidden only after the fade ends, so the fade stays visible.
                searchView.IsVisible = false;
                return;
            }

            searchView.IsVisible = true;

            searchView.ScaleTo(1, 500);
            await searchView.FadeTo(1, 700);
        }
        #region Events
        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Rebuilding the page makes the Translate markup read the newly chosen language;
                // the new view model gets the category again.
                var category = vm.Heading;
                InitializeComponent();
                Setup(category);
            });

            // Dropped first, so a page that appears again keeps one subscription. It stays while
            // the page is hidden, as "update" comes from the pages shown over it.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "update");
            MessagingCenter.Subscribe<BaseViewModel>(this, "update", (obj) =>
            {
                vm.PopulateValues();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }
        #endregion

        #region Controller
        void NoteTapped(object sender, EventArgs e)
        {
            var container = sender as Grid;
            // The tapped Grid's BindingContext is the Note it displays.
            var note = ((Note)container.BindingContext);

            vm.LoadMasterDetails(new NoteDetailsPage(new NoteDetailsViewModel()
            {
                SelectedNote = note
            }), false);
        }
        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            vm.SearchText = e.NewTextValue;
            vm.SearchNote();
        }

        private void AddClicked(object sender, EventArgs e)
        {
            vm.CreateNewCommand.Execute(null);
        }

        private void SearchBarUnfocused(object sender, FocusEventArgs e)
        {
            // Testing above 0 lets the panel close even while it is still fading in.
            if (searchView.Opacity > 0)
            {
               SearchAnimation(isReversed: true);
            }
        }

        private void SearchClicked(object sender, EventArgs e)
        {
            // During a hide animation opacity is above 0, so a tap then does nothing.
            if (searchView.Opacity == 0)
            {
                SearchAnimation();
            }
        }
        #endregion
    }
}
