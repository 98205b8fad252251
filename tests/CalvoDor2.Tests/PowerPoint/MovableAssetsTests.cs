/*
 * Exercises the static MovableAssetsHelper on fresh presentations. InsertAsset adds a base64 PNG
 * to the current slide as a tagged picture. SaveMovablesLastLocation records the given shapes'
 * places in their tags, and ResetMovablesToLastLocation moves tagged shapes back there.
 * ReconcileMovableAssets gives a copied tag a new id at the copy's place and untags animated
 * shapes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Calvodor2.PowerPoint.Services;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.PptTags;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// Movable (draggable) objects: inserted from the web view, their last place kept in their
    /// tags, copies given ids of their own, and all put back on request.
    /// </summary>
    [Collection(PptFixture.Collection)]
    public class MovableAssetsTests
    {
        [Fact]
        public void AnInsertedAssetIsCentredOnTheActiveSlideAndMovable()
        {
            var presentation = PptFixture.NewPresentation(2);

            var png = new MemoryStream();
            // The 400x300 bitmap is saved as PNG in memory and passed to InsertAsset as base64.
            new Bitmap(400, 300).Save(png, ImageFormat.Png);

            MovableAssetsHelper.InsertAsset(Convert.ToBase64String(png.ToArray()));

            var asset = presentation.Slides[1].Shapes[1];
            Assert.Equal(MsoShapeType.msoPicture, asset.Type);
            Assert.True(asset.HasMovableTag());
            // 400x300 px is 300x225 pt; a width of 200 keeps it within the height cap.
            Assert.Equal(new SizeF(200, 150), new SizeF(asset.Width, asset.Height));
            // The centre lands at 480, 270, the middle of the slide. Slide 2 stays empty, so the
            // picture went only to the current slide.
            Assert.Equal(480, asset.Left + asset.Width / 2, 1);
            Assert.Equal(270, asset.Top + asset.Height / 2, 1);
            Assert.Equal(0, presentation.Slides[2].Shapes.Count);
        }

        [Fact]
        public void SavedPlacesAreWhereAResetPutsTheAssetsBack()
        {
            var presentation = PptFixture.NewPresentation(2);
            var onFirst = presentation.Slides[1].Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 10, 10, 50, 50);
            var onSecond = presentation.Slides[2].Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 10, 10, 50, 50);
            onFirst.AddMovableAssetsMeta();
            onSecond.AddMovableAssetsMeta();
            // Only onFirst moves before the save, so the saved places are 300, 200 and the
            // starting 10, 10.
            onFirst.Left = 300;
            onFirst.Top = 200;
            MovableAssetsHelper.SaveMovablesLastLocation(new List<Shape> { onFirst, onSecond });

            // In the show the students drag them about.
            onFirst.Left = 700;
            onSecond.Top = 400;
            // The reset is given no list, yet it finds the tagged shapes on both slides.
            MovableAssetsHelper.ResetMovablesToLastLocation();

            Assert.Equal(new PointF(300, 200), new PointF(onFirst.Left, onFirst.Top));
            Assert.Equal(new PointF(10, 10), new PointF(onSecond.Left, onSecond.Top));
        }

        [Fact]
        public void ACopiedAssetGetsAnIdOfItsOwnAndAnAnimatedOneStopsBeingMovable()
        {
            var slide = PptFixture.NewPresentation(1).Slides[1];
            var original = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 10, 10, 50, 50);
            var copy = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 90, 20, 50, 50);
            var animated = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 200, 10, 50, 50);
            original.AddMovableAssetsMeta();
            // Copying the meta leaves two shapes with the same id, which reconcile must split.
            copy.SetMovableAssetsMeta(original.GetMovableAssetsMeta());
            animated.AddMovableAssetsMeta();
            // An on-click entrance effect on a tagged shape is what the test expects to make
            // reconcile drop its movable tag.
            slide.TimeLine.MainSequence.AddEffect(animated, MsoAnimEffect.msoAnimEffectAppear, MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType.msoAnimTriggerOnPageClick);
            var originalId = original.GetMovableAssetsMeta().Id;

            MovableAssetsHelper.ReconcileMovableAssets();

            // The original keeps its id, while the copy gets a new one recorded at its own place,
            // 90, 20.
            Assert.Equal(originalId, original.GetMovableAssetsMeta().Id);
            Assert.NotEqual(originalId, copy.GetMovableAssetsMeta().Id);
            Assert.Equal(new PointF(90, 20), copy.GetMovableAssetsMeta().Location);
            Assert.False(animated.HasMovableTag());
        }
    }
}
