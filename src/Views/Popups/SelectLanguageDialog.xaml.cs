namespace mPass.Views.Popups
{
	using Rg.Plugins.Popup.Extensions;
	using Rg.Plugins.Popup.Pages;

	using System;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectLanguageDialog : PopupPage
	{
		public SelectLanguageDialog()
		{
			InitializeComponent();
			LanguageListView.ItemsSource = Helpers.Utilities.GetLanguages();
		}

		protected override void OnAppearing()
		{
			MessagingCenter.Subscribe<ViewModels.SettingsViewModel>(this, "language", (obj) =>
			{
				// Rebuilding the XAML re-evaluates the Translate markup, so the title and Cancel
				// text follow the new language.
				// The old names go first, or registering them again throws.
				ClearValue(Xamarin.Forms.Internals.NameScope.NameScopeProperty);
				InitializeComponent();
			});

			base.OnAppearing();
		}
		protected override void OnDisappearing()
		{
			// Subscription lives only while shown, so a closed dialog is never rebuilt.
			MessagingCenter.Unsubscribe<ViewModels.SettingsViewModel>(this, "language");
			base.OnDisappearing();
		}

		private async void CancelBtn_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopPopupAsync();
		}

		public event EventHandler<Language> SelectionSucceeded;

		private async void LanguageListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// ItemSelected also fires with null when the selection is cleared.
			if (e.SelectedItem == null)
			{
				return;
			}

			var language = e.SelectedItem as Language;
			SelectionSucceeded?.Invoke(this, language);

			await Navigation.PopPopupAsync();
		}
	}
}
