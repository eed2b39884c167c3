/*
 * One walkthrough slide. WalkthroughViewModel fills Heading and Caption from translations, and
 * Image with a file name.
 */
namespace mPass.Models
{
    public class Walkthrough
    {
        public string Heading { get; set; }
        public string Caption { get; set; }
        public string Image { get; set; }
    }
}
