// Stands in for Office core's TextFrame2, TextRange2, ParagraphFormat2 and the objects behind the
// project's own Font2, FillFormat and ColorFormat interfaces: plain values, the text shared with
// the shape's PowerPoint TextFrame.
using System;

namespace Microsoft.Office.Core
{
    public class TextFrame2
    {
        private readonly Func<string> _getText;
        private readonly Action<string> _setText;

        internal TextFrame2(Func<string> getText, Action<string> setText)
        {
            _getText = getText;
            _setText = setText;
            TextRange = new TextRange2(getText, setText);
        }

        public TextRange2 TextRange { get; }

        public MsoTriState HasText => string.IsNullOrEmpty(_getText()) ? MsoTriState.msoFalse : MsoTriState.msoTrue;

        public MsoAutoSize AutoSize { get; set; } = MsoAutoSize.msoAutoSizeNone;

        public MsoTriState WordWrap { get; set; } = MsoTriState.msoTrue;

        public MsoVerticalAnchor VerticalAnchor { get; set; } = MsoVerticalAnchor.msoAnchorTop;

        public float MarginLeft { get; set; } = 7.2f;

        public float MarginRight { get; set; } = 7.2f;

        public float MarginTop { get; set; } = 3.6f;

        public float MarginBottom { get; set; } = 3.6f;

        public void DeleteText()
        {
            _setText(string.Empty);
        }
    }

    public class TextRange2
    {
        private readonly Func<string> _getText;
        private readonly Action<string> _setText;

        internal TextRange2(Func<string> getText, Action<string> setText)
        {
            _getText = getText;
            _setText = setText;
        }

        public string Text
        {
            get => _getText();
            set => _setText(value ?? string.Empty);
        }

        /// <summary>
        /// Font and ParagraphFormat are separate values kept per range object and never touch the
        /// text. In Office they read and set the formatting of the range's characters.
        /// </summary>
        public Font2 Font { get; } = new Font2Object();

        public ParagraphFormat2 ParagraphFormat { get; } = new ParagraphFormat2();
    }

    public class ParagraphFormat2
    {
        public float LeftIndent { get; set; }
    }

    internal class Font2Object : Font2
    {
        /// <summary>
        /// These start as 18 and Calibri regardless of the shape, unlike Office, which reports the
        /// text's actual font.
        /// </summary>
        public float Size { get; set; } = 18;

        public FillFormat Fill { get; } = new FillFormatObject();

        public string Name { get; set; } = "Calibri";
    }

    internal class FillFormatObject : FillFormat
    {
        public ColorFormat ForeColor { get; set; } = new ColorFormatObject();
    }

    internal class ColorFormatObject : ColorFormat
    {
        public int RGB { get; set; }
    }
}
