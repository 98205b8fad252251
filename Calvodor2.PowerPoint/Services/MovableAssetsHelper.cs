/*
 * Manages "movable" pictures on PowerPoint slides, meaning shapes that carry a MovableAssetsMeta
 * tag holding an Id and a saved Location, read and written through shape extension methods.
 * Inserting decodes a base64 image into a file, places it on the active slide, shrinks it to at
 * most 200 points a side, centres it and tags it. Saved positions are written into each shape's
 * tag and later restored on every slide, and reconciling the active slide strips tags from
 * animated shapes and gives fresh Ids to duplicates. Every PowerPoint call goes through
 * ComSafeExecutor with a fallback lambda whose value or flag the code treats as failure, so
 * callers skip or return instead of throwing. The private helpers collect tagged shapes into
 * ShapeData pairs, which the public methods then work from.
 */
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.Helpers;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.PptTags;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
using Shapes = Microsoft.Office.Interop.PowerPoint.Shapes;

namespace Calvodor2.PowerPoint.Services
{
    internal static class MovableAssetsHelper
    {
        /// <summary>
        /// Upper bounds in points applied to a newly inserted picture, one side at a time.
        /// </summary>
        private static readonly float MaxObjectWidth = 200;
        private static readonly float MaxObjectHeight = 200;

        /// <summary>
        /// Insert position before centring, and the edge and gap spacing used by the row layout.
        /// </summary>
        private static readonly float DefaultMinLeft = 20;
        private static readonly float DefaultMinTop = 20;
        private static readonly float DefaultMinMarginInBetween = 20;

