/*
 * Turns a bound string into a BitmapImage loaded from that URI. It falls back to a built-in
 * default image when the string is null or empty, or when any step of building the bitmap throws.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using Core;

    public class ImageConverterExtras : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A non-string value makes this cast throw, and the catch turns that into the
                // default image.
                if (string.IsNullOrEmpty((string)value))
                {
                    return GetDefaultExtrasImage();
                }
                
                var bitmap = new BitmapImage();;
                bitmap.BeginInit();
                // IgnoreImageCache reloads the file even if an image with the same URI was decoded
                // before. OnLoad reads the file fully during EndInit, so read errors surface
                // inside the try.
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(value.ToString());
                bitmap.EndInit();
                return bitmap;
            }
            catch
            {
                return GetDefaultExtrasImage();
            }
        }

        private BitmapImage GetDefaultExtrasImage()
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(string.Format(Constants.DefaultExtrasImage, GetType().Assembly.GetName().Name));
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return bitmap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
