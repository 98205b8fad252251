/*
 * Helpers that prepare a custom slide layout: strip its shapes and master inheritance, give it a
 * solid background color, and add a square picture placeholder named logo.
 */
using Microsoft.Office.Core;
using System.Drawing;
using Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class CustomLayoutExtension
    {
        public static void ClearCustomLayout(this CustomLayout layout)
        {
            layout.FollowMasterBackground = MsoTriState.msoFalse;
            layout.DisplayMasterShapes = MsoTriState.msoFalse;

            if (layout.Shapes.HasTitle == MsoTriState.msoTrue)
                layout.Shapes.Title.Delete();

            // Deletes from Count down to 1 because Shapes is 1-based and each deletion shifts
            // later shapes down, so counting upward would skip shapes.
            for (int i = layout.Shapes.Count; i > 0; i--)
            {
                layout.Shapes[i].Delete();
            }
        }

        public static void CustomLayoutSetup(this CustomLayout layout, Color color)
        {
            layout.Background.Fill.Solid();
            layout.Background.Fill.Transparency = 0;
            layout.Background.Fill.Visible = MsoTriState.msoTrue;
            // ToOle turns the Color into the OLE color integer that the RGB property expects.
            layout.Background.Fill.ForeColor.RGB = System.Drawing.ColorTranslator.ToOle(color);
        }

        public static void AddImagePlaceHolderShape(this CustomLayout layout, float top, float height)
        {
            //The empty area
            var img = layout.Shapes.AddPlaceholder(PpPlaceholderType.ppPlaceholderPicture, -1, top, height, height);
            img.Line.Visible = MsoTriState.msoFalse;

            img.LockAspectRatio = MsoTriState.msoTrue;
            // Both sides are set to height so the placeholder stays a square of that size.
            img.Width = height;
            img.Height = height;
            img.Name = "logo";
        }
    }
}
