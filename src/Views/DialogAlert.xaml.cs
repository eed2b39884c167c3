/*
 * Shows a popup alert with a title, a message, an OK button and an optional cancel button.
 * MessageDialog.Show pushes a DialogAlert onto the main page's popup stack on the UI thread. Each
 * button's action runs only after the popup has been popped.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace mPass.Views
{
	public enum DialogType
	{
		Success,
		Error,
		Question,
		Info,
		Premium
	}

	public partial class DialogAlert
	{
		public DialogAlert(string title, string message, string okText, Action okAction, string cancelText, Action cancelAction)
		{
			InitializeComponent();
			TitleLabel.Text = title;
			MessageLabel.Text = message;
			OkButton.Text = okText;
			OkButton.Clicked += (s, e) => Close(okAction);
			CancelButton.Text = cancelText;
			// Passing no cancelText hides the cancel button, giving a single-button alert.
			CancelButton.IsVisible = cancelText != null;
			CancelButton.Clicked += (s, e) => Close(cancelAction);
		}

		/// <summary>
		/// Awaiting the pop first means the action runs once the dialog is gone. An action that
		/// opens another popup therefore does not stack on top of this one.
		/// </summary>
		async void Close(Action action)
		{
			await Navigation.PopPopupAsync();
			action?.Invoke();
		}
	}

	public static class MessageDialog
	{
		public static void Show(string title, string message, DialogType type, string okText, Action okAction = null, string cancelText = null, Action cancelAction = null)
		{
			// Pushing on the main thread lets Show be called from background work.
			Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushPopupAsync(new DialogAlert(title, message, okText, okAction, cancelText, cancelAction)));
		}
	}
}
