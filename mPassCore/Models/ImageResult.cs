/*
 * An image source; isUrl is true only when URL is non-empty.
 */
namespace mPassCore.Models
{
    public class ImageResult
    {
        public string URL { get; set; }
        public string ImageURL { get; set; }
        public string Base64String { get; set; }
        public bool isUrl => !string.IsNullOrEmpty(URL);
    }
}
