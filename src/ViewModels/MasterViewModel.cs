/*
 * Supplies the dashboard's side menu: two item collections, each entry pairing a translated title
 * and an icon with a page type, plus commands that pass the purchase, share and settings pages to
 * LoadMasterDetails or call Logout. The lists are built once, in the constructor, so their titles
 * use the translations current at that moment.
 */
using mPass.Models;
using mPass.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class MasterViewModel : BaseViewModel
    {
        /// <summary>
        /// Setting through SetProperty raises a change notification, so the menu rebinds when the
        /// collection instance is replaced.
        /// </summary>
        ObservableCollection<DashboardMenuItem> _menuItems;
        public ObservableCollection<DashboardMenuItem> MenuItems
        {
            get => _menuItems;
            set { SetProperty(ref _menuItems, value); }
        }

        ObservableCollection<DashboardMenuItem> _subItems;
        public ObservableCollection<DashboardMenuItem> SubItems
        {
            get => _subItems;
            set { SetProperty(ref _subItems, value); }
        }

        public ICommand LogoutCommand => new Command(() => Logout());

        public ICommand GoProCommand => new Command(() => LoadMasterDetails(new PurchasePage(), false));

        public ICommand ShareCommand => new Command(() => LoadMasterDetails(new SharePage(), false));

        public ICommand SettingsCommand => new Command(() => LoadMasterDetails(new SettingsPage(), false));

        public MasterViewModel()
        {
            UpdateMenuList();
        }

        private void UpdateMenuList()
        {
            MenuItems = null;
            SubItems = null;

            // MenuItems holds the main destinations and SubItems the password tools; each item's
            // TargetType names the page type tied to that entry.
            MenuItems = new ObservableCollection<DashboardMenuItem>
            {
                new DashboardMenuItem { Title = GetTranslation("PasswordHealthText"), Icon="health.png", TargetType = typeof(DashboardPage)},
                new DashboardMenuItem { Title = GetTranslation("MyPasswordsText"), Icon="myPasswords.png", TargetType = typeof(PasswordCategoryPage)},
                new DashboardMenuItem { Title = GetTranslation("SecureNotesText"), Icon="note.png", TargetType = typeof(NoteCategoryPage) },
            };

            SubItems = new ObservableCollection<DashboardMenuItem>
            {
                new DashboardMenuItem { Title = GetTranslation("GeneratePasswordText"), Icon="generate.png", TargetType = typeof(PasswordGeneratorPage)},
                new DashboardMenuItem { Title = GetTranslation("AnalyzePasswordText"), Icon="analyze.png", TargetType = typeof(PasswordAnalyzerPage)}
            };
        }

        /// <summary>
        /// Opens the store page for the running platform, or the product website on any platform
        /// not listed, by passing the address to Launcher.OpenAsync.
        /// </summary>
        async void RateUs()
        {
            string url = "https://mpass.example/";

            // Only the Android, UWP and iOS constants have cases; on any other platform the
            // default address stays unchanged.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    url = "https://play.google.com/store/apps/details?id=com.seltara.mpass.password.manager";
                    break;
                case Device.UWP:
                    url = "https://www.microsoft.com/en-us/p/mpass-secure-password-manager/9nnpn1qx4sz1?cid=appsettings";
                    break;
                case Device.iOS:
                    url = "https://apps.apple.com/app/id1472969115";
                    break;
            }

            await Launcher.OpenAsync(url);
        }
    }
}
