/*
 * Declares a single call that reports an image type as a string.
 */
namespace mPass.Interfaces
{
    public interface IImageType
    {
        string GetImageType();
    }
}