        /// <summary>
        /// Decodes the base64 text and writes the bytes to the path from
        /// Utility.GetWhiteboardImagePath, which AddPicture2 then reads. Text that is not valid
        /// base64 makes Convert.FromBase64String throw before the slide is touched. If no active
        /// slide or no picture is obtained, the method returns with the file already written.
        /// </summary>
        public static void InsertAsset(string b64EncodedImage)
        {
            byte[] bytes = Convert.FromBase64String(b64EncodedImage);
            string tempFilePath = Utility.GetWhiteboardImagePath();
            File.WriteAllBytes(tempFilePath, bytes);

            Slide slide = ComSafeExecutor.Execute(
                () => ((Slide)Globals.ThisAddIn.Application.ActiveWindow.View.Slide),
                () => null,
                "ActiveWindow.View.Slide (InsertAsset)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => Globals.ThisAddIn != null && Globals.ThisAddIn.Application != null
                    && Globals.ThisAddIn.Application.ActiveWindow != null && Globals.ThisAddIn.Application.ActiveWindow.View != null);
            if (slide == null) return;

            // Width and height of -1 keep the picture's own size. LinkToFile false with
            // SaveWithDocument true embeds the image instead of linking to the file. The picture
            // starts at 20,20 and is centred afterwards.
            var shape = ComSafeExecutor.Execute(
                () => slide.Shapes.AddPicture2(tempFilePath, MsoTriState.msoFalse, MsoTriState.msoTrue,
                    DefaultMinLeft, DefaultMinTop, -1, -1, MsoPictureCompress.msoPictureCompressFalse),
                () => (Shape)null,
                "AddPicture2 (InsertAsset)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => slide != null);
            if (shape == null) return;

            // The aspect lock has to be set before the size checks below. With it set, changing
            // one side rescales the other. An 800x400 picture set to width 200 becomes 200x100, so
            // the height check, which reads the height after that, does nothing more.
            ComSafeExecutor.Execute(() => { shape.LockAspectRatio = MsoTriState.msoTrue; },
                () => { },
                "LockAspectRatio (InsertAsset)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => shape != null);

            // A fallback of 0 skips the resize, because 0 never exceeds the limit.
            float shapeWidth = ComSafeExecutor.Execute(() => shape.Width, () => 0f, "Shape.Width (InsertAsset)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => shape != null);

            if (shapeWidth > MaxObjectWidth)
                ComSafeExecutor.Execute(() => { shape.Width = MaxObjectWidth; }, () => { }, "Shape.Width set (InsertAsset)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => shape != null);
            // Read after the width step, so it sees any rescaled height. A 300x600 picture keeps
            // its width, then height 200 scales it to 100x200.
            float shapeHeight = ComSafeExecutor.Execute(() => shape.Height, () => 0f, "Shape.Height (InsertAsset)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => shape != null);
            if (shapeHeight > MaxObjectHeight)
                ComSafeExecutor.Execute(() => { shape.Height = MaxObjectHeight; }, () => { }, "Shape.Height set (InsertAsset)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => shape != null);

            // Centring also adds the movable tag, so a picture that could not be positioned is
            // left untagged.
            RearrangeShapeToCenterSlide(slide: slide, shape: shape);
        }

        /// <summary>
        /// Only shapes already carrying a tag are processed. Untagged shapes in the list are
        /// ignored.
        /// </summary>
        public static void SaveMovablesLastLocation(List<Shape> shapes)
        {
            foreach (var data in GetShapeMetaList(shapes))
            {
                MovableAssetsMeta meta = data.Meta;
                Shape shape = data.Shape;
                bool success = true;
                float left = ComSafeExecutor.Execute(() => shape.Left, () => { success = false; return 0f; }, "Shape.Left (SaveMovablesLastLocation)", PptMode.Unknown, CpModule.PowerPoint);
                float top = ComSafeExecutor.Execute(() => shape.Top, () => { success = false; return 0f; }, "Shape.Top (SaveMovablesLastLocation)", PptMode.Unknown, CpModule.PowerPoint);
                // Skipped when either read fell back, so a 0,0 fallback never overwrites a saved
                // location.
                if (!success) continue;

                meta.Location = new PointF(left, top);
                // Changes to meta are written back to the shape here; before this call the new
                // Location exists only on the object.
                ComSafeExecutor.Execute(() => { shape.SetMovableAssetsMeta(meta); }, () => { success = false; }, "SetMovableAssetsMeta (SaveMovablesLastLocation)", PptMode.Unknown, CpModule.PowerPoint);
            }
        }

        /// <summary>
        /// Walks every slide of the active presentation, not only the one shown, and moves each
        /// tagged shape to its stored Location. Without an active presentation or readable Slides
        /// it returns.
        /// </summary>
        public static void ResetMovablesToLastLocation()
        {
            Presentation ppPres = PptComSafe.GetActivePresentationSafe();
            if (ppPres == null) return;
            var slides = ComSafeExecutor.Execute(() => ppPres.Slides, () => null, "Slides (ResetMovablesToLastLocation)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => ppPres != null);
            if (slides == null) return;
            int slideCount = ComSafeExecutor.Execute(() => slides.Count, () => 0, "Slides.Count (ResetMovablesToLastLocation)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200);
            for (int i = 1; i <= slideCount; i++)
            {
                // Slides is a 1-based COM collection, hence the loop from 1 to Count.
                Slide slide = ComSafeExecutor.Execute(() => slides[i], () => (Slide)null, $"Slides[{i}] (ResetMovablesToLastLocation)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200);
                if (slide == null) continue;
                foreach (var data in GetShapeMetaList(slide))
                {
                    MovableAssetsMeta meta = data.Meta;
                    Shape shape = data.Shape;
                    bool success = true;
                    // Left and Top are set separately, so if one assignment fails the other still
                    // applies.
                    ComSafeExecutor.Execute(() => { shape.Left = meta.Location.X; }, () => { success = false; }, "Shape.Left set (ResetMovablesToLastLocation)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200);
                    ComSafeExecutor.Execute(() => { shape.Top = meta.Location.Y; }, () => { success = false; }, "Shape.Top set (ResetMovablesToLastLocation)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200);
                }
            }
        }

        /// <summary>
        /// Works on the active slide only. When no tag Id occurs twice, nothing is rewritten after
        /// the animated shapes are removed.
        /// </summary>
        public static void ReconcileMovableAssets()
        {
            List<ShapeData> shapesData = GetShapeMetaList();
            // Animated shapes lose their tag first, so they are neither counted as duplicates nor
            // re-tagged below.
            RemoveMovableWithAnimation(ref shapesData);

            // Example: three shapes share Id A and two share Id B; both groups pass, and three
            // shapes (two from A, one from B) get new Ids.
            var ids = shapesData.GroupBy(c => c.Meta.Id).Where(c => c.Count() > 1);
            if (ids.Count() == 0) return;

            List<ShapeData> duplicateIds = new List<ShapeData>();
            foreach (var item in ids)
            {
                // Starting at 1 lets the first member of each group keep its Id; GroupBy keeps
                // source order, so that is the shape with the lowest index on the slide.
                for (int i = 1; i < item.Count(); i++)
                    duplicateIds.Add(item.ElementAt(i));
            }

            foreach (var item in duplicateIds)
            {
                var meta = item.Meta;
                meta.Id = Guid.NewGuid();      // Resetting ids for the duplicate movable assets
                // If a position read falls back, 0 is stored as that coordinate in the tag.
                float left = ComSafeExecutor.Execute(() => item.Shape.Left, () => 0f, "Shape.Left (ReconcileMovableAssets)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => item.Shape != null);
                float top = ComSafeExecutor.Execute(() => item.Shape.Top, () => 0f, "Shape.Top (ReconcileMovableAssets)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => item.Shape != null);
                meta.Location = new PointF(left, top);
                ComSafeExecutor.Execute(() => { item.Shape.SetMovableAssetsMeta(meta); }, () => { }, "SetMovableAssetsMeta (ReconcileMovableAssets)", PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200, shouldExecute: () => item.Shape != null);
            }
        }

        /// <summary>
        /// Pairs a slide shape with the tag read from it. Meta changes reach the shape only through
        /// SetMovableAssetsMeta.
        /// </summary>
        private class ShapeData
        {
            public Shape Shape { get; set; }
            public MovableAssetsMeta Meta { get; set; }
        }

        /// <summary>
        /// Collects every shape targeted by an effect in the active slide's main animation
        /// sequence, then strips the tag from each such shape in shapesData. Without an active
        /// slide or main sequence the list is left untouched.
        /// </summary>
        private static void RemoveMovableWithAnimation(ref List<ShapeData> shapesData)
        {
            Slide slide = ComSafeExecutor.Execute(
                () => ((Slide)Globals.ThisAddIn.Application.ActiveWindow.View.Slide),
                () => null,
                "ActiveWindow.View.Slide (RemoveMovableWithAnimation)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => Globals.ThisAddIn != null && Globals.ThisAddIn.Application != null
                    && Globals.ThisAddIn.Application.ActiveWindow != null && Globals.ThisAddIn.Application.ActiveWindow.View != null);
            if (slide == null) return;
            List<Shape> shapesWithAnimation = new List<Shape>();
            Sequence mainSequence = ComSafeExecutor.Execute(() => slide.TimeLine.MainSequence, () => null, "TimeLine.MainSequence (RemoveMovableWithAnimation)", PptMode.Unknown, CpModule.PowerPoint);
            if (mainSequence == null) return;
            int count = ComSafeExecutor.Execute(() => mainSequence.Count, () => 0, "MainSequence.Count (RemoveMovableWithAnimation)", PptMode.Unknown, CpModule.PowerPoint);
            // The sequence is 1-based and has one entry per effect, so a shape with several
            // effects is added more than once; Contains below only needs one match.
            for (int i = 1; i <= count; i++)
            {
                Effect effect = ComSafeExecutor.Execute(() => mainSequence[i], () => (Effect)null, $"MainSequence[{i}] (RemoveMovableWithAnimation)", PptMode.Unknown, CpModule.PowerPoint);
                if (effect == null) continue;
                Shape shape = ComSafeExecutor.Execute(() => effect.Shape, () => (Shape)null, "Effect.Shape (RemoveMovableWithAnimation)", PptMode.Unknown, CpModule.PowerPoint);
                if (shape != null) shapesWithAnimation.Add(shape);
            }

            // filter Movable Assets without animation
            for (int i = shapesData.Count - 1; i >= 0; i--)
            {
                // Walking from the end means RemoveAt only shifts entries already visited.
                ShapeData data = shapesData[i];
                if (shapesWithAnimation.Contains(data.Shape))
                {
                    bool success = true;
                    ComSafeExecutor.Execute(() => data.Shape.RemoveMovableAssetsMeta(), () => { success = false; }, "RemoveMovableAssetsMeta (RemoveMovableWithAnimation)", PptMode.Unknown, CpModule.PowerPoint);
                    // An entry is dropped only when its tag was removed, keeping the list in line
                    // with what is on the slide.
                    if (success) shapesData.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Uses the slide master's width and height as the slide size. Example: master 960x540 and
        /// shape 200x100 give Left 380 and Top 220.
        /// </summary>
        private static void RearrangeShapeToCenterSlide(Slide slide, Shape shape)
        {
            Master master = ComSafeExecutor.Execute(() => slide.Master, () => null, "Slide.Master (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
            if (master == null) return;
            float masterWidth = ComSafeExecutor.Execute(() => master.Width, () => 0f, "Master.Width (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
            float masterHeight = ComSafeExecutor.Execute(() => master.Height, () => 0f, "Master.Height (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
            float shapeWidth = ComSafeExecutor.Execute(() => shape.Width, () => 0f, "Shape.Width (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
            float shapeHeight = ComSafeExecutor.Execute(() => shape.Height, () => 0f, "Shape.Height (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);

            bool success = true;
            ComSafeExecutor.Execute(() => { shape.Left = (masterWidth / 2) - (shapeWidth / 2); }, () => { success = false; }, "Shape.Left set (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
            ComSafeExecutor.Execute(() => { shape.Top = (masterHeight / 2) - (shapeHeight / 2); }, () => { success = false; }, "Shape.Top set (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
            // The tag is added only when both position assignments succeeded.
            if (!success) return;
            ComSafeExecutor.Execute(() => { shape.AddMovableAssetsMeta(); }, () => { success = false; }, "AddMovableAssetsMeta (RearrangeShapeToCenterSlide)", PptMode.Unknown, CpModule.PowerPoint);
        }

        /// <summary>
        /// Tags the shape as movable. A null shape is not passed to PowerPoint.
        /// </summary>
        public static void AddToMovables(Shape shape)
        {
            ComSafeExecutor.Execute(
                () => { shape.AddMovableAssetsMeta(); },
                () => { },
                "AddMovableAssetsMeta (AddToMovables)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => shape != null);
        }

        /// <summary>
        /// Removes the movable tag. A null shape is not passed to PowerPoint.
        /// </summary>
        public static void RemoveFromMovables(Shape shape)
        {
            ComSafeExecutor.Execute(
                () => { shape.RemoveMovableAssetsMeta(); },
                () => { },
                "RemoveMovableAssetsMeta (RemoveFromMovables)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => shape != null);
        }

        /// <summary>
        /// Places the shape right of the last tagged shape in reading order, in the row of the
        /// shape whose bottom edge is lowest, wrapping to a new row or back to the top when it
        /// would overflow the master size, then tags it.
        /// </summary>
        private static void RearrangeShapeRowWise(Slide slide, Shape shape)
        {
            Master master = ComSafeExecutor.Execute(() => slide.Master, () => null, "Slide.Master (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);
            if (master == null) return;
            float masterWidth = ComSafeExecutor.Execute(() => master.Width, () => 0f, "Master.Width (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);
            float masterHeight = ComSafeExecutor.Execute(() => master.Height, () => 0f, "Master.Height (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);

            (ShapeData max, ShapeData maxBottomShape, ShapeData lastShape) = GetMaxPropsMovableAssets();
            // The tuple is deconstructed by position: highest Id, lowest bottom edge, last in
            // reading order. Example: a last shape at Left 700 with Width 200 gives actualLeft
            // 920.
            float actualLeft = lastShape != null
                ? ComSafeExecutor.Execute(() => lastShape.Shape.Left + lastShape.Shape.Width + DefaultMinMarginInBetween, () => DefaultMinLeft, "lastShape.Shape.Left+Width (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint)
                : DefaultMinLeft;
            float actualTop = maxBottomShape != null
                ? ComSafeExecutor.Execute(() => maxBottomShape.Shape.Top, () => DefaultMinTop, "maxBottomShape.Shape.Top (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint)
                : DefaultMinTop;

            float width = ComSafeExecutor.Execute(() => shape.Width, () => 0f, "Shape.Width (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);
            float height = ComSafeExecutor.Execute(() => shape.Height, () => 0f, "Shape.Height (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);

            // Check if the shape is within the parent width.
            if (actualLeft + width < masterWidth - DefaultMinMarginInBetween)
            {
                actualLeft = actualLeft;
            }
            else
            {
                // Wrap case: on a 960-wide master, 920 plus a width of 150 is 1070, which is not
                // below 940. The shape goes to Left 20, 20 points under the lowest bottom edge.
                actualLeft = DefaultMinLeft;
                actualTop = maxBottomShape != null
                    ? ComSafeExecutor.Execute(() => maxBottomShape.Shape.Top + maxBottomShape.Shape.Height + DefaultMinMarginInBetween, () => DefaultMinTop, "maxBottomShape.Shape.Top+Height (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint)
                    : DefaultMinTop;
            }

            // Check if the shape exceed parent height.
            if (actualTop + height < masterHeight - DefaultMinMarginInBetween)
            {
                actualTop = actualTop;
            }
            else
            {
                // Example: a lowest shape at Top 400 with Height 100 gives Top 520, and 520 plus
                // 100 reaches 520 (540 minus 20), so the shape restarts at Top 20, possibly over
                // existing shapes.
                actualTop = DefaultMinTop;
            }

            bool success = true;
            ComSafeExecutor.Execute(() => { shape.Left = actualLeft; }, () => { success = false; }, "Shape.Left set (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);
            ComSafeExecutor.Execute(() => { shape.Top = actualTop; }, () => { success = false; }, "Shape.Top set (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);
            if (!success) return;
            // As with centring, the tag is added only after both coordinates were set.
            ComSafeExecutor.Execute(() => { shape.AddMovableAssetsMeta(); }, () => { success = false; }, "AddMovableAssetsMeta (RearrangeShapeRowWise)", PptMode.Unknown, CpModule.PowerPoint);
        }

        /// <summary>
        /// Returns three tagged shapes from the active slide: the one with the greatest Id, the one
        /// whose Top+Height is largest, and the last in top-then-left reading order. Each ordering
        /// re-reads COM properties for every shape.
        /// </summary>
        private static (ShapeData, ShapeData, ShapeData) GetMaxPropsMovableAssets()
        {
            List<ShapeData> shapesData = GetShapeMetaList();
            ShapeData maxRowId = null;
            ShapeData maxBottom = null;
            ShapeData maxRight = null;
            ShapeData diag = null;

            try
            {
                maxRowId = shapesData.OrderByDescending(_ => ComSafeExecutor.Execute(() => _.Meta.Id, () => Guid.Empty, "Meta.Id (GetMaxPropsMovableAssets)", PptMode.Unknown, CpModule.PowerPoint)).FirstOrDefault();
                maxBottom = shapesData.OrderByDescending(_ => ComSafeExecutor.Execute(() => _.Shape.Top + _.Shape.Height, () => 0f, "Shape.Top+Height (GetMaxPropsMovableAssets)", PptMode.Unknown, CpModule.PowerPoint)).FirstOrDefault();
                maxRight = shapesData.OrderByDescending(_ => ComSafeExecutor.Execute(() => _.Shape.Left + _.Shape.Width, () => 0f, "Shape.Left+Width (GetMaxPropsMovableAssets)", PptMode.Unknown, CpModule.PowerPoint)).FirstOrDefault();
                float numOfColumns = maxRight != null
                    ? ComSafeExecutor.Execute(() => maxRight.Shape.Left + maxRight.Shape.Width, () => 0f, "maxRight.Shape.Left+Width (GetMaxPropsMovableAssets)", PptMode.Unknown, CpModule.PowerPoint)
                    : 0f;
                // Multiplying Top by the rightmost right edge R lets Top dominate, because every
                // Left is at most R. With R 800, Top 100 Left 600 gives 80600, and Top 101 Left 20
                // gives 80820, which ranks later.
                diag = shapesData.OrderByDescending(_ => ComSafeExecutor.Execute(() => _.Shape.Top * numOfColumns + _.Shape.Left, () => 0f, "Shape.Top*numOfColumns+Left (GetMaxPropsMovableAssets)", PptMode.Unknown, CpModule.PowerPoint)).FirstOrDefault();
            }
            catch
            { }
            // On an empty list every element is null. Any exception in the orderings is swallowed,
            // leaving the elements not yet assigned null.
            return (max: maxRowId, maxRight: maxBottom, diag: diag);
        }

        /// <summary>
        /// Tagged shapes on the slide shown in the active window, or an empty list when that slide
        /// cannot be read.
        /// </summary>
        private static List<ShapeData> GetShapeMetaList()
        {
            Slide slide = ComSafeExecutor.Execute(
                () => (Slide)Globals.ThisAddIn.Application.ActiveWindow.View.Slide,
                () => null,
                "ActiveWindow.View.Slide (GetShapeMetaList)",
                PptMode.Unknown, CpModule.PowerPoint, maxRetries: 1, delayMs: 200,
                shouldExecute: () => Globals.ThisAddIn != null && Globals.ThisAddIn.Application != null
                    && Globals.ThisAddIn.Application.ActiveWindow != null && Globals.ThisAddIn.Application.ActiveWindow.View != null);
            if (slide == null) return new List<ShapeData>();
            return GetShapeMetaList(slide);
        }

        /// <summary>
        /// Shapes is 1-based. A shape that cannot be read is skipped, and only shapes with a tag
        /// are kept.
        /// </summary>
        private static List<ShapeData> GetShapeMetaList(Slide slide)
        {
            List<ShapeData> shapesData = new List<ShapeData>();
            Shapes shapes = ComSafeExecutor.Execute(() => slide.Shapes, () => null, "Slide.Shapes (GetShapeMetaList)", PptMode.Unknown, CpModule.PowerPoint);
            if (shapes == null) return shapesData;
            int count = ComSafeExecutor.Execute(() => shapes.Count, () => 0, "Shapes.Count (GetShapeMetaList)", PptMode.Unknown, CpModule.PowerPoint);
            for (int i = 1; i <= count; i++)
            {
                Shape shape = ComSafeExecutor.Execute(() => shapes[i], () => (Shape)null, $"Shapes[{i}] (GetShapeMetaList)", PptMode.Unknown, CpModule.PowerPoint);
                if (shape == null) continue;
                ShapeData data = GetShapeData(shape);
                if (data != null) shapesData.Add(data);
            }

            return shapesData;
        }

        /// <summary>
        /// A null list gives an empty result, and untagged shapes are dropped.
        /// </summary>
        private static List<ShapeData> GetShapeMetaList(List<Shape> shapes)
        {
            List<ShapeData> shapesData = new List<ShapeData>();
            if (shapes == null) return shapesData;
            foreach (var shape in shapes)
            {
                ShapeData data = GetShapeData(shape);
                if (data != null) shapesData.Add(data);
            }

            return shapesData;
        }

        /// <summary>
        /// Null when the shape has no tag or the tag read falls back.
        /// </summary>
        private static ShapeData GetShapeData(Shape shape)
        {
            var meta = ComSafeExecutor.Execute(() => shape.GetMovableAssetsMeta(), () => (MovableAssetsMeta)null, "GetMovableAssetsMeta (GetShapeData)", PptMode.Unknown, CpModule.PowerPoint);
            return meta != null ? new ShapeData()
            {
                Shape = shape,
                Meta = meta
            } : null;
        }
    }
}
