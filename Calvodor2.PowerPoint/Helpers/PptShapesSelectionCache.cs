/*
 * Remembers where a set of shapes sat so a later call can report which of them moved. SaveShapes
 * records each shape's Id with its Left and Top in one static list shared by the whole process.
 * GetLocationChangedShapes compares the current positions against that list and then empties it,
 * so the two calls must come in that order, and a second comparison finds nothing. Both first drop
 * deleted shapes from the caller's list, and any shape whose Id, Left or Top cannot be read is
 * skipped.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;

namespace Calvodor2.PowerPoint.Helpers
{
    public class PptShapesSelectionCache
    {
        private class ShapeLocation
        {
            public int Id { get; set; }
            public PointF Location { get; set; }
        }

        /// <summary>
        /// Single shared store; each SaveShapes call replaces its contents and each
        /// GetLocationChangedShapes call empties it.
        /// </summary>
        private static List<ShapeLocation> _shapeLocations = new List<ShapeLocation>();

        public static void SaveShapes(ref List<Shape> shapes)
        {
            // clear the last one
            _shapeLocations.Clear();

            if (shapes == null)
                return;

            // The caller's list is changed in place, so deleted shapes disappear from it too.
            RemoveInvalidShapes(ref shapes);

            foreach (Shape shape in shapes)
            {
                // The fallback lambdas set success to false, so when the executor falls back on
                // any of the three reads, only this shape is dropped.
                bool success = true;
                int shapeId = ComSafeExecutor.Execute(() => shape.Id, () => { success = false; return 0; }, "Shape.Id", PptMode.Edit, CpModule.Editor);
                if (!success) continue;
                float left = ComSafeExecutor.Execute(() => shape.Left, () => { success = false; return 0f; }, "Shape.Left", PptMode.Edit, CpModule.Editor);
                if (!success) continue;
                float top = ComSafeExecutor.Execute(() => shape.Top, () => { success = false; return 0f; }, "Shape.Top", PptMode.Edit, CpModule.Editor);
                if (!success) continue;
                _shapeLocations.Add(new ShapeLocation { Id = shapeId, Location = new PointF(left, top) });
            }
        }

        public static List<int> GetLocationChangedShapes(ref List<Shape> shapes)
        {
            List<int> result = new List<int>();

            if (shapes == null)
                return result;

            RemoveInvalidShapes(ref shapes);

            foreach (Shape shape in shapes)
            {
                bool success = true;
                int shapeId = ComSafeExecutor.Execute(() => shape.Id, () => { success = false; return 0; }, "Shape.Id", PptMode.Edit, CpModule.Editor);
                if (!success) continue;

                // Shapes that were not present at save time are ignored; with duplicate Ids, the
                // first saved entry is used.
                ShapeLocation shapeLocation = _shapeLocations.FirstOrDefault(c => c.Id == shapeId);
                if (shapeLocation == null)
                    continue;

                float left = ComSafeExecutor.Execute(() => shape.Left, () => { success = false; return 0f; }, "Shape.Left", PptMode.Edit, CpModule.Editor);
                if (!success) continue;
                float top = ComSafeExecutor.Execute(() => shape.Top, () => { success = false; return 0f; }, "Shape.Top", PptMode.Edit, CpModule.Editor);
                if (!success) continue;

                // check whether their locations are same
                if (new PointF(left, top) != shapeLocation.Location)
                {
                    // Positions are compared exactly, so a shape saved at (100, 50) and now at
                    // (100, 60) is reported by its Id, and any difference at all in Left or Top
                    // counts as a move.
                    result.Add(shapeId);
                }
            }

            // clear
            _shapeLocations.Clear();

            return result;
        }

        private static void RemoveInvalidShapes(ref List<Shape> shapes)
        {
            // Walking from the end keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int idx = shapes.Count - 1; idx >= 0; --idx)
            {
                bool shapeIsValid = true;
                Shape currentShape = shapes[idx];
                try
                {
                    _ = currentShape.Id; // Test whether the shape is valid
                }
                catch (COMException ex) when (ex.HResult == unchecked((int)0x80048010))
                {
                    // expected when shape deleted, no log
                    shapeIsValid = false;
                }
                catch (System.ArgumentException)
                {
                    // shape was deleted, no log needed
                    shapeIsValid = false;
                }
                catch (COMException)
                {
                    // unexpected COM error: use executor (will log)
                    ComSafeExecutor.Execute(() => currentShape.Id,
                        () => { shapeIsValid = false; return 0; }, "Shape.Id (RemoveInvalidShapes)",
                        PptMode.Edit, CpModule.Editor);
                }

                // After an unexpected COM error, a shape stays in the list only if the executor's
                // second read of its Id succeeds.
                if (!shapeIsValid)
                {
                    shapes.RemoveAt(idx);
                }
            }
        }
    }
}
