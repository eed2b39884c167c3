/*
 * Shows one account's details: the constructor derives logo, short-code and color values from the
 * view model's selected account before binding to it, and while the page is visible a "language"
 * message from SettingsViewModel rebuilds the XAML.
 */
using mPass.ViewModels;
using mPassCore.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccountDetailsPage : ContentPage
	{
		AccountDetailsViewModel vm;

		public AccountDetailsPage (AccountDetailsViewModel viewModel)
		{
			InitializeComponent ();
			vm = viewModel;

			LogoSource = vm.SelectedAccount.ImageThumbnail;
			ShortCode = vm.SelectedAccount.AccountName.ShortCode();
			// IsShortCode is true whenever the thumbnail string lacks ".png".
			IsShortCode = LogoSource.Contains(".png") ? false : true;

			FillColor = (Color)Application.Current.Resources["ThemeColor"];
			// A blank or whitespace Hex falls back to the theme color from application resources.
			vm.CurrentColor = string.IsNullOrWhiteSpace(vm.SelectedAccount.Hex) ? FillColor : Color.FromHex(vm.SelectedAccount.Hex);

			vm.SetFavorite (vm.SelectedAccount.IsFavorite);

			BindingContext = vm;
		}

		public string LogoSource { get; set; }
		public string ShortCode { get; set; }
		public bool IsShortCode { get; set; }
		public Color FillColor { get; set; }

		protected override void OnAppearing ()
		{
			// Pairs with the unsubscribe in OnDisappearing, so language rebuilds happen only while
			// the page is shown.
			MessagingCenter.Subscribe<SettingsViewModel> (this, "language", (obj) => {
				InitializeComponent();
			});
			base.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			MessagingCenter.Unsubscribe<SettingsViewModel> (this, "language");
			base.OnDisappearing ();
		}
	}
}
