/*
 * Loads invoice vouchers from files in a folder and finds the printed documents and attachments
 * that go with them. CreateFileReader builds a reader by type name through the Unity container and
 * copies JSON-encoded settings onto its public properties. FetchInvoiceRanges lists the matching
 * files oldest first and can expand zip archives in their place. It feeds the file streams to that
 * reader, then filters the vouchers and sorts them by number. GetPrintedDocuments runs over such
 * vouchers and expands a path format for each one into an HTTP address or a file system search. It
 * yields copies that carry the document found and its sibling attachment files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using HttpClientUtilities = Galsarix.Ics.Library.HttpClientUtilities;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.FileFormats.Attachment;
using Newtonsoft.Json;
using Unity;
using Unity.Resolution;

namespace Galsarix.Ics.Client.Files;

public static class FileInvoiceReader
{
	/// <summary>
	/// Builds a reader from a type name and hands it the Encoding for the given code page, or code
	/// page 850 when none is given. Settings are applied after construction, so the reader's
	/// constructor never sees them.
	/// </summary>
	public static IInvoiceFileReader CreateFileReader(IUnityContainer container, string implementation, int? codepage = null, Property[] settings = null, params ResolverOverride[] readerParameterOverrides)
	{
		if (container == null)
		{
			throw new ArgumentNullException("container");
		}
		if (implementation == null)
		{
			throw new ArgumentNullException("implementation");
		}
		// The argument checks sit outside this try, so a null argument surfaces unwrapped. Every
		// failure inside it is wrapped once more with the implementation name.
		try
		{
			// throwOnError makes an unknown name fail here instead of returning null; types
			// outside the calling assembly and the core library need an assembly-qualified name.
			Type type = Type.GetType(implementation, throwOnError: true);
			if (type.GetFileFormatType() == FileFormatType.NotSpecified)
			{
				throw new Exception(type.Name + " does not have FileFormatType specified");
			}
			// The Encoding override comes first and the caller's overrides are appended, so Unity
			// sees both when it builds any constructor parameter of type Encoding.
			List<ResolverOverride> overrides = new List<ResolverOverride>
			{
				new DependencyOverride(typeof(Encoding), Encoding.GetEncoding(codepage ?? 850))
			};
			overrides.AddRange(readerParameterOverrides);
			if (!(container.Resolve(type, overrides.ToArray()) is IInvoiceFileReader invoiceFileReader))
			{
				throw new Exception(type.FullName + " does not implement IInvoiceFileReader");
			}
			if (settings != null)
			{
				PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
				foreach (PropertyInfo property in properties)
				{
					// Settings match properties by exact, case-sensitive name; a public property
					// with no matching setting keeps the value the container gave it.
					Property setting = settings.FirstOrDefault((Property p) => p.Name == property.Name);
					if (setting != null)
					{
						object value;
						try
						{
							// JsonValue holds JSON text for the property's type, e.g. "true" for a
							// bool or "\"abc\"" for a string.
							value = JsonConvert.DeserializeObject(setting.JsonValue, property.PropertyType);
						}
						catch (Exception exception)
						{
							throw new Exception($"Failed to deserialize the following value to type {property.PropertyType}: {setting.JsonValue}", exception);
						}
						if (value != property.PropertyType.CreateInstance())
						{
							try
							{
								property.SetValue(invoiceFileReader, value, null);
							}
							catch (Exception exception)
							{
								throw new Exception($"Failed to set property {property.Name} of type {property.PropertyType} to value {value} (of type {value.GetType()})", exception);
							}
						}
					}
				}
			}
			return invoiceFileReader;
		}
		catch (Exception exception)
		{
			throw new Exception("Failed to create invoice reader of type " + implementation, exception);
		}
	}

	/// <summary>
	/// Same as FetchInvoiceRanges with no range filter and no zip handling.
	/// </summary>
	public static IEnumerable<IVoucher> FetchInvoices(IInvoiceFileReader reader, string sourceFolder, string fileFilter = null, bool recursive = false, Func<string, bool> readFileFilter = null, DateTime? filesFromDate = null, DateTime? startDate = null)
	{
		return FetchInvoiceRanges(null, reader, sourceFolder, fileFilter, recursive, readFileFilter, filesFromDate, startDate);
	}

	/// <summary>
	/// Reads every matching file in sourceFolder with reader and returns the vouchers ordered by
	/// Number. A null ranges keeps all vouchers. An empty ranges list keeps none, because Any over
	/// no ranges is false.
	/// </summary>
	public static IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, IInvoiceFileReader reader, string sourceFolder, string fileFilter = null, bool recursive = false, Func<string, bool> readFileFilter = null, DateTime? filesFromDate = null, DateTime? startDate = null, IZipSettings zipsettings = null)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		if (string.IsNullOrEmpty(fileFilter))
		{
			fileFilter = "*.*";
		}
		// Readers that support a start date get it up front; the date filter below is applied
		// again to every reader's output.
		if (startDate.HasValue)
		{
			(reader as IStartDateInvoiceFileReader)?.SetStartDate(startDate);
		}
		// Vouchers are collected with InvoiceEqualityComparer deciding which ones count as the
		// same invoice.
		OverwriteableHashset<IVoucher> readVouchers = new OverwriteableHashset<IVoucher>(new InvoiceEqualityComparer());
		// A HashSet keeps a zip file that matches both fileFilter and the *.zip search from being
		// listed twice.
		HashSet<string> filePaths = System.IO.Directory.GetFiles(sourceFolder, fileFilter, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToHashSet();
		if (zipsettings != null && zipsettings.UnzipFiles)
		{
			filePaths.AddRange(Directory.GetFiles(sourceFolder, "*.zip", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
		}
		// Files pass readFileFilter and must be strictly newer than filesFromDate. With no date
		// this is DateTime.MinValue, so every file passes. They are then read oldest first by last
		// write time.
		IReadOnlyCollection<FilePathInfo> files = (from f in (from f in filePaths
				where readFileFilter == null || readFileFilter(f)
				select f).Select(delegate(string f)
			{
				FileInfo fileInfo = new FileInfo(f);
				return new FilePathInfo
				{
					Path = f,
					LastWriteTime = fileInfo.LastWriteTime
				};
			})
			where f.LastWriteTime > filesFromDate.GetValueOrDefault()
			select f).OrderBy((FilePathInfo f) => f.LastWriteTime).ToList();
		// UnzipFiles swaps each zip for its extracted files in the same position. Those files keep
		// their own timestamps and are not put through readFileFilter or filesFromDate again.
		if (zipsettings != null && zipsettings.UnzipFiles)
		{
			files = UnzipFiles(files, fileFilter, zipsettings).ToReadOnlyCollection();
		}
		// A multi-file reader gets every stream in one call. Its vouchers are not tagged with
		// source file properties here, unlike the per-file branch.
		if (reader is IMultipleInvoicesFileReader multipleInvoicesFileReader)
		{
			List<FileStreamWrapper> streams = (from f in files
				select f.Path).Select(FileStreamWrapper.OpenRead).ToList();
			try
			{
				// AddRange enumerates the reader's result while the streams are still open, so a
				// lazily producing reader can still read them.
				readVouchers.AddRange(multipleInvoicesFileReader.Read(streams));
			}
			finally
			{
				// Streams are closed even when Read throws. An ObjectDisposedException is ignored
				// in case the reader already closed a stream.
				streams.ForEach(delegate(FileStreamWrapper s)
				{
					try
					{
						s?.Dispose();
					}
					catch (ObjectDisposedException)
					{
					}
				});
			}
		}
		else
		{
			foreach (FilePathInfo file in files)
			{
				try
				{
					using FileStreamWrapper stream = FileStreamWrapper.OpenRead(file.Path);
					foreach (IVoucher readVoucher in reader.Read(stream))
					{
						// Vouchers lacking SourceFileName or SourceFileModifiedDate are copied and
						// stamped with the file path, its timestamp in invariant culture, and its
						// tick count. Vouchers that already have both keys are kept as they are.
						if (readVoucher.Properties == null || !readVoucher.Properties.ContainsKey("SourceFileName") || !readVoucher.Properties.ContainsKey("SourceFileModifiedDate"))
						{
							Voucher voucher = readVoucher.AsVoucher();
							voucher.Properties = voucher.Properties.AddOrCreate("SourceFileName", file.Path).AddOrCreate("SourceFileModifiedDate", file.LastWriteTime.ToString(CultureInfo.InvariantCulture))
								.AddOrCreate("SourceFileModifiedDateTicks", file.LastWriteTime.Ticks.ToInvariantCultureString());
							readVouchers.Add(voucher);
						}
						else
						{
							readVouchers.Add(readVoucher);
						}
					}
				}
				catch (AggregateException ex)
				{
					// A multi-error AggregateException is rethrown flat with its inner list kept.
					// A single-error one is wrapped like any other failure. Both messages show the
					// path and modification time from FilePathInfo.ToString.
					if (ex.InnerExceptions.Count > 1)
					{
						throw new AggregateException($"Failed to read file {file}{Environment.NewLine}{ex.Message}", ex.InnerExceptions);
					}
					throw new Exception($"Failed to read file {file}", ex);
				}
				catch (Exception innerException)
				{
					throw new Exception($"Failed to read file {file}", innerException);
				}
			}
		}
		IEnumerable<IVoucher> vouchers = new List<IVoucher>(readVouchers);
		if (startDate.HasValue)
		{
			vouchers = vouchers.Where((IVoucher v) => v.Date >= startDate.Value).ToList();
		}
		if (ranges != null)
		{
			// The range filter keeps a voucher if at least one range contains it.
			vouchers = (from i in vouchers.Where((IVoucher i) => ranges.Any((Range r) => r.InRange(i)))
				orderby i.Number
				select i).ToList();
		}
		// The final sort is deferred and runs each time the result is enumerated.
		return from i in vouchers
			orderby i.Number
			select i;
	}

	/// <summary>
	/// Lazily passes non-zip entries through and replaces each zip with the files extracted from
	/// it. Side effects happen only as the caller enumerates this sequence.
	/// </summary>
	private static IEnumerable<FilePathInfo> UnzipFiles(IEnumerable<FilePathInfo> files, string fileFilter, [NotNull] IZipSettings zipSettings)
	{
		if (zipSettings == null)
		{
			throw new ArgumentNullException("zipSettings");
		}
		foreach (FilePathInfo file in files)
		{
			if (!file.Path.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
			{
				yield return file;
				continue;
			}
			// Extracts next to the archive: in\batch.zip goes to in\batch-zip\. If that folder
			// already exists, extraction is skipped and its current contents are reused.
			string unzipFolder = file.Path.TrimEndOnce(".zip", StringComparison.InvariantCultureIgnoreCase) + "-zip\\";
			if (!Directory.Exists(unzipFolder))
			{
				try
				{
					Zip.Extract(file.Path, zipSettings.ZipPassword, unzipFolder);
				}
				catch (Exception innerException)
				{
					// The message says " with password" only when a password is set; otherwise
					// null adds nothing to the string.
					throw new Exception("Failed to unzip file " + file.Path + " into folder " + unzipFolder + (zipSettings.ZipPassword.IsNullOrEmpty() ? null : " with password"), innerException);
				}
			}
			string[] unzippedFiles;
			try
			{
				// Only the top level of the extraction folder is searched, using the same
				// fileFilter as the source folder.
				unzippedFiles = System.IO.Directory.GetFiles(unzipFolder, fileFilter);
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to get unzipped files from folder " + unzipFolder, exception);
			}
			foreach (string unzippedFile in unzippedFiles)
			{
				FileInfo fileInfo = new FileInfo(unzippedFile);
				yield return new FilePathInfo
				{
					Path = unzippedFile,
					LastWriteTime = fileInfo.LastWriteTime
				};
			}
			// Deletion runs only after every extracted file of this archive has been yielded and
			// enumeration moves on past it.
			if (!zipSettings.DeleteZipFilesAfterUnzipping)
			{
				continue;
			}
			try
			{
				System.IO.File.Delete(file.Path);
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to delete zip file " + file.Path + " after unzipping", exception);
			}
		}
	}

	/// <summary>
	/// Expands the format into an address for this voucher and downloads it. The attachments-only
	/// mode has no HTTP equivalent, so it is rejected.
	/// </summary>
	public static async Task<IAttachment> GetPrintedDocumentFromHttpAddressFormat(IVoucher voucher, string printedDocumentPathFormat)
	{
		var (address, attachmentsOnly) = new PrintedDocumentPathProvider().GeneratePrintedDocumentPath(voucher, printedDocumentPathFormat);
		if (attachmentsOnly)
		{
			throw new NotSupportedException("attachmentsOnly is not supported here");
		}
		return await GetPrintedDocumentFromHttpAddress(voucher, address).ConfigureAwait();
	}

	public static async Task<IAttachment> GetPrintedDocumentFromHttpAddress(IVoucher voucher, string url)
	{
		HttpClient client = HttpClientUtilities.HttpClientFactory.GetHttpClient();
		try
		{
			HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait();
			// The media type is checked before the status code. A non-PDF error response raises
			// NotSupportedException, while a failed PDF response returns null.
			string mediaType = response.Content.Headers.ContentType.MediaType;
			if (mediaType != "application/pdf")
			{
				throw new NotSupportedException("Unsupported media type was returned from " + url + ": " + mediaType);
			}
			if (response.IsSuccessStatusCode)
			{
				// The attachment is named after the voucher with a .pdf extension, whatever name
				// the server used.
				return new Attachment
				{
					File = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(),
					Name = voucher.GetName() + ".pdf",
					ContentType = mediaType
				};
			}
			return null;
		}
		finally
		{
			client?.Dispose();
		}
	}

	/// <summary>
	/// A format starting with "http" (which also covers "https") is fetched over HTTP with an empty
	/// attachment list. Any other format is searched on disk.
	/// </summary>
	public static IAttachment GetPrintedDocument(IVoucher voucher, string printedDocumentPathFormat, out IReadOnlyCollection<IAttachment> attachments)
	{
		if (string.IsNullOrEmpty(printedDocumentPathFormat))
		{
			throw new ArgumentNullException("printedDocumentPathFormat");
		}
		if (printedDocumentPathFormat.StartsWith("http"))
		{
			attachments = new List<IAttachment>();
			return GetPrintedDocumentFromHttpAddressFormat(voucher, printedDocumentPathFormat).WaitForResult();
		}
		return GetPrintedDocumentFromFileSystemPathFormat(voucher, printedDocumentPathFormat, out attachments);
	}

	public static IAttachment GetPrintedDocumentFromFileSystemPathFormat(IVoucher voucher, string printedDocumentPathFormat, out IReadOnlyCollection<IAttachment> attachments)
	{
		if (printedDocumentPathFormat == null)
		{
			throw new ArgumentNullException("printedDocumentPathFormat");
		}
		var (path, attachmentsOnly) = new PrintedDocumentPathProvider().GeneratePrintedDocumentPath(voucher, printedDocumentPathFormat);
		// The flag is true when expansion changes the directory part, e.g. docs\X becomes
		// docs\1001. A missing directory then just means no document for this voucher.
		bool directoryNameHasMacros = Path.GetDirectoryName(path) != Path.GetDirectoryName(printedDocumentPathFormat);
		return GetPrintedDocumentFromFileSystemPath(out attachments, path, directoryNameHasMacros, attachmentsOnly);
	}

	/// <summary>
	/// Returns the first file matching the pattern in the listed directories, in order, along with
	/// its sibling attachments. In attachments-only mode, it returns no document and only the
	/// attachments.
	/// </summary>
	public static IAttachment GetPrintedDocumentFromFileSystemPath(out IReadOnlyCollection<IAttachment> attachments, string path, bool directoryNameHasMacros, bool attachmentsOnly)
	{
		var (searchPattern, directories, searchOption) = GetDirectorySearchParameters(path);
		string printedDocumentPath = null;
		try
		{
			// Thrown inside the try, so an empty directory list follows the same rule as a failed
			// search: it returns null for macro directories and is wrapped otherwise.
			if (directories.IsNullOrEmpty())
			{
				throw new Exception("There are no directories to search in");
			}
			foreach (string directory in directories)
			{
				// The first file the file system lists wins; EnumerateFiles does not sort, so with
				// several matches the choice is not defined by name.
				printedDocumentPath = Directory.EnumerateFiles(directory, searchPattern, searchOption).FirstOrDefault();
				if (printedDocumentPath != null)
				{
					break;
				}
			}
		}
		catch (Exception innerException)
		{
			attachments = null;
			if (directoryNameHasMacros)
			{
				return null;
			}
			throw new Exception($"Failed to search for printed documents using directory name(s) '{directories.Implode(" and ")}', search pattern '{searchPattern}' and search option {searchOption}", innerException);
		}
		// In attachments-only mode, the search pattern itself serves as the base name for
		// collecting attachments from every directory.
		if (printedDocumentPath == null && attachmentsOnly)
		{
			List<IAttachment> list = new List<IAttachment>();
			foreach (string directory in directories)
			{
				list.AddRange(ReadAttachments(Path.Combine(directory, searchPattern)));
			}
			attachments = list;
			return null;
		}
		if (printedDocumentPath != null)
		{
			string fileName = Path.GetFileName(printedDocumentPath);
			string extension = Path.GetExtension(fileName);
			byte[] file;
			try
			{
				file = System.IO.File.ReadAllBytes(printedDocumentPath);
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to read printed invoice from " + printedDocumentPath, exception);
			}
			Attachment result = new Attachment
			{
				Name = fileName,
				File = file
			};
			// The content type is set only for a .pdf extension; other files get a null content
			// type.
			result.ContentType = (string.Equals(extension, ".pdf", StringComparison.InvariantCultureIgnoreCase) ? "application/pdf" : null);
			attachments = ReadAttachments(printedDocumentPath);
			return result;
		}
		attachments = null;
		return null;
	}

	/// <summary>
	/// Collects files next to filePath whose names start with its base name and share its
	/// extension. For in\inv.pdf the pattern is inv*.pdf. Every result is labelled application/pdf.
	/// </summary>
	private static List<IAttachment> ReadAttachments(string filePath)
	{
		string directoryName = Path.GetDirectoryName(filePath);
		if (directoryName == null)
		{
			throw new Exception("Failed to get directory name from path " + filePath);
		}
		string extension = Path.GetExtension(filePath);
		string searchPattern = Path.GetFileNameWithoutExtension(filePath) + "*" + extension;
		List<IAttachment> list = new List<IAttachment>();
		int attachmentNumber = 0;
		foreach (string attachmentPath in Directory.EnumerateFiles(directoryName, searchPattern).Where((string p) => IsAttachmentFor(filePath, p)))
		{
			// The counter is 1-based and is used only to say which attachment failed to read.
			attachmentNumber++;
			string fileName = Path.GetFileName(attachmentPath);
			byte[] file;
			try
			{
				file = System.IO.File.ReadAllBytes(attachmentPath);
			}
			catch (Exception innerException)
			{
				throw new Exception($"Failed to read attachment number {attachmentNumber} from path {attachmentPath}", innerException);
			}
			list.Add(new Attachment
			{
				Name = fileName,
				File = file,
				ContentType = "application/pdf"
			});
		}
		return list;
	}

	/// <summary>
	/// Splits a path into a file pattern and the directories to search. in\inv.pdf searches only
	/// in. in\*\inv.pdf searches in\ and all its subfolders. in\batch*\inv.pdf searches each folder
	/// under in that matches batch*, with subfolders.
	/// </summary>
	public static (string searchPattern, IReadOnlyCollection<string> directories, SearchOption directorySearchOption) GetDirectorySearchParameters(string path)
	{
		string directoryName = Path.GetDirectoryName(path);
		if (directoryName == null || string.IsNullOrEmpty(directoryName))
		{
			throw new Exception("Failed to get directory name from path " + path);
		}
		string fileName = Path.GetFileName(path);
		if (string.IsNullOrEmpty(fileName))
		{
			throw new Exception("Failed to get directory name from path " + path);
		}
		IReadOnlyCollection<string> directories = new string[1] { directoryName };
		SearchOption searchOption = SearchOption.TopDirectoryOnly;
		// The "\*" case must be tested before the plain "*" case, because a path ending in "\*"
		// also ends in "*".
		if (directoryName.TrimEnd("\\", StringComparison.CurrentCulture).EndsWith("\\*"))
		{
			directories = new string[1] { directoryName.TrimEnd("*", StringComparison.CurrentCulture).TrimEnd("\"", StringComparison.CurrentCulture) };
			searchOption = SearchOption.AllDirectories;
		}
		else if (directoryName.EndsWith("*"))
		{
			string parentDirectoryName = Path.GetDirectoryName(directoryName.TrimEnd("\"", StringComparison.CurrentCulture));
			if (parentDirectoryName == null)
			{
				throw new Exception("Failed to get main directory from path " + directoryName);
			}
			string searchPattern = directoryName.Split("\\").Last();
			// This can yield no directories, which the caller then reports as nothing to search
			// in.
			directories = Directory.EnumerateDirectories(parentDirectoryName, searchPattern).ToReadOnlyCollection();
			searchOption = SearchOption.AllDirectories;
		}
		return (searchPattern: fileName, directories: directories, directorySearchOption: searchOption);
	}

	/// <summary>
	/// Rejects the printed document itself and names that do not start with its base name. It also
	/// rejects names where the next character counts as a number. So inv_2.pdf is an attachment of
	/// inv.pdf, but inv2.pdf is treated as another document.
	/// </summary>
	private static bool IsAttachmentFor(string printedDocumentPath, string attachmentPath)
	{
		if (printedDocumentPath.EqualText(attachmentPath))
		{
			return false;
		}
		string directoryName = Path.GetDirectoryName(printedDocumentPath);
		string directoryName2 = Path.GetDirectoryName(printedDocumentPath);
		if (!directoryName.EqualText(directoryName2))
		{
			return false;
		}
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(printedDocumentPath);
		string attachmentFileNameWithoutExtension = Path.GetFileNameWithoutExtension(attachmentPath);
		if (!attachmentFileNameWithoutExtension.StartsWith(fileNameWithoutExtension, StringComparison.InvariantCultureIgnoreCase))
		{
			return false;
		}
		return !attachmentFileNameWithoutExtension.Substring(fileNameWithoutExtension.Length, 1).IsNumber();
	}

	/// <summary>
	/// Lazily yields each voucher, replaced by a copy with its document and attachments when a
	/// lookup finds either. An empty format passes all vouchers through untouched.
	/// </summary>
	public static IEnumerable<IVoucher> GetPrintedDocuments(IEnumerable<IVoucher> vouchers, string printedDocumentPathFormat)
	{
		if (string.IsNullOrEmpty(printedDocumentPathFormat))
		{
			foreach (IVoucher voucher in vouchers)
			{
				yield return voucher;
			}
			yield break;
		}
		foreach (IVoucher voucher in vouchers)
		{
			// A lookup runs when the voucher has no printed invoice. It also runs when the format
			// starts with {AttachmentsOnly} and the voucher has no attachments.
			if (voucher.PrintedInvoice == null || (voucher.Attachments.IsNullOrEmpty() && printedDocumentPathFormat.StartsWith("{AttachmentsOnly}")))
			{
				IAttachment printedDocument = GetPrintedDocument(voucher, printedDocumentPathFormat, out var attachments);
				if (printedDocument != null || attachments.IsNotNullOrEmpty())
				{
					// The copy has both PrintedInvoice and Attachments set from this lookup,
					// replacing whatever the voucher had.
					Voucher voucherWithDocument = voucher.AsVoucher();
					voucherWithDocument.PrintedInvoice = printedDocument.AsAttachment();
					voucherWithDocument.Attachments = attachments.AsAttachments();
					yield return voucherWithDocument;
				}
				else
				{
					yield return voucher;
				}
			}
			else
			{
				yield return voucher;
			}
		}
	}

	/// <summary>
	/// Pairs a path with its last write time so filtering and sorting read the timestamp once.
	/// ToString feeds the read-failure messages.
	/// </summary>
	private class FilePathInfo
	{
		public string Path { get; set; }

		public DateTime LastWriteTime { get; set; }

		public override string ToString()
		{
			return Path + " (Last modified " + LastWriteTime.ToString() + ")";
		}
	}
}
