// Stands in for PowerPoint's TextFrame, TextRange, Font, ParagraphFormat and BulletFormat
// (Microsoft.Office.Interop.PowerPoint). The text is the shape's, shared with its TextFrame2; the
// bounds are measured from the line count and font size, as nothing is laid out.
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class TextFrame
    {
        internal TextFrame(Shape shape, Func<string> getText, Action<string> setText)
        {
            TextRange = new TextRange(this, shape, getText, setText);
        }

        public TextRange TextRange { get; }

        public MsoTriState HasText => string.IsNullOrEmpty(TextRange.Text) ? MsoTriState.msoFalse : MsoTriState.msoTrue;

        public PpAutoSize AutoSize { get; set; } = PpAutoSize.ppAutoSizeNone;

        public MsoTriState WordWrap { get; set; } = MsoTriState.msoTrue;

        public MsoVerticalAnchor VerticalAnchor { get; set; } = MsoVerticalAnchor.msoAnchorTop;

        public float MarginLeft { get; set; } = 7.2f;

        public float MarginRight { get; set; } = 7.2f;

        public float MarginTop { get; set; } = 3.6f;
    }

    public class TextRange
    {
        private readonly TextFrame _frame;
        private readonly Shape _shape;
        private readonly Func<string> _getText;
        private readonly Action<string> _setText;

        internal TextRange(TextFrame frame, Shape shape, Func<string> getText, Action<string> setText)
        {
            _frame = frame;
            _shape = shape;
            _getText = getText;
            _setText = setText;
        }

        public string Text
        {
            get => _getText();
            set => _setText(value ?? string.Empty);
        }

        public Font Font { get; } = new Font();

        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        public float BoundTop => _shape.Top + _frame.MarginTop;

        public float BoundWidth => Math.Max(0, _shape.Width - _frame.MarginLeft - _frame.MarginRight);

        /// <summary>
        /// 1.2 times the font size for each line (a paragraph or a line break).
        /// </summary>
        public float BoundHeight => Text.Split('\r', '\n', '\v').Length * Font.Size * 1.2f;

        /// <summary>
        /// The defaults (-1) give every paragraph; the stand-in gives the whole text for any
        /// paragraphs.
        /// </summary>
        public TextRange Paragraphs(int Start = -1, int Length = -1)
        {
            return this;
        }

        /// <summary>
        /// Appends to the text and gives the appended text's range.
        /// </summary>
        public TextRange InsertAfter(string NewText = "")
        {
            Text += NewText;
            return new TextRange(_frame, _shape, () => NewText, value => { });
        }

        /// <summary>
        /// Replaces the text with the clipboard's text.
        /// </summary>
        public TextRange PasteSpecial(
            PpPasteDataType DataType = PpPasteDataType.ppPasteDefault,
            MsoTriState DisplayAsIcon = MsoTriState.msoFalse,
            string IconFileName = "",
            int IconIndex = 0,
            string IconLabel = "",
            MsoTriState Link = MsoTriState.msoFalse)
        {
            Text = Clipboard.GetText();
            return this;
        }
    }

    public class Font
    {
        public string Name { get; set; } = "Calibri";

        public float Size { get; set; } = 18;

        public MsoTriState Bold { get; set; } = MsoTriState.msoFalse;

        public MsoTriState Italic { get; set; } = MsoTriState.msoFalse;

        public ColorFormat Color { get; } = new ColorFormat();
    }

    public class ParagraphFormat
    {
        public PpParagraphAlignment Alignment { get; set; } = PpParagraphAlignment.ppAlignLeft;

        public float SpaceBefore { get; set; }

        public float SpaceAfter { get; set; }

        public float SpaceWithin { get; set; } = 1;

        public MsoTriState LineRuleBefore { get; set; } = MsoTriState.msoTrue;

        public MsoTriState LineRuleAfter { get; set; } = MsoTriState.msoTrue;

        public BulletFormat Bullet { get; } = new BulletFormat();
    }

    public class BulletFormat
    {
        public PpBulletType Type { get; set; } = PpBulletType.ppBulletNone;

        public PpNumberedBulletStyle Style { get; set; } = PpNumberedBulletStyle.ppBulletAlphaLCPeriod;
    }
}
