/*
 * Holds one language choice: a display name paired with its language code.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views.Popups
{
    public class Language
    {
        public string LanguageName { get; set; }
        public string LanguageCode { get; set; }
    }
}
