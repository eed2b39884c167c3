/*
 * An icon choice with a display Name and a glyph Code, as filled in by Utilities.GetIcons.
 */
namespace mPass.Models
{
    public class FontIcons
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
