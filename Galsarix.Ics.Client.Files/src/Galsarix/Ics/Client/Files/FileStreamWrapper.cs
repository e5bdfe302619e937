/*
 * A FileStream that mirrors the base constructors, adds the file name to its string form and
 * offers a shared-read open helper. FileInvoiceReader opens every input file through OpenRead and
 * reports streams by this type.
 */
using Microsoft.Win32.SafeHandles;
using System.IO;

namespace Galsarix.Ics.Client.Files
{
	public class FileStreamWrapper : FileStream
	{
		public FileStreamWrapper(string path, FileMode mode) : base(path, mode)
		{
		}

		public FileStreamWrapper(string path, FileMode mode, FileAccess access) : base(path, mode, access)
		{
		}

		public FileStreamWrapper(string path, FileMode mode, FileAccess access, FileShare share) : base(path, mode, access, share)
		{
		}

		public FileStreamWrapper(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) : base(path, mode, access, share, bufferSize)
		{
		}

		public FileStreamWrapper(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options) : base(path, mode, access, share, bufferSize, options)
		{
		}

		public FileStreamWrapper(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync) : base(path, mode, access, share, bufferSize, useAsync)
		{
		}

		public FileStreamWrapper(SafeFileHandle handle, FileAccess access) : base(handle, access)
		{
		}

		public FileStreamWrapper(SafeFileHandle handle, FileAccess access, int bufferSize) : base(handle, access, bufferSize)
		{
		}

		public FileStreamWrapper(SafeFileHandle handle, FileAccess access, int bufferSize, bool isAsync) : base(handle, access, bufferSize, isAsync)
		{
		}

		/// <summary>
		/// Adding Name makes the stream's file visible in logs and messages where the stream is
		/// printed.
		/// </summary>
		public override string ToString()
		{
			return base.ToString() + " " + Name;
		}

		/// <summary>
		/// Opens an existing file read-only. FileShare.Read lets other readers open it too, but
		/// blocks writers while it is open. FileMode.Open throws if the file is missing.
		/// </summary>
		public static FileStreamWrapper OpenRead(string path)
		{
			return new FileStreamWrapper(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
	}
}
