using mPass.ViewModels;
using mPassCore.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    /// <summary>
    /// Note category view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteCategoryPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoteCategoryPage"/> class.
        /// </summary>
        public NoteCategoryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On page appear event.
        /// </summary>
        protected override void OnAppearing()
        {
            // Subscriptions are registered on every appearance, so the language subscription is
            // removed in OnDisappearing to avoid stacking handlers across visits.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "language", (obj) =>
            {
                // Re-running InitializeComponent reloads the XAML so Translate lookups pick up the
                // new language; this also creates a fresh view model as the BindingContext, which
                // is filled again.
                InitializeComponent();
                vm.PopulateValues();
            });

            // Dropped first, so a page that appears again keeps one subscription. It stays while
            // the page is hidden, as "update" comes from the pages shown over it.
            MessagingCenter.Unsubscribe<BaseViewModel>(this, "update");
            MessagingCenter.Subscribe<BaseViewModel>(this, "update", (obj) =>
            {
                vm.PopulateValues();
            });
            vm.PopulateValues();

            base.OnAppearing();
        }

        /// <summary>
        /// On page disappear event.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Language changes rebuild the page only while it is visible.
            MessagingCenter.Unsubscribe<SettingsViewModel>(this, "language");
            base.OnDisappearing();
        }

        /// <summary>
        /// On master menu button clicked.
        /// </summary>
        /// <param name="sender">Event source value.</param>
        /// <param name="e">Event args value.</param>
        private void ShowMenu(object sender, System.EventArgs e)
        {
            vm.ShowMenu();
        }

        /// <summary>
        /// On master add button clicked.
        /// </summary>
        /// <param name="sender">Event source value.</param>
        /// <param name="e">Event args value.</param>
        private void AddClicked(object sender, System.EventArgs e)
        {
            vm.NewCommand.Execute(null);
        }

        /// <summary>
        /// On master collection item clicked.
        /// </summary>
        /// <param name="sender">Event source value.</param>
        /// <param name="e">Event args value.</param>
        private void CategoryTapped(object sender, System.EventArgs e)
        {
            // The sender is the tile Grid from the item template, so its BindingContext is the
            // tapped item; a context that is not a Category throws here.
            var category = (Category)(sender as Grid).BindingContext;
            // Only the category name is passed to the notes page.
            vm.LoadMasterDetails(new SecureNotesPage(category.Name));
        }
    }
}
