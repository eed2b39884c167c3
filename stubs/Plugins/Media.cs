// Stand-in for Plugin.Media (Xam.Plugin.Media): the gallery is the folder Pictures in the device
// data folder; picking a photo gives its newest file, or null (cancelled) when it is empty.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var gallery = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass", "Pictures");
            var newest = Directory.Exists(gallery) ? Directory.GetFiles(gallery).OrderBy(File.GetLastWriteTimeUtc).LastOrDefault() : null;
            return Task.FromResult(newest == null ? null : new MediaFile(newest));
        }
    }
}
