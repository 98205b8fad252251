using System.Globalization;
using System.IO;
using System.Resources;

namespace Calvodor2.PowerPoint.Properties
{
    /// <summary>
    /// The add-in's images, embedded in the assembly under Resources/ and looked up by file name
    /// without its extension.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager => _resourceManager ?? (_resourceManager = new EmbeddedImageResourceManager());

        /// <summary>
        /// Gives an image's bytes, or null when no image of that name is embedded.
        /// </summary>
        private class EmbeddedImageResourceManager : ResourceManager
        {
            public override object GetObject(string name) => GetObject(name, null);

            public override object GetObject(string name, CultureInfo culture)
            {
                var assembly = typeof(Resources).Assembly;
                foreach (var extension in new[] { ".png", ".svg" })
                {
                    using (var stream = assembly.GetManifestResourceStream("Calvodor2.PowerPoint.Resources." + name + extension))
                    {
                        if (stream == null)
                        {
                            continue;
                        }

                        using (var memory = new MemoryStream())
                        {
                            stream.CopyTo(memory);
                            return memory.ToArray();
                        }
                    }
                }

                return null;
            }
        }
    }
}
