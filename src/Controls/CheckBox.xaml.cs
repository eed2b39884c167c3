/*
 * Draws a tappable check box with a text label. A tap flips IsChecked, and its setter shows or
 * hides the check image. The Text and IsChecked properties keep their state in the XAML elements
 * set up by InitializeComponent and copy each value into the bindable store, so bindings see it.
 * The change callbacks send bound values back through the same setters.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBox : ContentView
    {
        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox), string.Empty, propertyChanged: TextPropertyChanged);
        public static BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, propertyChanged: IsCheckedPropertyChanged);

        public CheckBox()
        {
            InitializeComponent();
            // Attached to the whole view, so a tap on the label toggles the box just as a tap on
            // the image does.
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    IsChecked = !IsChecked;
                }),
            });
        }
        /// <summary>
        /// Runs when a binding changes the value. It calls the setter, whose SetValue then stores
        /// the same value again, so no second change is raised and the loop stops.
        /// </summary>
        static void IsCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CheckBox)bindable).IsChecked = (bool)newValue;
        }

        static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CheckBox)bindable).Text = (string)newValue;
        }
        public string Text
        {
            get
            {
                return chBxText.Text;
            }
            set
            {
                chBxText.Text = value;
                SetValue(TextProperty, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                // The visibility of the check image is the checked state, so the getter reads it
                // rather than the bindable store.
                return checkImg.IsVisible;
            }
            set
            {
                checkImg.IsVisible = value;
                SetValue(IsCheckedProperty, value);
            }
        }
    }
}
