using System;
using System.Diagnostics;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineView : ContentView
    {
        const double cycleTime = 250;     // milliseconds
        private Stopwatch stopwatch = new Stopwatch();
        private float dashPhase;
        private float maxLength;
        private SKPath path = new SKPath();
        
        public LineView()
        {
            InitializeComponent();
            maxLength = 120f;
            stopwatch.Start();
            // Runs about 60 times a second; returning false ends the timer.
            Device.StartTimer(TimeSpan.FromSeconds(1.0 / 60), () =>
            {
                // t is the fraction of the current 250 ms cycle, 0 to 1, so each tick adds up to
                // 10; at 125 ms into a cycle it adds 5.
                double t = stopwatch.Elapsed.TotalMilliseconds % cycleTime / cycleTime;
                // Clamping to maxLength guarantees the stop condition below is reached.
                dashPhase = Math.Min(maxLength, (float)(10 * t) + dashPhase);
                // The percentage is of a full 360-degree turn, so the final value 120 shows as
                // 33%.
                animText.Text = (dashPhase/(360.0f)*100).ToString("0") + "%";
                canvasView.InvalidateSurface();

                // Return false if the animation is to stop
                if (dashPhase >= maxLength)
                {
                    stopwatch.Stop();
                    return false;
                }
                else
                {
                    // Continue the animation
                    return true;
                }
            });
        }

        void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;
            float[] intervals = { 5.0f, 7.0f };
            using SKPathEffect dash = SKPathEffect.CreateDash(intervals, 12);

            using SKPaint linePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,    // Have to stroke type else it would just draw a filled in circle
                Color = SKColors.Blue,
                StrokeWidth = 3,
                StrokeCap = SKStrokeCap.Round,
                PathEffect = dash,
                IsAntialias = true
            };
            using SKPaint arcPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,    // Have to stroke type else it would just draw a filled in circle
                Color = SKColors.Red,
                StrokeWidth = 10,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };
            using SKPaint notArcPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,    // Have to stroke type else it would just draw a filled in circle
                Color = SKColors.LightGray,
                StrokeWidth = 10,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };
            
            canvas.Clear();
            // The same dashPhase value is the line's length in pixels along the top edge.
            canvas.DrawLine(0.0f, 0.0f, dashPhase, 0.0f, linePaint);
            canvas.Save();
            // The 10-pixel inset keeps the 10-wide stroke inside the canvas.
            SKRect rect = new SKRect(10, 10, info.Width-10, info.Height-10);
            canvas.DrawOval(rect, notArcPaint);
            // Here dashPhase is the sweep in degrees, starting from the top (-90) and going
            // clockwise. The reused path is emptied first, so it holds only this arc.
            path.Reset();
            path.ArcTo(rect, -90.0f, dashPhase, true);
            canvas.DrawPath(path, arcPaint);
            canvas.Save();
        }
    }
}
