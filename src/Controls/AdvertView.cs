/*
 * Declares a view with no drawing logic of its own that carries two string settings, AdUnitId and
 * AppID, as two-way bindable properties that default to empty strings.
 */
using Xamarin.Forms;

namespace mPass.Controls
{
	public class AdvertView : View
    {
        public static readonly BindableProperty AdUnitIdProperty =
       BindableProperty.Create("AdUnitId", typeof(string), typeof(AdvertView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty AppIDProperty =
            BindableProperty.Create("AppID", typeof(string), typeof(AdvertView), string.Empty, BindingMode.TwoWay);

        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }

        public string AppID
        {
            get { return (string)GetValue(AppIDProperty); }
            set { SetValue(AppIDProperty, value); }
        }

        /// <summary>
        /// Nothing is set up here; both values arrive only through the bindable properties.
        /// </summary>
        public AdvertView()
		{
		}
	}
}
