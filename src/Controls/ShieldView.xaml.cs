/*
 * Draws a filled path on a SkiaSharp canvas in a colour taken from the Hex property, with the Text
 * property shown in the scoreText label. Setting Hex stores the value and invalidates the canvas.
 * The canvas then repaints through CanvasView_PaintSurface, which reads Hex again. Setting Text
 * only copies the string into the label. Both properties bind two-way.
 */
using System;

using SkiaSharp;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShieldView : ContentView
	{
		public ShieldView()
		{
			InitializeComponent();
		}


		public static BindableProperty HexProperty = BindableProperty.Create(
propertyName: "Hex",
returnType: typeof(string),
declaringType: typeof(ShieldView),
defaultValue: "#000000",
defaultBindingMode: BindingMode.TwoWay,
propertyChanged: OnHexChanged);

		public static BindableProperty TextProperty = BindableProperty.Create(
			  propertyName: "Text",
			  returnType: typeof(string),
			  declaringType: typeof(ShieldView),
			  defaultValue: string.Empty,
			  defaultBindingMode: BindingMode.TwoWay,
			  propertyChanged: OnTextChanged);


		/// <summary>
		/// Copies the new text into the label. Re-setting Text stores the same value, so this
		/// callback does not run a second time.
		/// </summary>
		static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
		{
			string newStringValue = (string)newValue;

			(bindable as ShieldView).Text = newStringValue;
			(bindable as ShieldView).scoreText.Text = newStringValue;
		}
		/// <summary>
		/// Invalidating the surface is what triggers a repaint with the new colour, because
		/// painting reads Hex only inside the paint handler.
		/// </summary>
		static void OnHexChanged(BindableObject bindable, object oldValue, object newValue)
		{
			string newStringValue = (string)newValue;

			(bindable as ShieldView).Hex = newStringValue;
			(bindable as ShieldView).canvasView.InvalidateSurface();
		}


		public string Hex
		{
			get => (string)GetValue(HexProperty);
			set
			{
				SetValue(HexProperty, value);
				// With no argument, OnPropertyChanged takes the caller's name, so it reports a
				// change to Hex.
				OnPropertyChanged();
			}
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set
			{
				SetValue(TextProperty, value);
				OnPropertyChanged();
			}
		}

		void CanvasView_PaintSurface(System.Object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
		{
			SKImageInfo info = e.Info;
			SKCanvas canvas = e.Surface.Canvas;

			using var shieldPaint = new SKPaint
			{
				Style = SKPaintStyle.Fill,
				Color = SKColor.Parse(Hex),
				StrokeCap = SKStrokeCap.Round,
				IsAntialias = true
			};

			// Clearing first stops the previous frame's path from showing through when the colour
			// or size changes.
			canvas.Clear();

			using (var shieldPath = SKPath.ParseSvgPathData("M80.331,25.816l0-.074c-.041-.914-.068-1.881-.085-2.957a10.051,10.051,0,0,0-9.425-9.879C59.959,12.3,51.559,8.728,44.382,1.68l-.061-.059a6.011,6.011,0,0,0-8.214,0l-.061.059C28.868,8.728,20.467,12.3,9.609,12.906A10.05,10.05,0,0,0,.184,22.786C.168,23.854.14,24.821.1,25.742l0,.172C-.117,37.069-.379,50.953,4.231,63.555A47.957,47.957,0,0,0,15.641,81.46C21.377,87.1,28.889,91.576,37.97,94.766a6.875,6.875,0,0,0,.915.251,6.71,6.71,0,0,0,2.657,0,6.9,6.9,0,0,0,.919-.253c9.069-3.2,16.574-7.675,22.3-13.313a48.025,48.025,0,0,0,11.41-17.91C80.8,50.9,80.541,36.992,80.331,25.816ZM70.976,61.61c-4.862,13.282-14.788,22.4-30.344,27.884a1.386,1.386,0,0,1-.176.048,1.234,1.234,0,0,1-.487,0,1.374,1.374,0,0,1-.175-.047C24.222,84.023,14.29,74.907,9.431,61.624c-4.249-11.616-4.008-24.36-3.8-35.6v-.062c.043-.966.072-1.978.088-3.09a4.467,4.467,0,0,1,4.193-4.387,48.318,48.318,0,0,0,16.5-3.657A43.159,43.159,0,0,0,39.87,5.72a.508.508,0,0,1,.686,0,43.175,43.175,0,0,0,13.449,9.1,48.32,48.32,0,0,0,16.5,3.657A4.466,4.466,0,0,1,74.7,22.869c.017,1.118.045,2.13.089,3.09C75,37.215,75.237,49.969,70.976,61.61Zm0,0"))
			{
				canvas.Translate(5, 5);
				// The smaller of the two ratios makes the path fit both dimensions while keeping
				// its aspect ratio. For example, a 160 by 380 surface and bounds of 80 by 95 give
				// min(2, 4) = 2. Width and Height are floats, so the division does not truncate.
				var scale = Math.Min(info.Width / shieldPath.Bounds.Width, info.Height / shieldPath.Bounds.Height);
				canvas.Scale(scale);
				canvas.DrawPath(shieldPath, shieldPaint);
			}
			canvas.Save();
		}
	}
}
