/*
 * Page whose share handler opens the platform share sheet with the text from SocialTxt followed by
 * a fixed link.
 */
using mPass.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SharePage : ContentPage
	{
		public SharePage()
		{
			InitializeComponent();
		}

        private async void ShareApp(object sender, System.EventArgs e)
        {
            // The CRLF puts the link on its own line after the entered text; an empty SocialTxt
            // still shares the link alone.
            var shareText = SocialTxt.Text + " \r\n https://www.product-site.example/";
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = shareText,
                Title = "mPass Password Manager"
            });
        }
    }
}
