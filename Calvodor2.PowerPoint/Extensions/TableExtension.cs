/*
 * Applies a fixed look to one table row, cell by cell across all columns: Roboto font in the given
 * size, black left-aligned text, a fill color and a bottom border, with row 1 styled as a header.
 * Callers format a whole table by calling this once per row.
 */
using System.Drawing;
using Calvodor2.Logging;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class TableExtension
    {
        private const string FONTNAME = "Roboto";

        public static void Format(this Table table, int row, float slideRatio, float fontSize = 0)

        {
            for (int column = 1; column <= table.Columns.Count; column++)
            {
                // Row 1 is treated as the header: it is bottom-anchored and bold, with a 2.25 pt
                // bottom border against 0.5 pt for body rows.
                if (row == 1)
                {
                    table.Cell(row, column).Shape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorBottom;
                    table.Cell(row, column).Shape.TextFrame.TextRange.Font.Bold = MsoTriState.msoTrue;
                    table.Cell(row, column).Borders[PpBorderType.ppBorderBottom].Visible = MsoTriState.msoTrue;
                    table.Cell(row, column).Borders[PpBorderType.ppBorderBottom].ForeColor.RGB = 0xCECED0;
                    table.Cell(row, column).Borders[PpBorderType.ppBorderBottom].Weight = 2.25f;
                }
                else
                {
                    table.Cell(row, column).Shape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorMiddle;
                    table.Cell(row, column).Borders[PpBorderType.ppBorderBottom].Visible = MsoTriState.msoTrue;
                    table.Cell(row, column).Borders[PpBorderType.ppBorderBottom].ForeColor.RGB = 0xCECED0;
                    table.Cell(row, column).Borders[PpBorderType.ppBorderBottom].Weight = .5f;
                }
                table.Cell(row, column).Shape.TextFrame.TextRange.Font.Name = FONTNAME;
                table.Cell(row, column).Shape.TextFrame.TextRange.Font.Size = fontSize;
                table.Cell(row, column).Shape.TextFrame.TextRange.Font.Color.RGB = ColorTranslator.ToOle(Color.Black);
                table.Cell(row, column).Shape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignLeft;
                // ColorTranslator.ToOle ignores the alpha of 0, so the fill is set to the opaque
                // color with red 243, green 244 and blue 255.
                table.Cell(row, column).Shape.Fill.ForeColor.RGB = ColorTranslator.ToOle(Color.FromArgb(0, 243, 244, 255));
            }
        }
    }
}
