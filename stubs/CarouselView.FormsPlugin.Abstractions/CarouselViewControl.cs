// Stand-in for CarouselView.FormsPlugin.Abstractions: CarouselViewControl holds its pages' settings;
// nothing is shown.
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum IndicatorsShape
    {
        Circle,
        Square
    }

    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl));

        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Default);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color CurrentPageIndicatorTintColor
        {
            get => (Color)GetValue(CurrentPageIndicatorTintColorProperty);
            set => SetValue(CurrentPageIndicatorTintColorProperty, value);
        }

        /// <summary>
        /// In this stub these are plain properties, so a binding cannot target them and setting
        /// Position turns no page; in the plugin they are bindable.
        /// </summary>
        public bool ShowIndicators { get; set; }
        public IndicatorsShape IndicatorsShape { get; set; }
        public Color IndicatorsTintColor { get; set; }
        public CarouselViewOrientation Orientation { get; set; }
        public int InterPageSpacing { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public int Position { get; set; }
    }
}
