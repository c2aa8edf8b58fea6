// Stand-in for Plugin.Media (CrossMedia, IMedia, MediaFile, PickMediaOptions): picking a photo from the
// phone's gallery. The device stand-in names the file the next pick returns; with none named, the user backs
// out and the pick answers null.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> open;

        public MediaFile(string path, Func<Stream> open)
        {
            Path = path;
            this.open = open;
        }

        public string Path { get; }

        public Stream GetStream() => open();

        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Gallery();
    }

    /// <summary>The phone's gallery.</summary>
    public sealed class Gallery : IMedia
    {
        /// <summary>The picture file the user picks next (set by the device stand-in); null: the user backs out.</summary>
        public static string NextPick { get; set; }

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            string path = NextPick;
            NextPick = null;
            if (path == null) return Task.FromResult<MediaFile>(null);
            return Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));
        }
    }
}
