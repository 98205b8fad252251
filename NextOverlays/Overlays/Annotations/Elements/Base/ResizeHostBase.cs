using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Base
{
    /// <summary>
    /// Base of every annotation host on the inking canvas: an id that follows the element into
    /// JSON and slide tags, and the outline brush and thickness. The canvas moves and resizes hosts
    /// through its own selection.
    /// </summary>
    public abstract class ResizeHostBase : Control
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(ResizeHostBase), new FrameworkPropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(ResizeHostBase), new FrameworkPropertyMetadata(3d));

        protected ResizeHostBase(BoundingBoxHandleProperties handleProperties)
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// The outline colour, or null when the stroke is not a solid brush.
        /// </summary>
        public Color? StrokeColor => (Stroke as SolidColorBrush)?.Color;

        public virtual ElementType ElementType => ElementType.None;

        /// <summary>
        /// True when the element just drawn is too small to keep.
        /// </summary>
        public virtual bool IsInitialSizeTooSmall()
        {
            return ActualWidth < 4d || ActualHeight < 4d;
        }
    }
}
