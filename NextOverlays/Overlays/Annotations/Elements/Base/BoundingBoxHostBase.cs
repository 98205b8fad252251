using System.Windows;
using System.Windows.Media;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Base
{
    /// <summary>
    /// A host placed by a box: its InkCanvas Left and Top and its Width and Height, with an
    /// optional fill.
    /// </summary>
    public abstract class BoundingBoxHostBase : ResizeHostBase
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(BoundingBoxHostBase), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsFilledProperty = DependencyProperty.Register(
            nameof(IsFilled), typeof(bool), typeof(BoundingBoxHostBase), new FrameworkPropertyMetadata(false));

        protected BoundingBoxHostBase(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public bool IsFilled
        {
            get => (bool)GetValue(IsFilledProperty);
            set => SetValue(IsFilledProperty, value);
        }
    }
}
