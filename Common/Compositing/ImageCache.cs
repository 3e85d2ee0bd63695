using System;
using System.Collections.Generic;
using System.Drawing;

namespace Compositing
{
    /// <summary>Bitmaps kept by key (e.g. a needle drawn per speed); Dispose frees them all.</summary>
    public class ImageCache<TKey> : IDisposable
    {
        private readonly Dictionary<TKey, Bitmap> images = new Dictionary<TKey, Bitmap>();

        public void Dispose()
        {
            foreach (Bitmap image in images.Values)
            {
                image.Dispose();
            }
            images.Clear();
        }
    }
}
