// Stand-in for Plugin.Media (CrossMedia, MediaFile, PickMediaOptions): picking a photo from the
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
        Medium,
    }

    /// <summary>How the picked photo is sized; the gallery gives the file as it is.</summary>
    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        readonly string path;

        public MediaFile(string path) { this.path = path; }

        public Stream GetStream() => File.OpenRead(path);

        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Gallery Current { get; } = new Gallery();
    }

    /// <summary>The phone's gallery.</summary>
    public sealed class Gallery
    {
        /// <summary>The picture file the user picks next (set by the device stand-in); null: the user backs out.</summary>
        public static string NextPick { get; set; }

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            string path = NextPick;
            NextPick = null;
            if (path == null) return Task.FromResult<MediaFile>(null);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
