/*
 * Temporarily switches the current thread's culture and UI culture, remembering the previous pair
 * at construction and restoring it in Dispose, so it fits a using block.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

namespace Galsarix.Ics.FileFormats
{
    public class ThreadCultureOverride : IDisposable
    {
        private readonly CultureInfo _originalCulture;
        private readonly CultureInfo _originalUiCulture;

        public ThreadCultureOverride([MaybeNull] CultureInfo culture)
            : this(culture, culture) { }

        /// <summary>
        /// The old cultures are captured before any change. Dispose acts on whichever thread calls
        /// it, so it must run on this same thread to restore them.
        /// </summary>
        public ThreadCultureOverride([MaybeNull] CultureInfo culture, [MaybeNull] CultureInfo uiCulture)
        {
            _originalCulture = Thread.CurrentThread.CurrentCulture;
            _originalUiCulture = Thread.CurrentThread.CurrentUICulture;

            SetCultures(culture, uiCulture);
        }

        private static void SetCultures(CultureInfo culture, CultureInfo uiCulture)
        {
            // A null argument leaves that culture as it was.
            if (culture != null)
                Thread.CurrentThread.CurrentCulture = culture;
            if (uiCulture != null)
                Thread.CurrentThread.CurrentUICulture = uiCulture;
        }

        public void Dispose()
        {
            SetCultures(_originalCulture, _originalUiCulture);
        }
    }
}
