/*
 * Shows one note's details by filling the supplied view model from its selected note, then binding
 * the page to it. While the page is visible, a "language" message from a SettingsViewModel makes
 * it rebuild its XAML.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using mPass.ViewModels;
using mPassCore.Models;
using mPassCore.Helpers;

namespace mPass.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NoteDetailsPage : ContentPage
    {
        NoteDetailsViewModel vm;
        public NoteDetailsPage(NoteDetailsViewModel model)
        {
            InitializeComponent();
            vm = model;            
            Setup();
            this.BindingContext = vm;            
        }

        public Note SelectedNote { get; set; }
        public string ShortCode { get; set; }
        public Color FillColor { get; set; }

        protected override void OnAppearing()
        {            
            // This is paired with the Unsubscribe in OnDisappearing, so the page reacts to
            // language changes only while it is shown.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", obj =>
            {                                
                InitializeComponent();
            });            
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        void Setup()
        {
            ShortCode = vm.SelectedNote.NoteName.ShortCode();

            FillColor = (Color)Application.Current.Resources["ThemeColor"];

            // A blank or whitespace Hex falls back to the theme colour.
            vm.CurrentColor = string.IsNullOrWhiteSpace(vm.SelectedNote.Hex) ? FillColor : Color.FromHex(vm.SelectedNote.Hex);
            vm.Heading = string.Empty;            
            // This is a case-sensitive substring test, so "a.png" shows the image and "a.PNG" or
            // "a.jpg" hides it.
            vm.IsImageVisible = vm.SelectedNote.ImageThumbnail.Contains(".png") ? true : false;
            vm.SetFavorite(vm.SelectedNote.IsFavorite);            
        }        
    }
}
