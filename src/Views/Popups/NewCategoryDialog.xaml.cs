/*
 * Popup page that hands its module name to vm when built, and when a color cell is tapped stores
 * that cell's ColorHex as vm's SelectedColor.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using mPass.ViewModels;
using Rg.Plugins.Popup.Services;
using mPass.Models;
using mPass.Helpers;

namespace mPass.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCategoryDialog : PopupPage
    {
        public NewCategoryDialog(string moduleName)
        {
            InitializeComponent();

            // A tap outside the popup closes it.
            CloseWhenBackgroundIsClicked = true;

            vm.ModuleName = moduleName;
        }

        void ColItemTapped(System.Object sender, System.EventArgs e)
        {
            // The sender must be a Grid bound to a ColorHex, or this line throws.
            var item = (ColorHex)(sender as Grid).BindingContext;
            vm.SelectedColor = item;
        }
    }
}
