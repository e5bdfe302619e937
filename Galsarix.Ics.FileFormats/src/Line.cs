/*
 * Holds one line of input text with its line number; the number is fixed at construction, while
 * the text can be replaced through the virtual Text property, which ToString and Length both read.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    public class Line
    {
        private string _line;

        public int Number { get; }

        public Line(int number, string line)
        {
            Number = number;
            _line = line ?? throw new ArgumentNullException(nameof(line));
        }

        public virtual string Text
        {
            get { return _line; }
            set { _line = value; }
        }

        public override string ToString() => _line;

        public int Length => _line.Length;
    }
}
