/*
 * A tappable check control whose checked state is shown by the visibility of checkImg. Each tap
 * flips IsChecked, and the setter both toggles the image and writes the bindable property. Because
 * the property defaults to two-way binding, a bound model sees the change. Changes that come in
 * through a binding reach the setter through the property-changed callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RadioButton : ContentView
	{
		public static BindableProperty IsCheckedProperty = BindableProperty.Create(
propertyName: "IsChecked",
returnType: typeof(bool),
declaringType: typeof(RadioButton),
defaultValue: false,
defaultBindingMode: BindingMode.TwoWay,
propertyChanged: IsCheckedPropertyChanged);

		public RadioButton()
		{
			InitializeComponent();

			// Tapping anywhere on the view toggles the state, so no separate click handler is
			// needed.
			GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = !IsChecked) });
		}

		/// <summary>
		/// Routes values set through bindings into the IsChecked setter so the image visibility
		/// follows them. The setter's own SetValue then stores an equal value, so the callback is
		/// not raised again.
		/// </summary>
		static void IsCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as RadioButton).IsChecked = (bool)newValue;
		}

		public bool IsChecked
		{
			// Reads the state from the image rather than the stored property value.
			get => checkImg.IsVisible;
			set
			{
				checkImg.IsVisible = value;
				SetValue(IsCheckedProperty, value);
			}
		}
	}
}
