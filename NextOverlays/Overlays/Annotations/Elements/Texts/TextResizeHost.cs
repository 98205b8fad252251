using System.Windows;
using System.Windows.Controls;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Texts
{
    /// <summary>
    /// Text box annotation: the text in the Stroke colour on an optional Fill, with one padding on
    /// every side. It sizes itself to its text.
    /// </summary>
    public class TextResizeHost : BoundingBoxHostBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TextResizeHost),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextPaddingProperty = DependencyProperty.Register(
            nameof(TextPadding), typeof(double), typeof(TextResizeHost), new FrameworkPropertyMetadata(4d));

        static TextResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextResizeHost), new FrameworkPropertyMetadata(typeof(TextResizeHost)));
        }

        public TextResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
            FontSize = handleProperties.TextFontSize;
        }

        public override ElementType ElementType => ElementType.Text;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double TextPadding
        {
            get => (double)GetValue(TextPaddingProperty);
            set => SetValue(TextPaddingProperty, value);
        }

        /// <summary>
        /// Puts the caret in the text box, so typing starts at once.
        /// </summary>
        public void BeginEdit()
        {
            ApplyTemplate();
            (GetTemplateChild("PART_TextBox") as TextBox)?.Focus();
        }

        public override bool IsInitialSizeTooSmall()
        {
            return string.IsNullOrWhiteSpace(Text);
        }
    }
}
