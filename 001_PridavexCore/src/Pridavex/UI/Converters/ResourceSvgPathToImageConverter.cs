/*
 * Turns an SVG resource path into an image through the image service and caches each result per
 * converter instance. Convert reduces the value to a file name, builds a cache key from that name
 * and the fixed width and height, and asks the service only when the key is missing. CacheIcons
 * runs the same path on a background thread to warm the cache. Dispose releases cached images that
 * implement IDisposable and empties the cache. The image service is held statically and shared by
 * all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Pridavex.Core.Services.Interfaces;
using MvvmCross;
using MvvmCross.Converters;

namespace Pridavex.UI.Converters
{
    public class ResourceSvgPathToImageConverter : IDisposable, IMvxValueConverter
    {
        #region Fields

        /// <summary>
        /// Concurrent, so CacheIcons can fill it on a worker thread while bindings call Convert.
        /// </summary>
        private ConcurrentDictionary<string, object> imageCache = new();
        private static IImageService imageService;
        private readonly int imageWidth;
        private readonly int imageHeight;
        private readonly string defaultImage;

        #endregion


        #region Constructor

        public ResourceSvgPathToImageConverter(int width = 0, int height = 0, string defaultImage = "")
        {
            imageWidth = width;
            imageHeight = height;
            this.defaultImage = defaultImage;
        }

        #endregion


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            imageService = imageService ?? Mvx.IoCProvider.Resolve<IImageService>();
            // Directory and extension are dropped, e.g. "Images/logo.svg" becomes "logo"; a key
            // for 24 by 24 is then "logo2424".
            string filename = Path.GetFileNameWithoutExtension(value.ToString());
            string key = $"{filename}{imageWidth}{imageHeight}";
            object result;
            if (!imageCache.TryGetValue(key, out result))
            {
                result = imageService.GetImageFromSvgResource(filename, imageWidth, imageHeight, 0d);
                // A null result is stored too, so the service is asked once for that key.
                imageCache.TryAdd(key, result);
            }

            // Falls back to defaultImage only when one was given and the named resource gave null.
            if (result == null && !string.IsNullOrEmpty(defaultImage))
            {
                result = imageService.GetImageFromSvgResource(defaultImage, imageWidth, imageHeight, 0d);
                imageCache.TryAdd(key, result);
            }

            return result;
        }


        public async Task CacheIcons(List<string> iconsToCache)
        {
            await Task.Run(() =>
            {
                foreach (var icon in iconsToCache)
                {
                    Convert(icon, null, null, null);
                }
            });
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        
        public void Dispose()
        {
            foreach (var item in imageCache)
            {
                (item.Value as IDisposable)?.Dispose();
            }

            imageCache.Clear();
            GC.Collect();
        }

    }
}
