/*
 * Offers four sort orders in a popup; tapping one closes the popup and reports the chosen
 * OrderingOption through SelectionSucceeded.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderingPopup
    {
        public OrderingPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no subscribers, a tap only closes the popup.
        /// </summary>
        public event EventHandler<OrderingOption> SelectionSucceeded;

        private void AZTapped(object sender, EventArgs e)
        {
            // The close is started but not awaited, so subscribers are notified while the popup
            // may still be closing.
            Navigation.PopPopupAsync();
            SelectionSucceeded?.Invoke(this, OrderingOption.AtoZ);
        }

        private void ZATapped(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
            SelectionSucceeded?.Invoke(this, OrderingOption.ZtoA);
        }

        private void FAVTapped(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
            SelectionSucceeded?.Invoke(this, OrderingOption.Favorite);
        }

        private void RMTapped(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
            SelectionSucceeded?.Invoke(this, OrderingOption.RecentlyModified);
        }
    }

    /// <summary>
    /// Each value is sent by exactly one tap handler above.
    /// </summary>
    public enum OrderingOption
    {
        AtoZ,
        ZtoA,
        Favorite,
        RecentlyModified
    }
}
