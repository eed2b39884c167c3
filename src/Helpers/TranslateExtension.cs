/*
 * XAML markup extension that resolves its Text key through TranslationHelper once, when the page
 * is built, so the text changes only when the page is rebuilt.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return TranslationHelper.GetValue(Text);
        }
    }
}
