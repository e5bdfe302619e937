/*
 * Reads a Svefaktura invoice embedded in a PDF. The PDF bytes are buffered, and the first PDF
 * stream object whose UTF-8 text contains an XML declaration is taken as the invoice. That XML is
 * handed to the wrapped SvefakturaV1FileReader, and the PDF itself is attached to the resulting
 * voucher as its printed invoice.
 */
using Galsarix.Ics.Library;
using iText.Kernel.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[FileFormatType(FileFormatType.Xml)]
	public class SvefakturaV1EmbeddedInPdfFileReader : IInvoiceFileReader
	{
		private readonly SvefakturaV1FileReader _svefakturaV1FileReader;

		public SvefakturaV1EmbeddedInPdfFileReader([NotNull] SvefakturaV1FileReader svefakturaV1FileReader)
		{
			_svefakturaV1FileReader = svefakturaV1FileReader ?? throw new ArgumentNullException(nameof(svefakturaV1FileReader));
		}

		public IEnumerable<IVoucher?> Read(Stream stream)
		{
			// Yields exactly one item, which may be null when the embedded XML produced no
			// voucher.
			yield return ReadFile(stream).Item1;
		}

		public (IVoucher?, byte[]) ReadFile(Stream stream)
		{
			// The buffer gives PdfReader a seekable stream and keeps the bytes for the attachment
			// built below.
			using var inputStream = new MemoryStream();
			stream.CopyTo(inputStream);
			inputStream.Position = 0;

			var pdfDocument = new PdfDocument(new PdfReader(inputStream));

			byte[]? xml = null;
			// PDF object numbers start at 1. Each stream is decoded and tested in turn; a
			// non-matching stream resets xml, so xml stays null when no stream qualifies.
			for (var i = 1; i <= pdfDocument.GetNumberOfPdfObjects(); i++)
			{
				var streamObject = pdfDocument.GetPdfObject(i);
				if (streamObject is { } && streamObject.IsStream())
				{
					xml = ((PdfStream)streamObject).GetBytes();
					var xmlContent = Encoding.UTF8.GetString(xml);
					if (xmlContent.Contains("<?xml")) break;
					else
						xml = null;
				}
			}

			if (xml == null)
				throw new Exception("Failed to get attachment");

			using var xmlStream = new MemoryStream(xml);
			// SingleOrDefault throws if the XML reader yields more than one voucher.
			var singleVoucher = _svefakturaV1FileReader.Read(xmlStream).SingleOrDefault();

			// The extracted XML bytes are still returned so the caller can inspect them.
			if (singleVoucher == null) return (null, xml);

			var voucher = singleVoucher.AsVoucher(true, true, true, true, true);

			// Without a FileStream, the attachment name falls back to the voucher name plus
			// ".pdf".
			var inFileName = (stream as FileStream)?.Name.GetFileName();//If input File stream
			voucher.PrintedInvoice = new Attachment
			{
				File = inputStream.ToArray(),
				Name = inFileName ?? voucher.GetName() + ".pdf",
				ContentType = "application/pdf"
			};
			return (voucher, xml);
		}
	}
}
