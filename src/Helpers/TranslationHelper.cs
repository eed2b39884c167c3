using System.Globalization;
using System.Resources;
using Xamarin.Essentials;

namespace mPass.Helpers
{
    public static class TranslationHelper
    {
        static readonly ResourceManager Resources = new ResourceManager("mPass.Resx.AppResources", typeof(TranslationHelper).Assembly);

        public static string GetValue(string key)
        {
            // Read at each call, so a newly chosen language shows once the pages are rebuilt.
            var language = Preferences.Get("language", null);
            return Resources.GetString(key, language == null ? null : new CultureInfo(language));
        }
    }
}
