/*
 * Shows a value as a ring that fills over time, with an animated number and a caption. Changes to
 * Value or Maximum go to AnimateView, which sets a target length and runs a UI timer. The timer
 * steps dashPhase toward that target, updates the animated label and asks the canvas to redraw.
 * CanvasView_PaintSurface then paints an inner disc, a gray ring and, in percentage mode, a
 * colored arc of dashPhase degrees. The timer callback and the paint handler share dashPhase,
 * maxLength and animating, and IsPercentage picks between circle-degree mode and a plain counter.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace mPass.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PercentView : ContentView
    {
        /// <summary>
        /// Changing Value retargets the animation and rewrites the caption, while changing Maximum
        /// only retargets the animation.
        /// </summary>
        public static BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(PercentView), null, BindingMode.TwoWay, propertyChanged: OnValueChanged);
        public static BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(PercentView), null, BindingMode.TwoWay, propertyChanged: OnMaximumChanged);
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PercentView), string.Empty, BindingMode.TwoWay, propertyChanged: OnTextChanged);
        /// <summary>
        /// Hex colors both the label here and the arc paint in CanvasView_PaintSurface, so it must
        /// be a string that both Color.FromHex and SKColor.Parse accept.
        /// </summary>
        public static BindableProperty HexProperty = BindableProperty.Create(nameof(Hex), typeof(string), typeof(PercentView), "#000000", BindingMode.TwoWay, propertyChanged: OnHexChanged);
        public static BindableProperty IsPercentageProperty = BindableProperty.Create(nameof(IsPercentage), typeof(bool), typeof(PercentView), true, BindingMode.TwoWay, propertyChanged: OnIsPercentageChanged);
    
        /// <summary>
        /// The stopwatch is not reset between animations, so Start resumes from the elapsed time
        /// already counted.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Length in milliseconds of one ramp of the step size before it wraps back to zero.
        /// </summary>
        private const double cycleTime = 1500;
        private SKPath path = new SKPath();
        /// <summary>
        /// Current sweep in degrees in percentage mode, otherwise the counter shown; it carries
        /// over between animations and is never reset here.
        /// </summary>
        private float dashPhase;
        /// <summary>
        /// Target that dashPhase moves toward, in the same units as dashPhase.
        /// </summary>
        private double maxLength;
        /// <summary>
        /// True while a timer is running, so AnimateView does not start a second one.
        /// </summary>
        private bool animating;

        public PercentView()
        {
            InitializeComponent();
        }

        static void OnIsPercentageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var percentage = (PercentView)bindable;
            percentage.IsPercentage = (bool)newValue;
        }

        static void OnHexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var hex = (string)newValue;
            var percentage = (PercentView)bindable;
            percentage.Hex = hex;
            percentage.animText.TextColor = Color.FromHex(hex);
        }

        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var text = (string)newValue;
            var percentage = (PercentView)bindable;
            percentage.Text = text;
            percentage.SetText();
        }

        static void OnMaximumChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var percentage = (PercentView)bindable;
            percentage.AnimateView();
        }

        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var percentage = (PercentView)bindable;
            percentage.AnimateView();
            percentage.SetText();
        }

        public double Value
        {
            get => (double)base.GetValue(ValueProperty);
            set
            {
                base.SetValue(ValueProperty, value);
                base.OnPropertyChanged();
            }
        }
        public double Maximum
        {
            get => (double)base.GetValue(MaximumProperty);
            set
            {
                base.SetValue(MaximumProperty, value);
                base.OnPropertyChanged();
            }
        }
        public string Text
        {
            get => (string)base.GetValue(TextProperty);
            set
            {
                base.SetValue(TextProperty, value);
                base.OnPropertyChanged();
            }
        }

        public string Hex
        {
            get => (string)base.GetValue(HexProperty);
            set
            {
                base.SetValue(HexProperty, value);
                base.OnPropertyChanged();
            }
        }

        public bool IsPercentage
        {
            get => (bool)base.GetValue(IsPercentageProperty);
            set
            {
                base.SetValue(IsPercentageProperty, value);
                base.OnPropertyChanged();
            }
        }

        /// <summary>
        /// In percentage mode the caption puts the raw Value first, so Value 25 and Text "done"
        /// give "25 done".
        /// </summary>
        void SetText()
        {
            if (IsPercentage)
            {
                purposeText.Text = $"{Value} {Text}";
            }
            else
            {
                purposeText.Text = Text;
            }
        }

        void AnimateView()
        {
            stopwatch.Start();
            if (IsPercentage)
            {
                // Maps Value onto a full circle, so 25 of 100 gives 90 degrees.
                maxLength = (Value/Maximum)*360;
            }
            else
            {
                maxLength = Maximum;
            }

            // One timer runs at a time: a change made while it runs only moves the target, which
            // the running timer reads on its next tick.
            if (animating)
                return;
            animating = true;
            // The timer ticks about 60 times per second, and the callback's return value decides
            // whether it keeps running.
            Device.StartTimer(TimeSpan.FromMilliseconds(16.66666675359010), () =>
            {
                // Fraction of the current 1500 ms cycle, rising from 0 to just under 1 and then
                // wrapping back to 0.
                double t = (stopwatch.Elapsed.TotalMilliseconds % cycleTime) / cycleTime;
                // Each step is 10*t, so it starts near zero and grows to almost 10 per tick before
                // the cycle wraps. If the target is already below dashPhase, Math.Min snaps it
                // straight to the target.
                dashPhase = Math.Min((float)maxLength, (float)(10 * t) + dashPhase);
                if (IsPercentage)
                {
                    // Converts degrees back to a percent, so 90 degrees reads "25%".
                    animText.Text = $"{((dashPhase / 360) * 100):0}%";
                }  
                else
                {
                    animText.Text = $"{dashPhase:0}";
                }
                
                canvasView.InvalidateSurface();
                // Reaching the target stops the stopwatch and clears animating, so the next change
                // can start a new timer.
                if (dashPhase >= (float)maxLength)
                {
                    stopwatch.Stop();
                    animating = false;
                    return false;
                }
                else
                {
                    return true;
                }
            });
        }

        void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;
            // The inner disc takes its color from the app resource ElementWhiteColor, which is
            // read on every paint.
            Color color = (Color)Application.Current.Resources["ElementWhiteColor"];
            string hexColor = color.ToHex();

            using SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(Hex),
                StrokeWidth = 10,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };

            using SKPaint circle = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse(hexColor),
                StrokeWidth = 0,
                IsAntialias = true
            };

            using SKPaint background = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.LightGray,
                StrokeWidth = 10,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };

            canvas.Clear();

            // rect holds the 10-pixel strokes and is inset 10 px so they stay inside the surface,
            // while rect2 is 5 px further in for the filled disc beneath them.
            var rect = new SKRect(10,10, info.Width - 10, info.Height - 10);
            var rect2 = new SKRect(15,15, info.Width - 15, info.Height - 15);

            // The disc is drawn first, then the gray track, then the arc, so each later layer
            // lands on top.
            canvas.DrawOval(rect2, circle);
            canvas.DrawOval(rect, background);

            if (IsPercentage)
            {
                // The reused path is emptied first, so it holds the one arc from -90 degrees (top)
                // sweeping dashPhase degrees.
                path.Reset();
                path.ArcTo(rect, -90, dashPhase, true);
                canvas.DrawPath(path, paint);
            }

            canvas.Save();
        }
        
    }
}
