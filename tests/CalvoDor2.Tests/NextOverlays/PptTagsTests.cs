/*
 * Checks the movable metadata stored as JSON in a shape's tag. Adding it records a new Guid and
 * the shape's current location. A reset is possible only while the shape sits somewhere else. A
 * tag that fails to parse counts as no metadata.
 */
using System;
using System.Drawing;
using Microsoft.Office.Core;
using NextOverlays.PptTags;
using Xunit;

namespace CalvoDor2.Tests.NextOverlays
{
    /// <summary>
    /// Movable (draggable) metadata kept in a shape's tags, written and read back.
    /// </summary>
    public class PptTagsTests
    {
        static PptTagsTests()
        {
            MonoWithoutWpf.Settle();
        }

        [Fact]
        public void MovableShapeRemembersItsPlaceUntilMovedAndReset()
        {
            var slide = PptConvertTests.NewSlide();
            var shape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 30, 40, 50, 50);

            // Adds an Id and records the shape's place, (30, 40).
            shape.AddMovableAssetsMeta();
            var meta = shape.GetMovableAssetsMeta();

            Assert.True(shape.HasMovableTag());
            Assert.NotEqual(Guid.Empty, meta.Id);
            Assert.Equal(new PointF(30, 40), meta.Location);
            Assert.False(shape.CanMovableReset());

            // Moving Left to 90 makes the stored location differ from the shape's, so a reset is
            // offered.
            shape.Left = 90;
            Assert.True(shape.CanMovableReset());

            meta.Location = new PointF(shape.Left, shape.Top);
            shape.SetMovableAssetsMeta(meta);
            Assert.False(shape.CanMovableReset());
            Assert.Equal(meta.Id, shape.GetMovableAssetsMeta().Id);

            // Adding again keeps the existing Id.
            shape.AddMovableAssetsMeta();
            Assert.Equal(meta.Id, shape.GetMovableAssetsMeta().Id);

            shape.RemoveMovableAssetsMeta();
            Assert.False(shape.HasMovableTag());
            Assert.Null(shape.GetMovableAssetsMeta());
        }

        [Fact]
        public void OnlyShapesWithReadableMetadataCountAsMovable()
        {
            var slide = PptConvertTests.NewSlide();
            slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, 10, 10).AddMovableAssetsMeta();
            slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 0, 0, 10, 10).AddMovableAssetsMeta();
            slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 0, 0, 10, 10);
            var broken = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 0, 0, 10, 10);
            // Puts text that is not JSON into the movable tag: the shape has the tag, but its
            // metadata cannot be read.
            broken.Tags.Add(PptShapeExt.MovableAssetsTagName, "{not json");

            // Counts the two shapes with valid metadata, and neither the plain oval nor the broken
            // one.
            Assert.Equal(2, slide.GetValidMovableShapesCount());
            Assert.Null(broken.GetMovableAssetsMeta());
            Assert.False(broken.CanMovableReset());
        }
    }
}
