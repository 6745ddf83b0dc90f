/*
 * XAML markup extension that picks one frame of a multi-size image, such as an icon, from the
 * application's resources by width. Source and Size come from either constructor or from property
 * setters; ProvideValue then decodes the resource and returns the chosen BitmapFrame.
 */
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace Brimerix.UiCommon
{
    public class IconExtension : MarkupExtension
    {
        private string _source;

        public string Source
        {
            get { return _source; }
            set
            {
                _source = "pack://application:,,," + value;
            }
        }
        public int Size { get; set; }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // DelayCreation defers building frames until they are used.
            var decoder = BitmapDecoder.Create(new System.Uri(this.Source), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);

            // The first frame with the exact width is used; when none match, the smallest frame.
            var bestMatch = decoder.Frames.FirstOrDefault(f => f.Width == this.Size);
            // An image with no frames makes First below throw InvalidOperationException.
            if (bestMatch == null)
                bestMatch = decoder.Frames.OrderBy(f => f.Width).First();

            return bestMatch;
        }

        public IconExtension(string source, int size)
        {
            Source = source;
            Size = size;
        }
        /// <summary>
        /// Lets XAML create the extension and set Source and Size as named properties.
        /// </summary>
        public IconExtension() { }

    }
}
