// Stand-in for SkiaSharp.Views.Forms: SKCanvasView draws on a real SkiaSharp surface of its size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The laid-out size, else the requested one; nothing is drawn without a size.
        public void InvalidateSurface()
        {
            var width = Width > 0 ? Width : WidthRequest;
            var height = Height > 0 ? Height : HeightRequest;
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo((int)width, (int)height);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
