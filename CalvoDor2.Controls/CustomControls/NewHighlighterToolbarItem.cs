/*
 * Subclasses the pen toolbar item, adding no behavior, only a default style key of its own.
 */
using System.Windows;

namespace CalvoDor2.Controls.CustomControls
{
    public class NewHighlighterToolbarItem : NewPenToolbarItem
    {
        static NewHighlighterToolbarItem()
        {
            // Without this override, WPF would apply the inherited pen item's default style
            // instead of a style keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NewHighlighterToolbarItem), new FrameworkPropertyMetadata(typeof(NewHighlighterToolbarItem)));
        }
    }
}
