using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Overlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Models;
using NextOverlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    /// <summary>
    /// Host control for resizing line/arrow annotations.
    /// </summary>
    public class LineArrowResizeHost : TwoPointsHostBase
    {
        static LineArrowResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LineArrowResizeHost), new FrameworkPropertyMetadata(typeof(LineArrowResizeHost)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineArrowResizeHost"/> class.
        /// </summary>
        /// <param name="handleProperties">Bounding box handle rendering and interaction settings.</param>
        public LineArrowResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties) {}

        /// <summary>
        /// Gets the element type identifier.
        /// </summary>
        public override ElementType ElementType => ElementType.LineArrow;

        /// <summary>
        /// Gets whether the initial size is too small for the arrowhead to render correctly.
        /// </summary>
        /// <returns>True if the initial size is too small, false otherwise.</returns>
        public override bool IsInitialSizeTooSmall()
        {
            // Below 8 units wide the arrowhead, which is at least 8 by the converter below, would
            // not fit.
            return ActualWidth < 8d;
        }
    }

    /// <summary>
    /// Converter that calculates arrow size based on stroke thickness.
    /// </summary>
    public class StrokeThicknessToArrowSizeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Accepts any value whose string form parses as a number, so both a double and a
            // numeric string work.
            if (double.TryParse(value?.ToString(), out double doubleValue))
            {
                // Thin strokes get a fixed 8 so the arrowhead stays visible; above 2 the size is
                // four times the thickness, e.g. 3 gives 12.
                if (doubleValue <= 2)
                {
                    return 8d;
                }

                return doubleValue * 4;
            }

            // Unparseable or null input yields size 0.
            return 0d;
        }

        /// <summary>
        /// One-way converter; binding back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
