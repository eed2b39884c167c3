/*
 * Shows the settings screen bound to vm and passes its switch changes on to vm's commands. While
 * the page is visible it listens for a "language" message from SettingsViewModel and rebuilds its
 * layout from the XAML when one arrives. The subscription is added on appearing and removed on
 * disappearing.
 */
namespace mPass.Views {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using global::System.ComponentModel;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SettingsPage : global::Xamarin.Forms.ContentPage {
        
        public SettingsPage() {
            this.InitializeComponent();
            // Bindings in the XAML resolve against vm.
            BindingContext = vm;
        }
        
        protected override void OnAppearing()
        {
            // Subscribing here and unsubscribing in OnDisappearing keeps one handler per visible
            // period, so a hidden page does not rebuild.
            MessagingCenter.Subscribe<mPass.ViewModels.SettingsViewModel>(this,
                "language",
                obj =>
                {
                    // Rebuilding the layout from the XAML picks up text in the newly chosen
                    // language.
                    // The old names go first, or registering them again throws.
                    ClearValue(Xamarin.Forms.Internals.NameScope.NameScopeProperty);
                    InitializeComponent();
                });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<mPass.ViewModels.SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        private void MultipleDeviceToggled(object sender, ToggledEventArgs e)
        {
            Switch s = (Switch)sender;
            // Toggled also fires when IsToggled changes from code or a binding; this focus check
            // lets only changes made while the switch has focus reach the command.
            if (!s.IsFocused)
                return;
            // Passes no argument.
            vm.MultipleDeviceCommand.Execute(null);
        }

        private void FingerprintToggled(object sender, ToggledEventArgs e)
        {
            Switch s = (Switch)sender;
            if (!s.IsFocused)
                return;
            // e.Value carries the switch's new on or off state.
            vm.FingerprintCommand.Execute(e.Value);
        }
    }
}
