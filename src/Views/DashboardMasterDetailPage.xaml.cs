/*
 * Turns menu selections into navigation: it hides the menu, creates the chosen item's page by
 * reflection, then returns to the root page for the login entry or pushes the page onto the detail
 * stack.
 */
using mPass.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMasterDetailPage : MasterDetailPage
    {

        public DashboardMasterDetailPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which loads the XAML that MasterPage comes from.
            MasterPage.MenuSelected += MenuSelected;
        }

        async void MenuSelected(object sender, DashboardMenuItem e)
        {
            if (e == null)
            {
                return;
            }

            IsPresented = false;
            // TargetType needs a public parameterless constructor and must derive from Page, or
            // this line throws.
            Page page = (Page)Activator.CreateInstance(e.TargetType);
            if (e.TargetType == typeof(MasterLoginPage))
                await Navigation.PopToRootAsync();
            else
                await Detail.Navigation.PushAsync(page);

        }
    }
}
