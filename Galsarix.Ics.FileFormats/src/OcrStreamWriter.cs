/*
 * Buffers the fields of one line at a time and writes each line in code page 1252, right-padded
 * with '0' to exactly 80 characters.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
	public class OcrStreamWriter : IDisposable
	{
		private const int LINE_LENGTH = 80;

		public OcrStreamWriter(Stream stream)
		{
			_writer = new StreamWriter(stream, Encoding.GetEncoding(1252));
			_sb = new StringBuilder(LINE_LENGTH);
		}

		private readonly StringBuilder _sb;
		private readonly StreamWriter _writer;

		public void Write(string value)
		{
			_sb.Append(value);
		}

		public void Write(DateTime value)
		{
			Write(value.ToString("ddMMyy"));
		}

		public void WriteLine()
		{
			// Short lines are padded and longer ones throw OverflowException, so every line keeps
			// the fixed 80-character width.
			if (_sb.Length > LINE_LENGTH)
				throw new OverflowException("Line length is " + _sb.Length);

			_writer.WriteLine(_sb.ToString().PadRight(LINE_LENGTH, '0'));
			_sb.Length = 0;
		}

		public void WriteLine(string value)
		{
			Write(value);
			WriteLine();
		}

		/// <summary>
		/// Flushes any pending partial line before disposing the StreamWriter, which also closes
		/// the underlying stream.
		/// </summary>
		public void Dispose()
		{
			if (_sb.Length > 0)
				WriteLine();

			try
			{
				_writer.Dispose();
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
