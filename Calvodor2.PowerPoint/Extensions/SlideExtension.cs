/*
 * Extension methods that read and change PowerPoint slides: marking empty text placeholders,
 * inserting pictures, finding the activity button or first placeholder, collecting the slide's
 * text and storing or reading whiteboard and AI-quiz markers in slide tags. Nearly every COM
 * access is wrapped in ComSafeExecutor.Execute, with a second lambda giving false, null, an empty
 * string or a no-op for the case where the access does not complete. Nested wrappers guard
 * individual property reads inside a loop, so one shape that fails is treated as not matching and
 * the loop goes on to the next shape. All calls share the same settings: slideshow mode,
 * application module, safety level 1, a 200 ms lock timeout and a precondition that the slide or
 * shape is not null. JSON serialization and deserialization for quiz metadata run outside the
 * wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using NextOverlays;
using Calvodor2.Logging.Model;
using Newtonsoft.Json;


namespace Calvodor2.PowerPoint.Extensions
{
    /// <summary>
    /// Every method takes the slide as the extension target; tag-based markers written here are
    /// later tested by the Is methods, so the tag names from Constants must stay the same between
    /// writing and reading.
    /// </summary>
    public static class SlideExtension
    {
        /// <summary>
        /// Toggles a marker text in empty text placeholders: with protect true, each placeholder
        /// holding an autoshape that has no text receives "PROTECTED"; with protect false, only
        /// text equal to exactly "PROTECTED" is removed, so text a user has typed into a
        /// placeholder is left alone in both directions.
        /// </summary>
        public static void ProtectPlaceHolder(this Slide slide, bool protect)
        {
            ComSafeExecutor.Execute(() =>
            {
                foreach (Shape shape in slide.Shapes)
                {
                    // Each property read is wrapped separately so that a shape whose Type cannot
                    // be read yields false and is skipped, instead of aborting the outer loop over
                    // the remaining shapes.
                    if (ComSafeExecutor.Execute(
                            () => shape.Type == MsoShapeType.msoPlaceholder,
                            () => false,
                            "Shape.Type (ProtectPlaceHolder)",
                            PptMode.Slideshow,
                            CpModule.Application,
                            safetyLevel: 1,
                            lockTimeoutMs: 200,
                            preCondition: () => shape != null))
                    {
                        // Only placeholders whose contained type is an autoshape are touched;
                        // placeholders holding pictures, tables or other content never get the
                        // marker text.
                        if (ComSafeExecutor.Execute(
                                () => shape.PlaceholderFormat.ContainedType == MsoShapeType.msoAutoShape,
                                () => false,
                                "PlaceholderFormat.ContainedType (ProtectPlaceHolder)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null))
                        {
                            if (protect)
                            {
                                // Writes the marker only when the placeholder has no text, so
                                // calling ProtectPlaceHolder(true) twice leaves the text unchanged
                                // the second time.
                                if (ComSafeExecutor.Execute(
                                        () => shape.TextFrame2.HasText == MsoTriState.msoFalse,
                                        () => false,
                                        "TextFrame2.HasText (ProtectPlaceHolder)",
                                        PptMode.Slideshow,
                                        CpModule.Application,
                                        safetyLevel: 1,
                                        lockTimeoutMs: 200,
                                        preCondition: () => shape != null))
                                {
                                    ComSafeExecutor.Execute(
                                        () => shape.TextFrame2.TextRange.Text = "PROTECTED",
                                        () => { },
                                        "TextFrame2.TextRange.Text set (ProtectPlaceHolder)",
                                        PptMode.Slideshow,
                                        CpModule.Application,
                                        safetyLevel: 1,
                                        lockTimeoutMs: 200,
                                        preCondition: () => shape != null);
                                }
                            }
                            else if (ComSafeExecutor.Execute(
                                         () => shape.TextFrame2.TextRange.Text == "PROTECTED",
                                         () => false,
                                         "TextFrame2.TextRange.Text get (ProtectPlaceHolder)",
                                         PptMode.Slideshow,
                                         CpModule.Application,
                                         safetyLevel: 1,
                                         lockTimeoutMs: 200,
                                         preCondition: () => shape != null))
                            {
                                // Deleting all text is done only after the exact-match check, so a
                                // placeholder whose text is "PROTECTED " with a trailing space, or
                                // any other text, is kept.
                                ComSafeExecutor.Execute(
                                    () => shape.TextFrame2.DeleteText(),
                                    () => { },
                                    "TextFrame2.DeleteText (ProtectPlaceHolder)",
                                    PptMode.Slideshow,
                                    CpModule.Application,
                                    safetyLevel: 1,
                                    lockTimeoutMs: 200,
                                    preCondition: () => shape != null);
                            }
                        }
                    }
                }
            },
            () => { },
            "ProtectPlaceHolder",
            PptMode.Slideshow,
            CpModule.Application,
            safetyLevel: 1,
            lockTimeoutMs: 200,
            preCondition: () => slide != null);
        }

        /// <summary>
        /// Adds the picture at the given position and returns the new shape, or the wrapper's null
        /// result when the insertion does not complete, so callers must check for null.
        /// </summary>
        public static Shape InsertShape(this Slide slide, string imagePath, float left, float top, float width = -1, float height = -1)
        {
            return ComSafeExecutor.Execute(
                () =>
                {
                    // Passing -1 for width and height makes PowerPoint use the image's own size;
                    // the two MsoTriState.msoTrue arguments link the picture to the file and also
                    // save a copy with the document.
                    var shape = slide.Shapes.AddPicture(imagePath, MsoTriState.msoTrue, MsoTriState.msoTrue, left, top, -1, -1);
                    // The picture is moved above all other shapes, its aspect ratio is locked so
                    // later resizing keeps proportions, and its outline is hidden.
                    shape.ZOrder(MsoZOrderCmd.msoBringToFront);
                    shape.LockAspectRatio = MsoTriState.msoTrue;
                    shape.Line.Visible = MsoTriState.msoFalse;
                    return shape;
                },
                () => null,
                "InsertShape (SlideExtension)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => slide != null);
        }

        public static Shape GetActivityButton(this Slide s)
        {
            // Returns null before entering the wrapper, so a null slide never reaches
            // ComSafeExecutor for this lookup.
            if (s == null) return null;
            
            return ComSafeExecutor.Execute(
                () =>
                {
                    Shape shp = null;
                    // Returns the first shape, in the slide's shape order, named either
                    // "btnFendelixActivityCp2" or "btnFendelixActivity"; the two names have no
                    // priority over each other, so whichever appears first in that order wins.
                    foreach (Shape shape in s.Shapes)
                    {
                        if (shape.Name == "btnFendelixActivityCp2")
                        {
                            shp = shape;
                            break;
                        }
                        if (shape.Name == "btnFendelixActivity")
                        {
                            shp = shape;
                            break;
                        }
                    }
                    return shp;
                },
                () => null,
                "GetActivityButton (SlideExtension)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => s != null);
        }

        public static Shape GetImagePlaceHolderShape(this Slide slide)
        {
            return ComSafeExecutor.Execute(
                () =>
                {
                    // Returns the first shape of placeholder type of any kind; the placeholder's
                    // content is not checked, so despite the method name it can return a
                    // placeholder that holds no image.
                    foreach (Shape shape in slide.Shapes)
                    {
                        if (ComSafeExecutor.Execute(
                                () => shape.Type == MsoShapeType.msoPlaceholder,
                                () => false,
                                "Shape.Type (GetImagePlaceHolderShape)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null))
                        {
                            return shape;
                        }
                    }
                    return null;
                },
                () => null,
                "GetImagePlaceHolderShape (SlideExtension)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => slide != null);
        }

        /// <summary>
        /// Gathers the slide's text into one string, or null when no shape contributed an entry.
        /// Tables add one entry per row with cells joined by commas; other shapes add their text
        /// frame's text. Example: a 2x2 table with A, B / C, D and a text box "Hi" gives
        /// "A,B\n\nC,D\n\nHi".
        /// </summary>
        public static string GetSlideText(this Slide s)
        {
            return ComSafeExecutor.Execute(
                () =>
                {
                    var output = new List<string>();
                    foreach (Shape shape in s.Shapes)
                    {
                        if (ComSafeExecutor.Execute(
                                () => shape.HasTable == MsoTriState.msoTrue,
                                () => false,
                                "Shape.HasTable (GetSlideText)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null))
                        {
                            // if shape is table
                            var rowCount = ComSafeExecutor.Execute(
                                () => shape.Table.Rows.Count,
                                () => 0,
                                "Table.Rows.Count (GetSlideText)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null);
                            
                            var colCount = ComSafeExecutor.Execute(
                                () => shape.Table.Columns.Count,
                                () => 0,
                                "Table.Columns.Count (GetSlideText)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null);
                            
                            // Table rows and columns in PowerPoint are 1-based, so both loops run
                            // from 1 to the count inclusive; a count read that does not complete
                            // yields 0 and skips the table.
                            for (var i = 1; i <= rowCount; i++)
                            {
                                var tableRowString = "";
                                for (var j = 1; j <= colCount; j++)
                                {
                                    string cellText = ComSafeExecutor.Execute(
                                        () => shape.Table.Cell(i, j).Shape.TextFrame.TextRange.Text,
                                        () => string.Empty,
                                        $"Table.Cell({i},{j}).Text (GetSlideText)",
                                        PptMode.Slideshow,
                                        CpModule.Application,
                                        safetyLevel: 1,
                                        lockTimeoutMs: 200,
                                        preCondition: () => shape != null);

                                    // A trailing comma is added after every cell and TrimEnd
                                    // removes all trailing commas, so a row "A", "", "" becomes
                                    // "A" and a row of all-empty cells becomes an empty entry.
                                    tableRowString += $"{cellText},";
                                }
                                output.Add(tableRowString.TrimEnd(','));
                            }
                        }
                        else
                        {
                            // Both flags are read independently before the test; a shape with no
                            // text frame makes the HasText read fall back to false, so it adds
                            // nothing.
                            var hasTextFrame = ComSafeExecutor.Execute(
                                () => shape.HasTextFrame == MsoTriState.msoTrue,
                                () => false,
                                "Shape.HasTextFrame (GetSlideText)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null);

                            var hasText = ComSafeExecutor.Execute(
                                () => shape.TextFrame.HasText == MsoTriState.msoTrue,
                                () => false,
                                "TextFrame.HasText (GetSlideText)",
                                PptMode.Slideshow,
                                CpModule.Application,
                                safetyLevel: 1,
                                lockTimeoutMs: 200,
                                preCondition: () => shape != null);

                            if (hasTextFrame && hasText)
                            {
                                var textRange = ComSafeExecutor.Execute(
                                    () => shape.TextFrame.TextRange.Text,
                                    () => string.Empty,
                                    "TextFrame.TextRange.Text (GetSlideText)",
                                    PptMode.Slideshow,
                                    CpModule.Application,
                                    safetyLevel: 1,
                                    lockTimeoutMs: 200,
                                    preCondition: () => shape != null);

                                output.Add(textRange);
                            }
                        }
                    }
                    
                    // Empty entries are filtered out only at join time, so when every entry was
                    // empty the result is an empty string rather than null.
                    if (output.Count > 0)
                    {
                        return string.Join("\n\n", output.Where(t => !string.IsNullOrEmpty(t)));
                    }
                    return null;
                },
                () => null,
                "GetSlideText (SlideExtension)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => s != null);
        }

        public static bool IsWhiteboardSlide(this Slide slide)
        {
            // Reads the whiteboard tag and treats a missing or empty value, or the wrapper's null
            // result, as not a whiteboard slide.
            return !string.IsNullOrEmpty(ComSafeExecutor.Execute(
                    () => slide.Tags[Constants.WhiteboardTagName],
                    () => null,
                    "Tags get (IsWhiteboardSlide)",
                    PptMode.Slideshow,
                    CpModule.Application,
                    safetyLevel: 1,
                    lockTimeoutMs: 200,
                    preCondition: () => slide != null));
        }

        public static void AddWhitebaordTagMetadata(this Slide slide)
        {
            // Stores the tag name as its own value, which gives IsWhiteboardSlide a non-empty
            // value to detect as long as that constant is non-empty.
            ComSafeExecutor.Execute(
                () => slide.Tags.Add(Constants.WhiteboardTagName, Constants.WhiteboardTagName),
                () => { },
                "Tags.Add (AddWhitebaordTagMetadata)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => slide != null);
        }

        public static void AddAiQuizSlideMetadata(this Slide slide, InsertAiQuizSlideInfo quizResponse)
        {
            // Serialization happens before and outside the wrapper, so an exception from
            // JsonConvert reaches the caller and no tag is written.
            var quizResponseString = JsonConvert.SerializeObject(quizResponse);
            ComSafeExecutor.Execute(
                () => slide.Tags.Add(Constants.AiQuizSlide, quizResponseString),
                () => { },
                "Tags.Add (AddAiQuizSlideMetadata)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => slide != null);
        }

        public static InsertAiQuizSlideInfo GetAiQuizSlideMetadata(this Slide slide)
        {
            // Reads back the JSON written by AddAiQuizSlideMetadata; a missing tag or the
            // wrapper's null result gives null, while deserializing malformed JSON happens outside
            // the wrapper and throws to the caller.
            var response = ComSafeExecutor.Execute(
                () => slide.Tags[Constants.AiQuizSlide],
                () => null,
                "Tags get (GetAiQuizSlideMetadata)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => slide != null);
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<InsertAiQuizSlideInfo>(response);
            }
            else
            {
                return null;
            }
        }

        public static bool IsAiQuizSlide(this Slide slide)
        {
            // Tests only that the quiz tag has a value; it does not check that the value
            // deserializes, so a slide with unreadable quiz JSON still counts as a quiz slide.
            return !string.IsNullOrEmpty(ComSafeExecutor.Execute(
                () => slide.Tags[Constants.AiQuizSlide],
                () => null,
                "Tags get (IsAiQuizSlide)",
                PptMode.Slideshow,
                CpModule.Application,
                safetyLevel: 1,
                lockTimeoutMs: 200,
                preCondition: () => slide != null));
        }
    }
}
