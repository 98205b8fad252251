/*
 * A XAML markup extension that returns a WPF font family by name. Its static constructor runs once
 * and fills FontCache with every family in the install folder's Fonts directory. ProvideValue
 * looks FontName up there and falls back to a new Roboto family when the name is empty or unknown.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

namespace CalvoDor2.Controls.FontExt
{
  public class FontResource : MarkupExtension
  {
    /// ++++++++++ Constructor ++++++++++
    static FontResource()
    {
      // Get the Fonts folder of the install folder
      var appFonts = Path.Combine(Utility.GetInstallFolder(), "Fonts/");

      // Get a collection of the fonts in our theme
      var myCollection = Fonts.GetFontFamilies(new Uri(appFonts));
      foreach (var item in myCollection)
      {
        // Each family is keyed by its first family name. A second family with the same first name
        // makes Add throw inside the static constructor.
        FontCache.Instance.Add(item.FamilyNames.First().Value, item);
      }
    }

    public string FontName { get; set; }

    /// ++++++++++ MarkupExtension override ++++++++++
    /// <summary>
    /// This is the MarkupExtension implementation
    /// </summary>
    /// <param name="serviceProvider">Xaml service provider</param>
    /// <returns>Chosen FontFamily</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return ReadFont();
    }


    /// ++++++++++ Private Methods ++++++++++
    private object ReadFont()
    {
      if (!string.IsNullOrEmpty(FontName) && FontCache.Instance.ContainsKey(FontName))
      {
        return FontCache.Instance[FontName];
      }

      // default to this font
      return new FontFamily("Roboto");
    }
  }
}
