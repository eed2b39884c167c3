/*
 * Sets up a note-creation page that can preselect a category by name, and rebuilds its layout when
 * SettingsViewModel sends "language" while the page is shown.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using mPass.ViewModels;
using mPassCore.Models;

namespace mPass.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewNotePage : ContentPage
	{
		public NewNotePage(string category = null)
		{
		    InitializeComponent();
		    
		    vm.CategoryName = category;

		    // Only non-blank names are looked up; a missing match or null AllCategories leaves
		    // Category null.
		    if (!string.IsNullOrWhiteSpace(category))
		        vm.Category = vm.AllCategories?.FirstOrDefault(x => x.Name == category); 
		}

	    public bool HasIcon => false;

		public bool IsShortCode => false;
		protected override void OnAppearing()
		{
		    MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
			    {
					this.InitializeComponent();
				});

		 	base.OnAppearing();
		}
		protected override void OnDisappearing ()
		{
			// Pairs with the subscription in OnAppearing, so hidden pages stop reacting to
			// language changes.
			MessagingCenter.Unsubscribe<SettingsViewModel> (this, "language");
			base.OnDisappearing ();
		}
	}
}
