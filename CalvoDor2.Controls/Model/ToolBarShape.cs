/*
 * The shapes the toolbar's shapes panel offers. ToolbarState stores the value as an int, so the
 * order is part of the saved state.
 */
namespace CalvoDor2.Controls.Model
{
    public enum ToolBarShape
    {
        Rectangle,
        Ellipse,
        Trianlge,
        Line,
        Arrow
    }
}
