/*
 * Gives a file path for a named image, extracting the image from the assembly's embedded resources
 * into an Images folder under the user's local application data the first time it is asked for.
 */
using CalvoDor2.Controls.Helpers;
using System;
using System.Drawing;
using Calvodor2.PowerPoint.Properties;
using System.IO;

namespace Calvodor2.PowerPoint.Helpers
{
    internal class ResourceHelper
    {
        public static string GetImagePath(string imageName)
        {
            string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // for the purpose of keeping things tidy
            string cpLocalDataFolder = Path.Combine(localData, "Fendelix CalvoDor");
            cpLocalDataFolder = Path.Combine(cpLocalDataFolder, "Images");

            // create if not exist
            if (!Directory.Exists(cpLocalDataFolder))
            {
                Directory.CreateDirectory(cpLocalDataFolder);
            }

            string path = Path.Combine(cpLocalDataFolder, imageName);

            if (!File.Exists(path))
            {
                // The resource key is the name cut at its first .png or .svg, so logo.png looks up
                // logo. A file already on disk is never rewritten, and when the key gives neither
                // a Bitmap nor a byte array, nothing is written but the path is still returned.
                object resourceObj = Properties.Resources.ResourceManager.GetObject(imageName.Split(new string[] { ".png", ".svg" }, StringSplitOptions.None)[0]);
                if (resourceObj is System.Drawing.Bitmap)
                {
                    (resourceObj as Bitmap).Save(path);
                    (resourceObj as Bitmap).Dispose();
                }
                else if (resourceObj is byte[])
                {
                    var resource = resourceObj as byte[];
                    File.WriteAllBytes(path, resource);
                }
            }

            return path;
        }
    }
}
