/*
 * Popup for choosing an icon: typed search text goes to vm, and the first selected icon is
 * reported through SelectionSucceeded after the popup closes.
 */
using System.Linq;
using mPass.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectIconDialog : PopupPage
	{
		public string SearchParam { get; set; }
		
		public event System.EventHandler<mPass.Models.FontIcons> SelectionSucceeded;

		public SelectIconDialog()
		{
			InitializeComponent();
		}

		async void CloseDialog(object sender, System.EventArgs e)
		{
			await Navigation.PopPopupAsync();
		}

		protected override void OnAppearing()
		{
			// Subscribing here and unsubscribing in OnDisappearing means the layout is rebuilt on
			// a "language" message only while the popup is shown.
			MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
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
		void SearchTextChanged(object sender, TextChangedEventArgs e)
		{
			vm.SearchText = e.NewTextValue;
			vm.SearchIcon();
		}

		private async void IconListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.CurrentSelection == null)
				return;

			// item is null when the selection is empty or is not a FontIcons, and subscribers
			// still receive that null.
			var item = e.CurrentSelection.FirstOrDefault() as Models.FontIcons;

			// The popup is removed before the event fires, so handlers run after it has closed.
			await Navigation.PopPopupAsync();
			SelectionSucceeded?.Invoke(this, item);
		}
	}
}
