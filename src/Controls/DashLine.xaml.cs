/*
 * Paints a dashed line across a SkiaSharp canvas, horizontal or vertical according to Orientation.
 * Each paint reads StrokeWidth and Orientation and takes its color from the application resource
 * SeparatorColor. The change callbacks and the setters store bound values through SetValue and
 * raise PropertyChanged by name.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashLine : ContentView
    {
        public static BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(LineOrientation), typeof(DashLine), LineOrientation.Horizontal, propertyChanged: OnOrientationChanged);

        public static BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(DashLine), 1f, propertyChanged: OnStrokeWidthChanged);

        public DashLine()
        {
            InitializeComponent();
        }

        private static void OnStrokeWidthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DashLine)bindable).StrokeWidth = (float)newValue;
        }
        private static void OnOrientationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DashLine)bindable).Orientation = (LineOrientation)newValue;
        }

        public float StrokeWidth
        {
            get { return (float)GetValue(StrokeWidthProperty); }
            set
            {
                this.SetValue(StrokeWidthProperty, value);
                OnPropertyChanged(nameof(StrokeWidth));
            }
        }

        public LineOrientation Orientation
        {
            get { return (LineOrientation)GetValue(OrientationProperty); }
            set
            {
                this.SetValue(OrientationProperty, value);
                OnPropertyChanged(nameof(Orientation));
            }
        }

        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var imageInfo = e.Info;
            // Throws if the application resources have no SeparatorColor entry. The color is
            // turned into hex so SKColor.Parse can read it.
            var separatorColor = (Color)Application.Current.Resources["SeparatorColor"];
            string separatorHex = separatorColor.ToHex();
            var canvas = e.Surface.Canvas;

            // The pattern draws 5 units, then skips 7, so it repeats every 12 units. A phase of 12
            // is one whole period and starts the dashes where a phase of 0 would.
            float[] intervals = new float[] { 5, 7 };
            // Round caps add half the stroke width at each end of every dash. With a width of 2,
            // each dash is about 7 units long and each gap about 5.
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(separatorHex),
                StrokeWidth = StrokeWidth,
                StrokeCap = SKStrokeCap.Round,
                PathEffect = SKPathEffect.CreateDash(intervals, 12),
                IsAntialias = true
            };
            // Wipes the previous frame to transparent before drawing, so a change of orientation
            // leaves no old line behind.
            canvas.Clear();
            // The line runs along the left edge when vertical and along the top edge otherwise,
            // over the full height or width in pixels.
            if (Orientation == LineOrientation.Vertical)
                canvas.DrawLine(0, 0, 0, imageInfo.Height, paint);
            else
                canvas.DrawLine(0, 0, imageInfo.Width, 0, paint);
        }
    }
}
