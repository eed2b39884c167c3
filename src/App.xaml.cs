using mPass;
using mPass.Helpers;
using mPass.Views;
using Xamarin.Forms;
#if !DEBUGMOCK
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
#endif
using Xamarin.Forms.Xaml;
using System;

namespace mPass
{
    public partial class App : Application
    {
        public Essentials Essentials { get; set; }

        public App()
        {
            InitializeComponent();
            
            Essentials = new Essentials();

            SetRatingsParameter();

            if (Xamarin.Essentials.Preferences.Get("ExistingUser", false))
            {
                MainPage = new NavigationPage(new MasterLoginPage());
            }
            else
            {
                MainPage = new NavigationPage(new WalkthroughPage());
            }
        }

        protected override void OnStart()
        {
#if !DEBUGMOCK
            AppCenter.Start("ios={your-ios-app-secret};android={your-android-app-secret};uwp={your-uwp-app-secret}", typeof(Analytics), typeof(Crashes));
#endif
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        async private void GoBack(object sender, EventArgs e)
        {
            Page page = (Current.MainPage as NavigationPage).CurrentPage;
            if (page is DashboardMasterDetailPage)
            {
                var main = page as MasterDetailPage;
                if (main != null && main.Detail.Navigation.NavigationStack.Count > 1)
                {
                    await main.Detail.Navigation.PopAsync();
                }
            }
            else
            {

                await page.Navigation.PopAsync();
            }

        }

        private void SetRatingsParameter()
        {
            if (!Application.Current.Properties.ContainsKey("rated"))
            {
                Application.Current.Properties["rated"] = false;
                Application.Current.Properties["retrycount"] = 0;
                Application.Current.Properties["counter"] = 0;
            }

            var counter = Convert.ToInt32(Application.Current.Properties["counter"]);
            counter++;
            Application.Current.Properties["counter"] = counter;
            
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            Page page = (Current.MainPage as NavigationPage).CurrentPage;
            
            var main = page as MasterDetailPage;
            if (main != null)
            {
                main.IsPresented = !main.IsPresented;
            }
        }
    }
}
