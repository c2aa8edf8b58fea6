// Stand-in for the picture loading of the Forms Android image renderer: an Image on screen whose source is a
// stream has the stream opened and read once, as the renderer does when it shows the picture.
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    static class StreamImages
    {
        static readonly ConditionalWeakTable<StreamImageSource, object> loaded = new ConditionalWeakTable<StreamImageSource, object>();

        public static void Load(Element root)
        {
            if (root is VisualElement view && !view.IsVisible) return;
            if (root is Image image && image.Source is StreamImageSource source && source.Stream != null && !loaded.TryGetValue(source, out _))
            {
                loaded.Add(source, new object());
                using (Stream stream = source.Stream(CancellationToken.None).Result)
                {
                    stream?.CopyTo(Stream.Null);
                }
            }
            foreach (Element child in root.LogicalChildren)
            {
                Load(child);
            }
        }
    }
}
