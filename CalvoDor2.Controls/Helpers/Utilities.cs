/*
 * Paths of the controls' own files in the install folder.
 */
using CalvoDor2.Core.Helpers;
using System.IO;

namespace CalvoDor2.Controls.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// The activity button images, shipped in the Images folder beside the add-in.
        /// </summary>
        public static string GetImagesDirectoryPath()
        {
            return Path.Combine(Utility.GetInstallFolder(), "Images");
        }
    }
}
