/*
 * Login page that starts its art image and login view hidden, then animates them in after
 * construction. While shown, it reloads its XAML whenever SettingsViewModel sends a "language"
 * message.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using mPass.ViewModels;
using mPass.Views;

namespace mPass.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterLoginPage : ContentPage
	{
		public MasterLoginPage()
		{
			InitializeComponent();

			// Zero opacity and scale are the start values that EntryAnimation raises to 1.
			artImg.Opacity = 0;

			loginView.Opacity = 0;
			loginView.Scale = 0;

			Task.Run(EntryAnimation);
		}

		protected override void OnAppearing()
		{
			MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
			{
				InitializeComponent();
			});

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			// Pairs with the subscription in OnAppearing so reloads happen only while the page is
			// visible.
			MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

			base.OnDisappearing();
		}

		async void EntryAnimation()
		{
			await Task.Delay(500);

			artImg.FadeTo(1, 500);

			// Not awaited, so the scale runs alongside both fades and the method ends after the
			// 700 ms fade.
			loginView.ScaleTo(1, 500);
			await loginView.FadeTo(1, 700);
		}
	}
}
