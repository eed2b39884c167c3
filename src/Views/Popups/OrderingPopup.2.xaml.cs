using Xamarin.Forms;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using mPass.Resources;
using mPass.Services;
using mPass.Helpers;

using static mPass.Helpers.Utilities;

namespace mPass.Views.Popups
{
	/// <summary>
	/// Sort orders offered by the ordering popup for list items.
	/// </summary>
	public enum OrderingOption
	{
		AtoZ,
		ZtoA,
		Favorite,
		RecentlyModified
	}
}
