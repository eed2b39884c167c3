/*
 * A Xamarin.Forms page that reloads its compiled XAML when a SettingsViewModel sends the
 * "language" message. It listens only while visible: it subscribes on appearing and unsubscribes
 * on disappearing.
 */
namespace mPass.Views
{
    using mPass.ViewModels;
    using System;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateProfilePage : ContentPage
    {
        public bool HasIcon
        {
            get => false;
        }
        public bool IsShortCode
        {
            get => false;
        }

        public UpdateProfilePage()
        {
            this.InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Calling InitializeComponent again rebuilds the page's content from XAML, so its text
            // follows the new language.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                this.InitializeComponent();
            });
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            // Sender type and message name must match the Subscribe call, or the handler stays
            // registered.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }
    }
}
