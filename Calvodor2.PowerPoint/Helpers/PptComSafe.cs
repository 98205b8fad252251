/*
 * Wraps single PowerPoint COM reads so a failure yields null, 0 or IntPtr.Zero instead of an
 * exception. GetActivePresentationSafe handles COMException itself: it skips logging for one
 * specific error code and logs every other COM error. The other members pass the read, a fallback
 * and a null-guard condition to ComSafeExecutor.Execute, tagged with an edit or slide show mode
 * and an operation label.
 */
using CalvoDor2.Core.Helpers;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Runtime.InteropServices;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;

namespace Calvodor2.PowerPoint.Helpers
{
    /// <summary>COM-safe wrappers for dangerous PowerPoint COM calls.</summary>
    public static class PptComSafe
    {
        /// <summary>Returns ActivePresentation or null on COM error.</summary>
        public static Presentation GetActivePresentationSafe()
        {
            try
            {
                // A missing add-in or application returns null before any COM call is made.
                if (Globals.ThisAddIn?.Application == null) return null;
                // Only COMException is caught below; exceptions of other types from this read
                // reach the caller.
                return Globals.ThisAddIn.Application.ActivePresentation;
            }
            catch (COMException ex) when (ex.HResult == unchecked((int)0x80048240))
            {
                // no log
                return null;
            }
            catch (COMException ex)
            {
                // Any COM error other than the silenced code is logged under the
                // ActivePresentation label before null is returned.
                LogService.LogError("COM operation failed: ActivePresentation", ex, "ActivePresentation", PptMode.Edit, CpModule.FendeLix);
                return null;
            }
        }

        /// <summary>Returns Presentation.FullName or null on COM error.</summary>
        public static string GetActivePresentationFullNameSafe()
        {
            // Unlike GetActivePresentationSafe, this reads ActivePresentation inside the executor,
            // so the error code silenced there has no separate branch here.
            return ComSafeExecutor.Execute(() => Globals.ThisAddIn.Application.ActivePresentation.FullName,
                () => null, "ActivePresentation.FullName", PptMode.Edit, CpModule.FendeLix,
                condition: () => Globals.ThisAddIn != null && Globals.ThisAddIn.Application != null);
        }

        /// <summary>Returns pres.FullName or null on COM error.</summary>
        public static string GetPresentationFullNameSafe(Presentation presentation, string operationName)
        {
            return ComSafeExecutor.Execute(() => presentation.FullName, () => null, operationName,
                PptMode.Edit, CpModule.FendeLix, condition: () => presentation != null);
        }

        /// <summary>Returns window.Presentation.FullName or null on COM error.</summary>
        public static string GetSlideShowPresentationFullNameSafe(SlideShowWindow window, string operationName)
        {
            return ComSafeExecutor.Execute(() => window.Presentation.FullName, () => null, operationName,
                PptMode.Slideshow, CpModule.FendeLix, condition: () => window != null);
        }

        /// <summary>Returns (IntPtr)window.HWND or IntPtr.Zero on COM error.</summary>
        public static IntPtr GetSlideShowWindowHandleSafe(SlideShowWindow window, string operationName)
        {
            // HWND comes back as an int, so the fallback 0 becomes IntPtr.Zero.
            return new IntPtr(ComSafeExecutor.Execute(() => window.HWND, () => 0, operationName,
                PptMode.Slideshow, CpModule.FendeLix, condition: () => window != null));
        }

        /// <summary>Returns Application.Presentations or null on COM error.</summary>
        public static Presentations GetPresentationsSafe(Application application)
        {
            return ComSafeExecutor.Execute(() => application.Presentations, () => null,
                "Application.Presentations", PptMode.Edit, CpModule.FendeLix,
                condition: () => application != null);
        }

        /// <summary>Returns Presentations.Count or 0 on COM error.</summary>
        public static int GetPresentationsCountSafe(Presentations presentations)
        {
            return ComSafeExecutor.Execute(() => presentations.Count, () => 0, "Presentations.Count",
                PptMode.Edit, CpModule.FendeLix, condition: () => presentations != null);
        }

        /// <summary>Returns presentations[index] or null on COM error.</summary>
        public static Presentation GetPresentationByIndexSafe(Presentations presentations, int index)
        {
            // The guard accepts only 1-based indexes up to the current count, read through
            // GetPresentationsCountSafe. With 3 presentations, index 0 or 4 fails it, and a count
            // read that fails gives 0, which makes the guard false for every index.
            return ComSafeExecutor.Execute(() => presentations[index], () => null,
                $"Presentations[{index}]", PptMode.Edit, CpModule.FendeLix,
                condition: () => presentations != null && index >= 1 && index <= GetPresentationsCountSafe(presentations));
        }
    }
}
