/*
 * Turns an FL130 invoice export into invoice vouchers. Read first repairs number formatting in the
 * raw text, then deserializes it into FL130_Root. If the plant filter passes, it builds one
 * voucher for each sales order under each delivery note. ToInvoiceLines either merges all items
 * into a single line or maps each item, depending on the SingleLine settings. Any failure is
 * rethrown together with the XML text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.LnP
{
	[Description("L&P Interface 4: Production is finished, invoice has been created (FL130)")]
	[FileFormatType(FileFormatType.Xml)]
	public class LnPInvoiceExportDataFileReader : LnPFileReader, IOrderFileReader, IInvoiceFileReader
	{
		[Description("Set the default product category")]
		public string? DefaultProductCategory { get; set; }

		[Description("If specified, lines are merged to a single line with this product number")]
		public string? SingleLineProductNumber { get; set; }

		public string? SingleLineText { get; set; }

		/// <summary>
		/// Turns a decimal comma inside a simple element into a dot, so "&lt;Price&gt; 12,50
		/// &lt;/Price&gt;" becomes "&lt;Price&gt; 12.50 &lt;/Price&gt;"; only tags made of word
		/// characters with no attributes match, and only one comma between digits.
		/// </summary>
		private static Regex FindCommaRegEx { get; } = new Regex(@"(<[\d\w]+?>\s{0,10}[0-9]+?),([0-9]+?\s{0,10}<\/[\d\w]+>)");
		/// <summary>
		/// Strips up to ten whitespace characters around a number made of digits and dots, so
		/// "&lt;Price&gt; 12.50 &lt;/Price&gt;" becomes "&lt;Price&gt;12.50&lt;/Price&gt;"; it does
		/// not accept commas, so it has to run after the comma fix.
		/// </summary>
		private static Regex TrimNumbersRegEx { get; } = new Regex(@"(<[\d\w]+?>)\s{0,10}([0-9\.]+?)\s{0,10}(<\/[\d\w]+>)");

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			if(stream == null) throw new ArgumentNullException(nameof(stream));
			var serializer = new XmlSerializer(typeof(FL130_Root));

			var result = new List<Voucher>();

			// Declared outside the try so the catch block can report whatever text had been read
			// and rewritten when the failure happened.
			var xmlContents = "";
			try
			{
				using(var reader = new StreamReader(stream))
				{
					xmlContents = reader.ReadToEnd();

					// Fix several formatting issues
					xmlContents = FindCommaRegEx.Replace(xmlContents, @"$1.$2");
					xmlContents = TrimNumbersRegEx.Replace(xmlContents, @"$1$2$3");

					using(var stringReader = new StringReader(xmlContents))
					{
						// Schema validation is turned off, so structure is checked only by what
						// XmlSerializer itself accepts.
						var innerReader = XmlReader.Create(stringReader, new XmlReaderSettings { ValidationType = ValidationType.None, ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None });
						var orderLines = serializer.Deserialize(innerReader) as FL130_Root ?? throw new Exception($"Could not read file with contents: {innerReader}"); ;
						// The plant filter covers the whole invoice and uses the invoice's
						// PlantId, with the header's as fallback; when it fails, no vouchers are
						// built.
						if(PlantIdMatches(orderLines.Invoice.PlantId, orderLines.Header))
						{
							foreach(var deliveryNote in orderLines.Invoice.DeliveryNotes)
							{
								foreach(var salesOrder in deliveryNote.SalesOrders)
								{
									var invoice = ToVoucher(orderLines, deliveryNote, salesOrder);
									result.Add(invoice);
								}
							}
						}
						// The interface code is checked only after the vouchers are built, so a
						// wrong code still throws, and the catch below rethrows it.
						if(!orderLines.Header.IntfCode.EqualText("FL130")) throw new Exception("Wrong file interface (file format). Should have been FL130 but was " + orderLines.Header.IntfCode);
						return result;
					}
				}
			}
			catch(Exception exc)
			{
				// Wraps every failure, including the interface-code check, in a new exception that
				// keeps the original as its inner exception and adds the rewritten XML text.
				throw new Exception(exc.Message + Environment.NewLine + Environment.NewLine + "Failed to parse XML: " + xmlContents, exc);
			}
		}

		private Voucher ToVoucher(FL130_Root ol, FL130_DeliveryNoteData dn, FL130_SalesOrderData so)
		{

			// The voucher date comes from the header date, not from the invoice date, which is
			// stored separately as the InvoiceDate property; a header date that cannot be parsed
			// throws.
			var result = new Voucher
			{
				NumberFormatted = so.SalesOrderNo,
				Date = ToDateTime(ol.Header.Date) ?? throw new Exception("Date is missing on invoice with id: " + ol.Invoice.InvoiceId + "; it was: " + ol.Header.Date),
				VoucherType = VoucherType.Invoice,
				Lines = ToInvoiceLines(so.LineItems).ToArray(),
				SourceEntryId = ol.Header.MsgID,
				InvoiceNumber = ol.Invoice.InvoiceNo,
				Text = "L&P " + Translations.OrderX.FormatString(so.SalesOrderNo)
			};
			// Lines with no NetAmount count as zero in the total.
			result.NetAmount = result.Lines.Sum(l => l.NetAmount ?? 0);
			result
				.AddToProperties("LnP.InvoiceId", ol.Invoice.InvoiceId)
				.AddToProperties("LnP.InvoiceNo", ol.Invoice.InvoiceNo)
				.AddToProperties("LnP.DeliveryNoteId", dn.DeliveryNoteId)
				.AddToProperties("LnP.DeliveryNoteNo", dn.DeliveryNoteNo)
				.AddToProperties("LnP.CompanyID", ol.Header.CompanyID)
				.AddToProperties("LnP.PlantID", ol.Invoice.PlantId.GetValueOrDefault(ol.Header.PlantID))
				.AddToProperties("LnP.SourceInterfaceCode", ol.Header.IntfCode)
				.AddToProperties("LnP.InvoiceExport", "True")
				.AddToProperties("InternalNotes", "L&P " + Translations.InvoiceX.FormatString(ol.Invoice.InvoiceNo))
				.AddToProperties("InvoiceDate", ToDateTime(ol.Invoice.InvoiceDate))
				.AddToProperties("24SevenOffice.ExternalOrderId", so.SalesOrderId)
				.AddToProperties("ReferenceNumber", so.LPONo)
				;
			return result;
		}

		private IEnumerable<InvoiceLine> ToInvoiceLines(IEnumerable<FL130_LineItemData> lines)
		{
			var i = 1;
			// Merging applies when either the product number or the text is set, so the merged
			// line may have only one of them.
			if(SingleLineProductNumber.IsNotNullOrEmpty() || SingleLineText.IsNotNullOrEmpty())
			{
				// Quantity times price is summed unrounded and rounded once, so items of 3 x 0.333
				// and 1 x 10 give 10.999, which rounds to 11.00; the line quantity is 1, so the
				// unit price equals this amount.
				var amount = Round(lines.Sum(l => (l.UnitPrice ?? 0) * l.Quantity));
				return new[] {
					new InvoiceLine
					{
						ProductNumber = SingleLineProductNumber,
						ProductCategoryName = DefaultProductCategory,
						Text = SingleLineText,
						Quantity = i,
						NetUnitPrice = amount,
						NetAmount = amount
					}
				};
			}
			// Each item is mapped lazily and is only evaluated by ToArray in ToVoucher, so an item
			// without ProductId throws there, inside Read's try.
			return lines.Select(line =>
			{
				var quantity = Round(line.Quantity);
				// Quantity and price are rounded separately and their product is not rounded
				// again, so 2.5 x 1.234 gives 2.5 x 1.23 = 3.075.
				var unitPrice = Round(line.UnitPrice ?? 0);
				var result = new InvoiceLine
				{
					ProductNumber = line.ProductId?.ToString(CultureInfo.InvariantCulture) ?? throw new Exception("All lines must have a product ID set."),
					ProductCategoryName = DefaultProductCategory,
					Text = line.Description,
					Quantity = quantity,
					NetUnitPrice = unitPrice,
					UnitCode = line.Unit,
					NetAmount = quantity * unitPrice
				};
				return result;
			});
		}
	}
}
