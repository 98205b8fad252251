/*
 * Puts ink strokes onto a PowerPoint slide, either as native ink shapes pasted from the clipboard
 * or as one PNG picture, and tags the result with a session id and a strokes id. Saved InkJson
 * models are decoded back into strokes and go through the same two paths. In the clipboard path,
 * strokes are copied through a throwaway InkCanvas, the clipboard is checked for ink, and the
 * pasted shape is moved to the strokes' bounds, with retries on failure. The code uses WPF
 * controls and the clipboard, so it needs an STA thread.
 */
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.PptTags;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace NextOverlays.Annotations.Elements.Shapes.PptConvert
{
    public static class PptInkEx
    {
        public static void AddToSlide(this StrokeCollection strokes, Slide slide, string sessionId, string strokesId)
        {
            // A null or empty collection adds nothing to the slide and leaves no tag.
            if (strokes != null && strokes.Count > 0)
            {
                var ids = new List<string>();
                // Highlighter strokes are split off because each one is pasted and adjusted on its
                // own. All pen strokes share a single pasted shape.
                var highlighterStrokes = strokes.Where(a => a.DrawingAttributes.IsHighlighter);
                var penStrokes = strokes.Where(a => !a.DrawingAttributes.IsHighlighter);

                if (penStrokes is not null && penStrokes.Count() > 0)
                {
                    var shape = AddPenStrokesToSlide(new StrokeCollection(penStrokes), slide);
                    // Each new shape gets a fresh Guid name so that Shapes.Range can find it again
                    // by name below.
                    shape.Name = Guid.NewGuid().ToString();
                    ids.Add(shape.Name);
                }

                if (highlighterStrokes is not null)
                {
                    foreach (var item in highlighterStrokes)
                    {
                        var shape = AddHighlighterStrokeToSlide(item, slide);
                        shape.Name = Guid.NewGuid().ToString();
                        ids.Add(shape.Name);
                    }
                }

                // With one shape there is nothing to group, so that shape is tagged directly.
                if (ids.Count == 1)
                {
                    foreach (Shape item in slide.Shapes.Range(ids[0]))
                    {
                        item.AddAnnotationsTag(sessionId, strokesId);
                    }
                }
                else if (ids.Count > 1)
                {
                    // Two or more shapes are grouped first, and only the group gets the tag, so
                    // the whole set is tagged once under one strokes id.
                    slide.Shapes.Range(ids.ToArray()).Group().AddAnnotationsTag(sessionId, strokesId);
                }
            }
        }

        /// <summary>
        /// Copies the strokes to the clipboard as ink and pastes them onto the slide. The clipboard
        /// and COM calls are tried up to 10 times, 20 ms apart, also when the clipboard holds no
        /// ink, and the last exception is rethrown if every try fails.
        /// </summary>
        private static ShapeRange AddPenStrokesToSlide(StrokeCollection strokes, Slide slide)
        {
            Exception ex = null;
            // Pasted once: a retry after a failed call on the pasted shape works on that shape.
            ShapeRange shape = null;
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    if (strokes != null && strokes.Count > 0)
                    {
                        // The bounds are read before the paste because the pasted shape's own size
                        // is replaced with these values.
                        var b = strokes.GetBounds();
                        CopyStrokes(strokes);
                        // The data is pasted only if ink actually reached the clipboard, so a
                        // paste never picks up another program's data.
                        if (Clipboard.GetDataObject().GetDataPresent(StrokeCollection.InkSerializedFormat))
                        {
                            shape ??= slide.Shapes.Paste();
                            shape.Left = (float)b.Left;
                            shape.Top = (float)b.Top;
                            shape.Width = (float)b.Width;
                            shape.Height = (float)b.Height;
                            return shape;
                        }
                        // Another program may have taken the clipboard; the next try copies again.
                        throw new InvalidOperationException("The clipboard holds no ink to paste.");
                    }

                    return null;
                }
                catch (Exception e)
                {
                    ex = e;
                    Thread.Sleep(20);
                }
            }
            if (ex != null)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Works like AddPenStrokesToSlide for a single highlighter stroke, then adjusts the pasted
        /// shape using the stroke's pen height.
        /// </summary>
        private static ShapeRange AddHighlighterStrokeToSlide(Stroke stroke, Slide slide)
        {
            Exception ex = null;
            // Pasted once: a retry after a failed call on the pasted shape works on that shape.
            ShapeRange shape = null;
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    if (stroke is not null)
                    {
                        var b = stroke.GetBounds();
                        CopyStroke(stroke);
                        if (Clipboard.GetDataObject().GetDataPresent(StrokeCollection.InkSerializedFormat))
                        {
                            // These offsets scale with the pen height h. For example, with h = 20
                            // the line weight is 10 and the width trim is 4. The shape then moves
                            // about 3.33 right and 10 down, its height is scaled by 1.33 from the
                            // top-left corner, and its width shrinks by 4.
                            var h = stroke.DrawingAttributes.Height;
                            var lineWeight = (float)(h / 2.0);
                            var widthTrim = (float)(h / 5.0);

                            shape ??= slide.Shapes.Paste();
                            shape.Left = (float)b.Left + (float)(widthTrim / 1.2);
                            shape.Top = (float)b.Top;
                            shape.Line.Weight = lineWeight;
                            shape.Top = shape.Top + lineWeight;
                            shape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoTrue;
                            shape.ScaleHeight(1.33f, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoScaleFrom.msoScaleFromTopLeft);
                            shape.Width = shape.Width - widthTrim;
                            return shape;
                        }
                        // Another program may have taken the clipboard; the next try copies again.
                        throw new InvalidOperationException("The clipboard holds no ink to paste.");
                    }

                    return null;
                }
                catch (Exception e)
                {
                    ex = e;
                    Thread.Sleep(20);
                }
            }

            if (ex != null)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Renders the strokes to a PNG in tempFolderPath and inserts it as a single picture, so
        /// the slide holds an image rather than editable ink.
        /// </summary>
        public static void AddToSlide(this StrokeCollection strokes, Slide slide, string tempFolderPath, string sessionId, string strokesId)
        {
            if (strokes != null && strokes.Count > 0)
            {
                var b = strokes.GetBounds();
                var filePath = SaveStrokesToFile(strokes, tempFolderPath);
                // The picture is embedded rather than linked: LinkToFile is false and
                // SaveWithDocument is true. It is placed at the strokes' bounds, with no
                // compression.
                var picture = slide.Shapes.AddPicture2(filePath,
                    Microsoft.Office.Core.MsoTriState.msoFalse,
                    Microsoft.Office.Core.MsoTriState.msoTrue,
                    (float)b.Left,
                    (float)b.Top,
                    (float)b.Width,
                    (float)b.Height,
                    Microsoft.Office.Core.MsoPictureCompress.msoPictureCompressFalse);
                // The position and size are set again after insertion so the picture matches the
                // strokes' bounds exactly.
                picture.Left = (float)b.Left;
                picture.Top = (float)b.Top;
                picture.Width = (float)b.Width;
                picture.Height = (float)b.Height;
                picture.AddAnnotationsTag(sessionId, strokesId);
            }
        }

        public static void AddToSlide(this InkJson model, Slide slide, string sessionId)
        {
            // A null model or an empty ISF string adds nothing to the slide.
            if (model != null && !string.IsNullOrEmpty(model.ISF))
            {
                StrokeCollection strokes = null;
                using (var ms = new MemoryStream(Convert.FromBase64String(model.ISF)))
                {
                    strokes = new StrokeCollection(ms);
                }

                // The model's Id becomes the strokes id in the tag, which links the slide shape
                // back to the saved model.
                AddToSlide(strokes, slide, sessionId, model.Id);
            }
        }

        public static void AddToSlide(this InkJson model, Slide slide, string tempFolderPath, string sessionId)
        {
            if (model != null && !string.IsNullOrEmpty(model.ISF))
            {
                StrokeCollection strokes = null;
                using (var ms = new MemoryStream(Convert.FromBase64String(model.ISF)))
                {
                    strokes = new StrokeCollection(ms);
                }

                AddToSlide(strokes, slide, tempFolderPath, sessionId, model.Id);
            }
        }

        /// <summary>
        /// Copies the stroke through a new InkCanvas: selecting everything and calling
        /// CopySelection puts the ink on the clipboard in InkSerializedFormat.
        /// </summary>
        private static void CopyStroke(Stroke stroke)
        {
            var cv = new InkCanvas()
            {
                Strokes = new StrokeCollection(new Stroke[] { stroke }),
            };
            cv.Select(cv.Strokes);
            cv.CopySelection();
        }

        private static void CopyStrokes(StrokeCollection strokes)
        {
            // The caller's collection is assigned to the canvas directly, and the whole of it is
            // selected and copied.
            var cv = new InkCanvas()
            {
                Strokes = strokes
            };
            cv.Select(cv.Strokes);
            cv.CopySelection();
        }

        private static string SaveStrokesToFile(StrokeCollection strokes, string tempFolderPath)
        {
            var cv = new InkCanvas()
            {
                Strokes = strokes,
            };
            // The canvas is not part of any visual tree, so the bitmap size comes from the bounds
            // of what it draws. The width and height are cut down to whole pixels.
            var bounds = VisualTreeHelper.GetDescendantBounds(cv);
            var dpi = 96d;
            // At 96 dpi, one pixel equals one WPF device-independent unit, so the image matches
            // the strokes' size in WPF units.
            var renderBitmap = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, dpi, dpi, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                var brush = new VisualBrush(cv);
                // The canvas is drawn through a VisualBrush into a rectangle at the origin that is
                // the size of the bounds.
                context.DrawRectangle(brush, null, new Rect(new Point(), bounds.Size));
            }
            renderBitmap.Render(drawingVisual);
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            // A Guid file name keeps each render from overwriting an earlier file in the same
            // folder.
            var filePath = Path.Combine(tempFolderPath, Guid.NewGuid().ToString()) + ".png";
            using (var ms = new MemoryStream())
            {
                pngEncoder.Save(ms);
                File.WriteAllBytes(filePath, ms.ToArray());
            }
            return filePath;
        }
    }
}
