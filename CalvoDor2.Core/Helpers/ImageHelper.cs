/*
 * Image file work on local paths: reading a file as base64, reading its pixel size, cropping it in
 * place, and creating or deleting the user's avatar. GetUserAvatar and RemoveAvatar share one
 * fixed path in the app-data folder, so each new avatar overwrites the previous one.
 */
using Calvodor2.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalvoDor2.Core.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// One client is reused for every avatar download; no timeout or headers are set here.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        public static string ConvertImageToBase64String(string imagePath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(imagePath));
        }

        public static Size GetImageSize(string imagePath)
        {
            // The file stays locked while the Image is open; the using releases it once the size
            // is read.
            using (var image = Image.FromFile(imagePath))
            {
                return image.Size;
            }
        }

        /// <summary>
        /// Crops the image file in place to the rectangle given as left, top, width and height in
        /// pixels, clipped to the image.
        /// </summary>
        public static void CropBitmap(string imagePath, List<double> cropper)
        {
            Bitmap cropped;
            // The source bitmap is disposed before saving, because a Bitmap loaded from a path
            // keeps that file locked.
            using (var source = new Bitmap(imagePath))
            {
                // The rectangle is clamped to the image. For a 100x80 image and cropper [90, 70,
                // 50, 50], the result is (90, 70, 10, 10). The casts drop fractions, so 12.9
                // becomes 12.
                var rect = Rectangle.Intersect(
                    new Rectangle((int)cropper[0], (int)cropper[1], (int)cropper[2], (int)cropper[3]),
                    new Rectangle(Point.Empty, source.Size));
                cropped = source.Clone(rect, source.PixelFormat);
            }

            using (cropped)
            {
                // The result is written as PNG whatever the file's original format or extension.
                cropped.Save(imagePath, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Saves the user's picture to the app-data folder and returns its path: the picture at
        /// avatarUrl, or the initials on a plain circle when there is none or it can't be fetched.
        /// </summary>
        public static async Task<string> GetUserAvatar(string firstName, string lastName, string avatarUrl)
        {
            var path = GetAvatarPath();
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                try
                {
                    // Any download or write failure, including an HTTP error status, falls through
                    // to the drawn initials.
                    File.WriteAllBytes(path, await _client.GetByteArrayAsync(avatarUrl));
                    return path;
                }
                catch (Exception e)
                {
                    LogService.LogError("Failed to download avatar", e);
                }
            }

            // "ada" and "lovelace" give "AL". Two empty names give an empty string, which draws a
            // plain circle.
            var initials = ((string.IsNullOrEmpty(firstName) ? "" : firstName.Substring(0, 1))
                + (string.IsNullOrEmpty(lastName) ? "" : lastName.Substring(0, 1))).ToUpperInvariant();
            using (var bitmap = new Bitmap(64, 64))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 22, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var format = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.Clear(Color.Transparent);
                // A size of 63 keeps the circle's right and bottom edges inside the 64-pixel
                // bitmap.
                graphics.FillEllipse(Brushes.SteelBlue, 0, 0, 63, 63);
                graphics.DrawString(initials, font, Brushes.White, new RectangleF(0, 0, 64, 64), format);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        public static void RemoveAvatar()
        {
            var path = GetAvatarPath();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static string GetAvatarPath()
        {
            return Path.Combine(Utility.GetAppDataFolder(), "avatar.png");
        }
    }
}
