/*
 * Builds invoice readers from configuration and uses them to load vouchers from folders of files.
 * CreateFileReader resolves a reader type through Unity, may wrap it for deduplication, and
 * applies JSON-encoded property settings. The FetchInvoice methods gather matching files, feed
 * them to that reader, collect the vouchers in a set keyed by InvoiceEqualityComparer, then filter
 * them by date and range and sort them by number. GetPrintedDocuments then attaches the printed
 * PDF and its extra pages to each voucher, with GetPrintedDocument locating them on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Newtonsoft.Json;
using Galsarix.Ics.Library;
using System.IO;
using System.Text;
using Galsarix.Ics.ServiceContracts;
using Microsoft.Practices.Unity;
using System.Reflection;
using System.Collections;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Client.Files
{
	public class FileInvoiceReader
	{
		/// <summary>
		/// Every failure inside the try, including a type that cannot be loaded, is rethrown
		/// wrapped with the implementation name, so callers see one message shape.
		/// </summary>
		public static IInvoiceFileReader CreateFileReader(IUnityContainer container, string implementation,
			int? codepage = null, bool enableDeduplication = false, Property[] settings = null, params ResolverOverride[] readerParameterOverrides)
		{
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}
			if (implementation == null)
			{
				throw new ArgumentNullException("implementation");
			}
			try
			{
				var type = Type.GetType(implementation, throwOnError: true);

				if (type == null)
				{
					throw new Exception("Type " + implementation + " was not found");
				}
				
				if (type.GetFileFormatType() == FileFormatType.Undefined)
				{
					throw new Exception(type.Name + " does not have FileFormatType specified");
				}

				var parameters = new List<ResolverOverride>();
				// The reader's Encoding dependency defaults to code page 850 when no codepage is
				// given, and caller overrides are added after it.
				parameters.Add(new DependencyOverride(typeof(Encoding), Encoding.GetEncoding(codepage ?? 850)));
				parameters.AddRange(readerParameterOverrides);

				var fileReader = container.Resolve(type, parameters.ToArray()) as IInvoiceFileReader;

				if (fileReader == null)
				{
					throw new Exception(type.FullName + " does not implement IInvoiceFileReader");
				}

				var typedReader = fileReader;

				if (enableDeduplication)
				{
					var fileReaderOverride = new DependencyOverride(type, fileReader);
					// The wrapper is resolved with the already-built reader injected in its place,
					// so the returned object is the wrapper and not the inner reader.
					fileReader = (IInvoiceFileReader)container.Resolve(typeof(DeduplicationReader<>).MakeGenericType(type), fileReaderOverride);
					if (fileReader == null)
					{
						throw new Exception("Failed to create DeduplicationReader from " + type.Name);
					}
				}

				if (settings != null)
				{
					// Properties are looked up on the concrete reader type and set on that reader,
					// even when it is wrapped for deduplication.
					var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
					foreach (var property in properties)
					{
						var setting = settings.FirstOrDefault(p => p.Name == property.Name);
						// Settings that IsNullOrDefault rejects against "false" are skipped, so
						// nothing is deserialized for them.
						if (setting != null && !setting.JsonValue.IsNullOrDefault("false", StringComparison.Ordinal))
						{
							object value;
							try
							{
								// The JSON text is converted to the property's own type, so a bool
								// property expects "true" and a string property expects a quoted
								// value.
								value = JsonConvert.DeserializeObject(setting.JsonValue, property.PropertyType);
							}
							catch (Exception ex)
							{
								throw new Exception("Failed to deserialize the following value to type " + property.PropertyType + ": " + setting.JsonValue, ex);
							}
							var currentValue = property.PropertyType.GetDefaultInstance();

							if (value != (object)currentValue)
							{
								try
								{
									property.SetValue(typedReader, value, null);
								}
								catch (Exception ex)
								{
									throw new Exception("Failed to set property " + property.Name + " of type " + property.PropertyType + " to value " + value + " (of type " + value.GetType() + ")", ex);
								}
							}
						}
					}
				}
				return fileReader;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to create invoice reader of type " + implementation, ex);
			}
		}

		/// <summary>
		/// Returns the given directory first, then each subdirectory followed by its own
		/// subdirectories, depth-first; a missing root throws.
		/// </summary>
		public static IEnumerable<string> GetDirectoriesRecursive(string directory)
		{
			if (!Directory.Exists(directory))
			{
				throw new Exception("Directory '" + directory + "' does not exist");
			}

			var directories = new List<string>() { directory };
			foreach (var dir in Directory.GetDirectories(directory))
			{
				directories.AddRange
					(GetDirectoriesRecursive(dir));
			}

			return directories;
		}

		/// <summary>
		/// Convenience overload for callers that do not need the list of files read.
		/// </summary>
		public static IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, IInvoiceFileReader reader, string sourceFolder,
			string fileFilter = null, bool recursive = false, Func<string, bool> readFileFilter = null, DateTime? filesFromDate = null, DateTime? startDate = null)
		{
			string[] _;
			return FetchInvoiceRanges(ranges, reader, sourceFolder, out _, fileFilter, recursive, readFileFilter, filesFromDate, startDate);
		}

		/// <summary>
		/// Passing null ranges turns off range filtering, so every voucher that passes the date
		/// checks is returned.
		/// </summary>
		public static IEnumerable<IVoucher> FetchInvoices(IInvoiceFileReader reader, string sourceFolder, string fileFilter = null,
			bool recursive = false, Func<string, bool> readFileFilter = null, DateTime? filesFromDate = null, DateTime? startDate = null)
		{
			return FetchInvoiceRanges(null, reader, sourceFolder, fileFilter, recursive, readFileFilter, filesFromDate, startDate);
		}

		/// <summary>
		/// The out array holds the files actually read, after name, predicate and date filtering,
		/// in read order.
		/// </summary>
		public static IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, IInvoiceFileReader reader, string sourceFolder,
			out string[] files, string fileFilter = null, bool recursive = false, Func<string, bool> readFileFilter = null, DateTime? filesFromDate = null, DateTime? startDate=null)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			if (String.IsNullOrEmpty(fileFilter))
			{
				fileFilter = "*.*";
			}
			
			// The start date goes to the reader only when it supports it; the result is filtered
			// by date again below either way.
			if (startDate.HasValue && reader as IStartDateInvoiceFileReader != null)
			{
				((IStartDateInvoiceFileReader)reader).SetStartDate(startDate);
			}

			var vouchers = new OverwriteableHashset<IVoucher>(new InvoiceEqualityComparer());

			if (recursive)
			{
				var allFiles = new List<string>();
				foreach (var dir in GetDirectoriesRecursive(sourceFolder))
				{
					allFiles.AddRange(Directory.GetFiles(dir, fileFilter));
				}
				files = allFiles.ToArray();
			}
			else
			{
				files = Directory.GetFiles(sourceFolder, fileFilter);
			}

			if (readFileFilter != null)
			{
				files = files.Where(readFileFilter).ToArray();
			}

			// Files are read oldest first by last write time; a null filesFromDate becomes
			// DateTime.MinValue, so no file is excluded by date.
			files = files.Select(f => new { Path = f, LastWriteTime = new FileInfo(f).LastWriteTime })
				.Where(f => f.LastWriteTime >= (filesFromDate ?? DateTime.MinValue))
				.OrderBy(f => f.LastWriteTime)
				.Select(f => f.Path)
				.ToArray();
			
			if (reader is IMultipleInvoicesFileReader)
			{
				var multipleFilesReader = (IMultipleInvoicesFileReader)reader;
				// This kind of reader receives every file as an open stream in one call; all of
				// them are disposed afterwards, and an already-disposed stream is ignored.
				var sources = files.Select(FileReader.OpenRead).ToList();
				try
				{
					vouchers.AddRange(multipleFilesReader.Read(sources.Cast<Stream>()));
				}
				finally
				{
					sources.ForEach(s => { try { s?.Dispose(); } catch (ObjectDisposedException) { } });
				}
			}
			else
			{
				foreach (var file in files)
				{
					try
					{
						using (var fileStream = FileReader.OpenRead(file))
						{
							foreach (var clientVoucher in reader.Read(fileStream))
							{
								// Because we're directly using IVoucher here, we don't get the benefits
								// of the AsVoucher conversion that sets the SourceFileName property
								if (clientVoucher.Properties == null || !clientVoucher.Properties.ContainsKey("SourceFileName"))
									{
									// A copy is made so that the SourceFileName property can be
									// added, and it records the full path of the file being read.
									var modifiedVoucher = clientVoucher.AsVoucher(true, true, true, true);

									modifiedVoucher.Properties = modifiedVoucher.Properties.AddOrCreate(
										"SourceFileName",
										file);

									vouchers.Add(modifiedVoucher);
								}
								else
								{
									vouchers.Add(clientVoucher);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// The file name is added to the error, and reading stops at the first file
						// that fails.
						throw new Exception("Failed to read file '" + file + "'", ex);
					}
				}
			}

			var invoices = new List<IVoucher>(vouchers);
			if (startDate != null)
			{
				invoices = invoices.Where(v => v.Date >= startDate.Value).ToList();
			}

			if (ranges != null)
			{
				// An empty ranges list matches nothing and returns no invoices, while null skips
				// this filter.
				invoices = invoices.Where(i => ranges.Any(r => r.InRange(i))).OrderBy(i => i.Number).ToList();
			}

			// The result is lazily sorted by Number each time it is enumerated.
			return invoices.OrderBy(i=>i.Number);
		}

		/// <summary>
		/// Parses the format defined to match one or more files _relative_ to the given voucher
		/// </summary>
		/// <param name="voucher"></param>
		/// <param name="printedDocumentPathFormat"></param>
		/// <param name="attachments"></param>
		/// <returns></returns>
		public static IAttachment GetPrintedDocument(IVoucher voucher, string printedDocumentPathFormat,
			out ICollection<IAttachment> attachments)
		{
			// A fresh collection is assigned first, so the out value is empty whenever no document
			// is found.
			attachments = new List<IAttachment>();
			var provider = new PrintedDocumentPathProvider();

			// parser the format adding in values from the voucher where declared
			var path = provider.GeneratePrintedDocumentPath(voucher, printedDocumentPathFormat);

			var directory = Path.GetDirectoryName(path);
			if (string.IsNullOrEmpty(directory))
			{
				throw new Exception("Failed to get directory name from path " + path);
			}

			var patternToMatch = Path.GetFileName(path);
			if (string.IsNullOrEmpty(patternToMatch))
			{
				throw new Exception("Failed to get directory name from path " + path);
			}

			var searchOption = SearchOption.TopDirectoryOnly;
			// A directory ending in "\*" means search recursively: for "C:\Print\*\INV1*.pdf" the
			// directory is "C:\Print\*", the star is stripped, and "INV1*.pdf" is searched in
			// every subfolder.
			if (directory.TrimEnd("\\").EndsWith("\\*"))
			{
				directory = directory.TrimEnd("*").TrimEnd("\"");	// File paths may be wrapped in quotes (to declare whitespace...)
				searchOption = SearchOption.AllDirectories;
			}
			string[] potentialFilePaths;
			try
			{
				potentialFilePaths = Directory.GetFiles(directory, patternToMatch, searchOption);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to search for printed documents using directory name '" + directory + "', search pattern '" + patternToMatch +
									"' and search option " + searchOption, ex);
			}
			
			if (potentialFilePaths.Any())
			{
				// Only the first match is used, and Directory.GetFiles does not promise any order
				// when several files match.
				var filePath = potentialFilePaths.First();
				var filename = Path.GetFileName(filePath);

				var printedDocument = new Attachment()
				{
					Name = filename,
					File = File.ReadAllBytes(filePath),
					ContentType = (string.Equals(Path.GetExtension(filename), ".pdf", StringComparison.InvariantCultureIgnoreCase)) ? "application/pdf" : null
				};

				// Check for attachments to the printed documents same file name but with incrementing filenames
				var printedDirectory = Path.GetDirectoryName(filePath);
				if (printedDirectory == null)
				{
					throw new Exception("Failed to get directory name from path " + filePath);
				}


				// For "INV1.pdf" this picks up files like "INV1_2.pdf" in the same folder,
				// excluding the document itself, and each is tagged as PDF.
				var attachmentPattern = Path.GetFileNameWithoutExtension(filePath) + "*.pdf";

				foreach (
					var attachmentFilePath in
						Directory.GetFiles(printedDirectory, attachmentPattern)
							.Where(p => !p.EqualText(filePath)))
				{
					var attachmentFilename = Path.GetFileName(attachmentFilePath);

					attachments.Add(
						new Attachment()
						{
							Name = attachmentFilename,
							File = File.ReadAllBytes(attachmentFilePath),
							ContentType = "application/pdf"
						}
					);
				}

				return printedDocument;
			}
			return null;
		}

		/// <summary>
		/// Returns all matching printed documents for each voucher
		/// </summary>
		/// <param name="vouchers"></param>
		/// <param name="printedDocumentPathFormat"></param>
		/// <returns>Returns the same IVouchers but with the PrintedInvoice property set and Attachments property set</returns>
		public static IEnumerable<IVoucher> GetPrintedDocuments(IEnumerable<IVoucher> vouchers, string printedDocumentPathFormat)
		{
			// This is an iterator, so files are searched and read only when the result is
			// enumerated, and any exceptions surface at that point.
			if (!string.IsNullOrEmpty(printedDocumentPathFormat))
			{
				foreach (var voucher in vouchers)
				{
					// Vouchers that already carry a printed invoice pass through untouched.
					if (voucher.PrintedInvoice == null)
					{
						ICollection<IAttachment> attachmentDocuments;
						var printedDocument = GetPrintedDocument(voucher, printedDocumentPathFormat, out attachmentDocuments);

						if (printedDocument != null)
						{
							// A copy receives the printed document and attachments; the input
							// voucher is not modified.
							var newVoucher = voucher.AsVoucher(true, true, true, true);
							newVoucher.PrintedInvoice = printedDocument.AsAttachment();
							newVoucher.Attachments = attachmentDocuments.AsAttachments().ToArray();

							yield return newVoucher;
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
			else
			{
				foreach (var voucher in vouchers)
				{
					yield return voucher;
				}
			}
		}
	}
}
