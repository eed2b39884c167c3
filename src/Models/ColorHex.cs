/*
 * A palette entry whose FillColor is parsed from Hex on every read.
 */
using Xamarin.Forms;

namespace mPass.Models
{
    public class ColorHex
    {
        public string Hex { get; set; }
        public Color FillColor => Color.FromHex(Hex);
    }
}
