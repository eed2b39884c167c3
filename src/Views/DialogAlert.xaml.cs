using Xamarin.Forms;

namespace mPass.Views
{
	/// <summary>
	/// Selects the style of alert dialog to show.
	/// </summary>
	public enum DialogType
	{
		Success,
		Error,
		Question,
		Info
	}
}
