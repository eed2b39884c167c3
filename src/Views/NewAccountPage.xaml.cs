/*
 * Lets the user create a new account, optionally preselecting a category by name, and rebuilds the
 * page's XAML when a language message arrives while the page is visible.
 */
using mPass.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAccountPage : ContentPage
    {
        public NewAccountPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A call with no argument binds to the parameterless constructor, so this one runs only
        /// when a category, possibly null, is passed explicitly.
        /// </summary>
        public NewAccountPage(string category = null)
        {
            InitializeComponent();
            vm.CategoryName = category;
            // Whitespace names skip the lookup, and no matching name leaves Category null.
            if (!string.IsNullOrWhiteSpace(category)) vm.Category = vm.AllCategories?.FirstOrDefault(x => x.Name == category);
        }

        public bool HasIcon => false;

        public bool IsShortCode => false;

        protected override void OnAppearing()
        {
            //language
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Reloading the XAML lets the text pick up the new language; the unsubscribe in
                // OnDisappearing stops hidden pages from rebuilding.
                InitializeComponent();
            });

            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            //language
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");

            base.OnDisappearing();
        }
    }
}
