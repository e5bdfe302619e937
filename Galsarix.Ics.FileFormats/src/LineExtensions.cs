/*
 * Lets a Line be used like its text: Sub takes a substring of ToString through the string Sub
 * extension, and the emptiness checks test the Text property.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats
{
    public static class LineExtensions
    {
        public static string Sub(this Line line, int index, int? length = null) => line.ToString().Sub(index, length);

        public static bool IsNullOrEmpty(this Line line) => line.Text.IsNullOrEmpty();

        public static bool IsNotNullOrEmpty(this Line line) => line.Text.IsNotNullOrEmpty();

        public static bool IsNullOrWhiteSpace(this Line line) => line.Text.IsNullOrWhiteSpace();
    }
}
