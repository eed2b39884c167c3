using mPass.Models;
using mPass.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Creates the page and binds it to the view model that the page's markup declares.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
            // vm is assigned by InitializeComponent, so this line must stay after that call.
            BindingContext = vm;
        }

        private async void MultipleDeviceToggled(object sender, ToggledEventArgs e)
        {
            Switch s = (Switch)sender;
            // Toggled also fires when the IsToggled binding sets the switch, so an unfocused
            // switch is taken as a binding change, not a tap.
            if (!s.IsFocused)
                return;
        }

        private async void FingerprintToggled(object sender, ToggledEventArgs e)
        {
            Switch s = (Switch)sender;
            if (!s.IsFocused)
                return;
        }
    }
}
