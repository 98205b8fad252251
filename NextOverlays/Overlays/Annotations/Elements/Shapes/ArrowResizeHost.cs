/*
 * Builds the arrow's outline geometry from the host's laid-out size and rebuilds it each time that
 * size changes. Templates can read the result through the read-only Outline property. The six
 * point properties give the same corners one by one.
 */
using System.Windows;
using System.Windows.Media;
using NextOverlays.Annotations.Elements.Base;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    /// <summary>
    /// Filled chevron arrow pointing right, turned by Angle. Its outline is the start point and five
    /// corners, in the host's own coordinates.
    /// </summary>
    public class ArrowResizeHost : ShapesHostBase
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
            nameof(Angle), typeof(double), typeof(ArrowResizeHost), new FrameworkPropertyMetadata(0d));

        /// <summary>
        /// Registered read-only, so only this class can set Outline, and it does so through this
        /// private key.
        /// </summary>
        private static readonly DependencyPropertyKey OutlinePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Outline), typeof(Geometry), typeof(ArrowResizeHost), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty OutlineProperty = OutlinePropertyKey.DependencyProperty;

        static ArrowResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ArrowResizeHost), new FrameworkPropertyMetadata(typeof(ArrowResizeHost)));
        }

        public ArrowResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
            IsFilled = true;
            // Rebuilding on SizeChanged keeps the outline in step with ActualWidth and
            // ActualHeight. Until the first layout pass gives the host a size, Outline stays null.
            SizeChanged += (s, e) => SetValue(OutlinePropertyKey, BuildOutline());
        }

        public override ElementType ElementType => ElementType.Arrow;

        /// <summary>
        /// Angle is only stored by this class: its metadata has no change callback, so setting it
        /// does not rebuild the outline.
        /// </summary>
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public Geometry Outline => (Geometry)GetValue(OutlineProperty);

        /// <summary>
        /// All points come from ActualWidth and ActualHeight, so they read as zero before layout.
        /// </summary>
        public Point StartPoint => new Point(0, 0);
        public Point Segment0 => new Point(ActualWidth / 2, 0);
        public Point Segment1 => new Point(ActualWidth, ActualHeight / 2);
        public Point Segment2 => new Point(ActualWidth / 2, ActualHeight);
        public Point Segment3 => new Point(0, ActualHeight);
        public Point Segment4 => new Point(ActualWidth / 2, ActualHeight / 2);

        /// <summary>
        /// Example for a 100 by 40 host: the points are (0,0), (50,0), (100,20), (50,40), (0,40)
        /// and (50,20), closed back to the start. The inner point at (50,20) notches the tail into
        /// a chevron.
        /// </summary>
        private Geometry BuildOutline()
        {
            var figure = new PathFigure { StartPoint = StartPoint, IsClosed = true, IsFilled = true };
            figure.Segments.Add(new PolyLineSegment(new[] { Segment0, Segment1, Segment2, Segment3, Segment4 }, true));
            return new PathGeometry(new[] { figure });
        }
    }
}
