/*
 * Provides a tappable view with a colored base and a pulsing halo (blinker), bound to itself so
 * its XAML can read its properties. The constructor wires a single-tap recognizer that raises
 * Clicked and starts an entrance animation. The view slides up, fades in and turns upright, then
 * pulses the halo on a background task until it is detached from the Application root. Color
 * changes pass through BgColorProperty, whose change callback calls the BgColor setter, which
 * stores the value and paints both inner views.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddButton : ContentView
    {
        /// <summary>
        /// The default is read from the application resources when the class is first initialized,
        /// so a ThemeColor resource must exist before any AddButton is used.
        /// </summary>
        public static BindableProperty BgColorProperty =
            BindableProperty.Create(
                nameof(BgColor), typeof(Color), typeof(AddButton), (Color)Application.Current.Resources["ThemeColor"], BindingMode.OneWay, propertyChanged: OnBgColorChanged);

        public AddButton()
        {
            InitializeComponent();
            BindingContext = this;
            SetClick();
            SetAnimation();
        }

        public Color BgColor
        {
            get
            {
                return (Color)GetValue(BgColorProperty);
            }
            set
            {
                SetValue(BgColorProperty, value);
                // Storing the value alone does not recolor the children; these lines copy it onto
                // both the base and the halo.
                baseView.BackgroundColor = value;
                blinker.BackgroundColor = value;
                OnPropertyChanged("BgColor");
            }
        }

        /// <summary>
        /// Routes every change, from a binding or from SetValue, through the setter so the inner
        /// views are repainted.
        /// </summary>
        private static void OnBgColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AddButton)bindable).BgColor = (Color)newValue;
        }

        public event EventHandler Clicked;

        void SetClick()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Clicked?.Invoke(this, new EventArgs());
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private bool isAnimated = true;

        async void SetAnimation()
        {
            // Starting pose: 300 units below its place, invisible and a quarter turn
            // counterclockwise, with the halo at 90% size and 15% opacity.
            TranslationY = 300;
            Opacity = 0;
            Rotation = -90;
            blinker.Scale = 0.9;
            blinker.Opacity = 0.15;

            await Task.Delay(1500);
            // None of the three is awaited, so they run together after the 1.5 s wait and finish
            // at 500, 600 and 700 ms.
            this.FadeTo(1, 500);
            this.RotateTo(0, 700);
            this.TranslateTo(0, 0, 600);

            await Task.Delay(500);
            Task.Run(async () =>
            {
                // Each cycle grows and brightens the halo, then shrinks and dims it, 2.4 seconds
                // in all; the loop stops once the button's page has left the application.
                while (isAnimated)
                {
                    // The fade is not awaited, so it runs alongside the 1200 ms scale and both end
                    // together.
                    blinker.FadeTo(0.3, 1200);
                    await blinker.ScaleTo(1.1, 1200);
                    blinker.FadeTo(0.15, 1200);
                    await blinker.ScaleTo(0.9, 1200);
                    // Walks up to the topmost parent; if that is not the Application, the page has
                    // been removed and the loop ends after this cycle.
                    Element root = this;
                    while (root.Parent != null)
                        root = root.Parent;
                    isAnimated = root is Application;
                }
            });
        }
    }
}
