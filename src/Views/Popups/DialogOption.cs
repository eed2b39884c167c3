/*
 * Lists the kinds of item a dialog option can refer to: password, note or category.
 */
using Xamarin.Forms;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using mPass.Controls;

namespace mPass.Views.Popups
{
	public enum DialogOption
	{
		Password,
		Note,
		Category
	}
}
