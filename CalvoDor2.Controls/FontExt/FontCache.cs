/*
 * Holds one shared name-to-FontFamily dictionary, created on first use of Instance through Lazy.
 * The private constructor prevents instances, and the dictionary itself has no locking.
 */
using System.Collections.Generic;

namespace CalvoDor2.Controls.FontExt
{
  public sealed class FontCache
  {
    private static readonly System.Lazy<Dictionary<string, System.Windows.Media.FontFamily>> Lazy = new System.Lazy<Dictionary<string, System.Windows.Media.FontFamily>>(() => { return new Dictionary<string, System.Windows.Media.FontFamily>(); });
    public static Dictionary<string, System.Windows.Media.FontFamily> Instance { get { return FontCache.Lazy.Value; } }

    private FontCache()
    {
    }
  }
}
