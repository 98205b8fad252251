using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Base
{
    /// <summary>
    /// A host drawn from one point to another: a horizontal strip as long as the line, placed at
    /// the first point and turned about it. Moving or stretching the strip on the canvas moves the
    /// points with it.
    /// </summary>
    public abstract class TwoPointsHostBase : ResizeHostBase
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
            nameof(Angle), typeof(double), typeof(TwoPointsHostBase), new FrameworkPropertyMetadata(0d, OnAngleChanged));

        protected TwoPointsHostBase(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
            Height = 12d;
            RenderTransform = new RotateTransform(0d, 0d, Height / 2);
        }

        /// <summary>
        /// The line's direction in degrees, clockwise from the x axis.
        /// </summary>
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public Point FirstPoint => new Point(InkCanvas.GetLeft(this), InkCanvas.GetTop(this) + Height / 2);

        public Point SecondPoint
        {
            get
            {
                var first = FirstPoint;
                var radians = Angle * Math.PI / 180d;
                return new Point(first.X + Width * Math.Cos(radians), first.Y + Width * Math.Sin(radians));
            }
        }

        /// <summary>
        /// Lays the strip from the first point to the second.
        /// </summary>
        public void SetPoints(Point firstPoint, Point secondPoint)
        {
            Height = Math.Max(StrokeThickness * 4d, 12d);
            Width = (secondPoint - firstPoint).Length;
            Angle = Math.Atan2(secondPoint.Y - firstPoint.Y, secondPoint.X - firstPoint.X) * 180d / Math.PI;
            InkCanvas.SetLeft(this, firstPoint.X);
            InkCanvas.SetTop(this, firstPoint.Y - Height / 2);
            RenderTransform = new RotateTransform(Angle, 0d, Height / 2);
        }

        public override bool IsInitialSizeTooSmall()
        {
            return ActualWidth < 4d;
        }

        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (TwoPointsHostBase)d;
            host.RenderTransform = new RotateTransform((double)e.NewValue, 0d, host.Height / 2);
        }
    }
}
