/*
 * Converts images between the forms the UI uses: base64 text, byte arrays, GDI+ System.Drawing
 * images, WPF ImageSource and BitmapImage, raw 32-bit pixel buffers and temporary files, and maps
 * a RotateFlipType to an angle or a WPF transform. Base64 input passes through FixBase64ForImage
 * before it is decoded. Images handed back are detached from their source stream either by copying
 * into a new Bitmap or by loading eagerly with BitmapCacheOption.OnLoad, except ImageFromData,
 * which keeps its stream open. CacheImageToDisk builds on SaveImageDataToFile and leaves removal
 * of its temp file to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using Windows.Storage;
using System.Windows.Media;
using Bitmap = System.Drawing.Bitmap;
using Brimerix.Threading;

namespace Brimerix.UiCommon
{
    public class ImageUtils
    {
        /// <summary>
        /// Removes CRLF pairs and spaces that wrapped base64 text may hold; lone line feeds and
        /// tabs are kept, and a null image throws NullReferenceException.
        /// </summary>
        public static string FixBase64ForImage(string image)
        {
            var sbText = new StringBuilder(image, image.Length);
            sbText.Replace("\r\n", string.Empty);
            sbText.Replace(" ", string.Empty);
            return sbText.ToString();
        }

        /// <summary>
        /// Reads a WPF resource, addressed by pack or relative URI, whole into memory and returns
        /// it as base64 text.
        /// </summary>
        public static string LoadBase64ImageFromResourceUri(string resourceUri)
        {
            using (Stream stream = System.Windows.Application.GetResourceStream(new Uri(resourceUri, UriKind.RelativeOrAbsolute)).Stream)
            {
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return FixBase64ForImage(Convert.ToBase64String(buffer));
            }
        }

        public static System.Drawing.Bitmap Base64ToBitmap(string base64Image)
        {
            // Convert.FromBase64String throws FormatException on invalid text and does not return
            // null, so of the checks below only an empty string, which decodes to an empty array,
            // leads to the null return.
            var imageBytes = Convert.FromBase64String(FixBase64ForImage(base64Image));

            if (imageBytes == null || imageBytes.Length == 0)
                return null;

            System.Drawing.Bitmap bmp;

            using (var ms = new MemoryStream(imageBytes))
            using (var image = System.Drawing.Image.FromStream(ms))
            {
                // Copying into a new Bitmap detaches the result from the stream: GDI+ needs the
                // source stream open for as long as an Image.FromStream image lives, and the
                // usings dispose it on return.
                bmp = new System.Drawing.Bitmap(image);
            }
            return bmp;
        }

        public static ImageSource TryConvertToImageSource(string base64)
        {
            // Invalid base64 throws FormatException here; only empty input returns null.
            var imageBytes = Convert.FromBase64String(FixBase64ForImage(base64));

            if (imageBytes == null || imageBytes.Length == 0)
                return null;

            return ByteToImageSource(imageBytes);
        }

        public static ImageSource ByteToImageSource(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
                return null;

            var biImg = new BitmapImage();
            using (MemoryStream ms = new MemoryStream(imageData))
            {
                biImg.BeginInit();
                // OnLoad decodes the whole image during EndInit, so disposing the MemoryStream
                // right after leaves the returned image usable.
                biImg.CacheOption = BitmapCacheOption.OnLoad;
                biImg.StreamSource = ms;
                biImg.EndInit();
            }

            return biImg;
        }

        public static System.Drawing.Image ImageFromData(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            // The stream is left open, because the returned Image reads from it for as long as it
            // lives; a MemoryStream holds nothing that needs disposing.
            return System.Drawing.Image.FromStream(new MemoryStream(data));
        }

        public static bool SaveImageDataToFile(byte[] data, string path, System.Drawing.Imaging.ImageFormat format)
        {
            // Null data throws ArgumentNullException, which derives from ArgumentException, so it
            // returns false just as data that is no image does; GDI+ save errors
            // (ExternalException) and file errors (IOException) also give false, while other
            // exceptions such as UnauthorizedAccessException propagate.
            try
            {
                // The data is decoded before FileMode.Create truncates or creates the file, so data
                // that is no image leaves no empty file at the path.
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (var img = System.Drawing.Image.FromStream(ms))
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Create))
                        {
                            img.Save(fs, format);
                        }
                    }
                }
            }
            catch (ArgumentException ex)
            {
                Logger.Log(level_enum.Warning, $"can't save image data to file: {ex}");
                return false;
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                Logger.Log(level_enum.Warning, $"can't save image data to file: {ex}");
                return false;
            }
            catch (IOException ex)
            {
                Logger.Log(level_enum.Warning, $"can't save image data to file: {ex}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the largest standard icon size not above the larger dimension: 100x50 gives 96,
        /// 48x48 gives 48 and 300x10 gives 256. Below 16 nothing matches and the larger dimension
        /// comes back unchanged, so 10x12 gives 12.
        /// </summary>
        public static int FindBestIconSize(int width, int height)
        {
            int[] iconSizes = { 256, 128, 96, 64, 48, 32, 16 };

            int currentSize = Math.Max(width, height);

            foreach (var size in iconSizes)
            {
                if (size <= currentSize)
                {
                    currentSize = size;
                    break;
                }
            }

            return currentSize;
        }


        public static byte[] getBmpBufferFromSourceImage(ImageSource image)
        {
            byte[] bitmapData = null;
            // Only a BitmapImage is converted; any other ImageSource, or null, returns null.
            if (image is BitmapImage)
            {
                BitmapImage bitmapImage = (BitmapImage)image;
                Bitmap bitmap;

                // The WPF image is re-encoded as BMP in memory and loaded into a GDI+ Bitmap,
                // whose pixels can then be locked and copied.
                using (MemoryStream outStream = new MemoryStream())
                {
                    BmpBitmapEncoder enc = new BmpBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                    enc.Save(outStream);
                    bitmap = new Bitmap(outStream);
                    bitmap.MakeTransparent();
                }

                var lockedBits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                // Format32bppArgb uses 4 bytes a pixel, so 16x16 gives 1024 bytes, stored per
                // pixel in memory as blue, green, red, alpha; rows are copied as one block since a
                // 32-bit row needs no padding.
                bitmapData = new byte[lockedBits.Width * lockedBits.Height * 4];
                System.Runtime.InteropServices.Marshal.Copy(lockedBits.Scan0, bitmapData, 0, bitmapData.Length);
                bitmap.UnlockBits(lockedBits);
                bitmap.Dispose();
            }

            return bitmapData;
        }


        /// <summary>
        /// Builds the same pixel buffer as getBmpBufferFromSourceImage from encoded image bytes and
        /// reports its size through width and height. Data that is no image makes Image.FromStream
        /// throw ArgumentException, which is not caught here.
        /// </summary>
        public static byte[] getBmpBufferFromByteBufferImage(byte[] data, out int width, out int height)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (var image = System.Drawing.Image.FromStream(ms))
            using (Bitmap bitmap = new Bitmap(image))
            {
                bitmap.MakeTransparent();
                var lockedBits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                width = lockedBits.Width;
                height = lockedBits.Height;
                byte[] bitmapData = new byte[lockedBits.Width * lockedBits.Height * 4];
                System.Runtime.InteropServices.Marshal.Copy(lockedBits.Scan0, bitmapData, 0, bitmapData.Length);
                bitmap.UnlockBits(lockedBits);
                return bitmapData;
            }
        }

        /// <summary>
        /// Writes the bytes to a uniquely named temp file through SaveImageDataToFile and returns
        /// the path with deleteAction, which deletes that file and only logs an IOException. Empty
        /// bytes give an empty path and a no-op deleteAction; null bytes throw
        /// NullReferenceException.
        /// </summary>
        public static string CacheImageToDisk(byte[] imgBytes, System.Drawing.Imaging.ImageFormat format, out Action deleteAction)
        {
            if (imgBytes.Length == 0)
            {
                deleteAction = () => { };
                return string.Empty;
            }

            // The name ends in .png whatever format the data is saved in.
            string tempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".png";

            // A failed save returns an empty path, as for empty bytes.
            if (!SaveImageDataToFile(imgBytes, tempPath, format))
            {
                deleteAction = () => { };
                return string.Empty;
            }

            deleteAction = () =>
            {
                try
                {
                    File.Delete(tempPath);
                }
                catch (IOException ex)
                {
                    Logger.Log(level_enum.Warning, "Failed deleting temp file: " + ex.Message);
                }
            };

            return tempPath;
        }

        /// <summary>
        /// Returns just the rotation angle, with any flip ignored; values the switch does not list
        /// give 0. RotateFlipType has aliases: RotateNoneFlipX shares its value with Rotate180FlipY
        /// and Rotate180FlipX with RotateNoneFlipY, so those cases also answer for their aliases.
        /// </summary>
        public static int GetAngleTransformByRotateFlipType(System.Drawing.RotateFlipType rotate)
        {
            switch (rotate)
            {
                case System.Drawing.RotateFlipType.Rotate90FlipNone:
                    return 90;
                case System.Drawing.RotateFlipType.Rotate90FlipX:
                    return 90;
                case System.Drawing.RotateFlipType.Rotate180FlipNone:
                    return 180;
                case System.Drawing.RotateFlipType.Rotate180FlipX:
                    return 180;
                case System.Drawing.RotateFlipType.RotateNoneFlipX:
                    return 180;
                case System.Drawing.RotateFlipType.Rotate270FlipNone:
                    return 270;
                case System.Drawing.RotateFlipType.Rotate270FlipX:
                    return 270;
                case System.Drawing.RotateFlipType.RotateNoneFlipNone:
                default:
                    return 0;
            }
        }

        public static TransformGroup GetTransformByRotateFlipType(System.Drawing.RotateFlipType rotate)
        {
            // Both transforms pivot on (0, 0) because no centre is given; RenderTransformOrigin on
            // the target element can move that point.
            RotateTransform rotateTransform = new RotateTransform(0);
            ScaleTransform scaleTransform = new ScaleTransform();
            switch (rotate)
            {
                case System.Drawing.RotateFlipType.Rotate90FlipNone:
                    rotateTransform = new RotateTransform(90);
                    break;
                case System.Drawing.RotateFlipType.Rotate90FlipX:
                    rotateTransform = new RotateTransform(90);
                    scaleTransform.ScaleX = -1;
                    break;
                case System.Drawing.RotateFlipType.Rotate180FlipNone:
                    rotateTransform = new RotateTransform(180);
                    break;
                case System.Drawing.RotateFlipType.Rotate180FlipX:
                    rotateTransform = new RotateTransform(180);
                    scaleTransform.ScaleX = -1;
                    break;
                // Rotating by 180 maps (x, y) to (-x, -y), and scaling Y by -1 then gives (-x, y):
                // a plain horizontal mirror.
                case System.Drawing.RotateFlipType.RotateNoneFlipX:
                    rotateTransform = new RotateTransform(180);
                    scaleTransform.ScaleY = -1;
                    break;
                case System.Drawing.RotateFlipType.Rotate270FlipNone:
                    rotateTransform = new RotateTransform(270);
                    break;
                case System.Drawing.RotateFlipType.Rotate270FlipX:
                    rotateTransform = new RotateTransform(270);
                    scaleTransform.ScaleX = -1;
                    break;
                case System.Drawing.RotateFlipType.RotateNoneFlipNone:
                    break;
                default:
                    break;
            }
            // Children apply in order, so the rotation is applied before the flip, as the type names
            // them.
            return new TransformGroup()
            {
                Children = new TransformCollection()
                {
                    rotateTransform,
                    scaleTransform
                }
            };
        }

        public static async Task<BitmapImage> BitmapImageFromPath(string photoPath)
        {
            if (string.IsNullOrEmpty(photoPath)) return null;

            var bitmap = new BitmapImage();
            var storageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(photoPath));
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(storageFile.Path);
            bitmap.EndInit();
            return bitmap;
        }
    }
}
