/*
 * Turns a Windows-1252 text stream in the F945 shipment layout into shipment vouchers. Read loads
 * every line and hands the lines to ToVouchers, which requires PICKLISTNOREADY as the first line
 * and then walks the rest in order. Each HEA line starts a new Voucher, ROW lines add InvoiceLines
 * to it, and SER lines set a serial-number property on it. ToVoucher finishes a voucher when the
 * next HEA arrives or the input ends. One line list is shared across vouchers and cleared each
 * time, so ToVoucher must run before the next voucher's lines are collected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.EuTerminalen
{
	[FileFormatTypeAttribute(FileFormatType.FixedFieldLength)]
	[DisplayName("EU-Terminalen Shipment File Reader (F945)")]
	public class EuTerminalenShipmentFileReader : IInvoiceFileReader
	{
		/// <summary>
		/// Code page 1252 is used for every stream, whatever encoding the file was written in.
		/// </summary>
		private static Encoding FileEncoding { get; } = Encoding.GetEncoding(1252);

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			var reader = new StreamReader(stream, FileEncoding);

			var rawLines = new List<string>();
			while (reader.ReadLine() is { } rawLine)
				rawLines.Add(rawLine);
			// An empty stream fails here, before the PICKLISTNOREADY check in ToVouchers.
			if (!rawLines.Any())
				throw new Exception($"No lines to read from file: {stream}");

			return ToVouchers(rawLines.ToArray()).Vouchers;
		}

		

		public static EuTerminalenShipments ToVouchers(string[] rawLines)
		{
			if (rawLines.IsNullOrEmpty()) throw new ArgumentException(nameof(rawLines));
			var lineQueue = rawLines.ToQueue();

			// Dequeued here, so the loop below never sees this line; it is trimmed before the
			// comparison.
			if (!lineQueue.Dequeue().Trim().EqualText("PICKLISTNOREADY"))
				throw new NotSupportedException(
					"Only F945 files starting with constant PICKLISTNOREADY is supported");

			var vouchers = new List<IVoucher>();
			Voucher? currentVoucher       = null;
			var      currentVoucherLines  = new List<InvoiceLine>();
			while (lineQueue.Any())
			{
				var rawLine = lineQueue.Dequeue();
				// A HEA line first flushes the previous voucher, if any, with the lines gathered
				// so far, and only then parses the new header.
				if (rawLine.StartsWith("HEA"))
				{
					// Store voucher
					if (currentVoucher != null) vouchers.Add(ToVoucher(currentVoucher, currentVoucherLines));
					var header = new EuTerminalenHeaderRecordF945(rawLine);

					// Create a new vocuher
					currentVoucher = new Voucher
					{
						VoucherType       = VoucherType.Shipment,
						Date              = header.ShipDate,
						NumberFormatted   = header.PickListNo,
						Debtor            = new Debtor {Number = header.ReceiverNumber, Name = header.ReceiverName},
						Text              = header.BillofLading,
						OrderNumber       = header.OrderNumber,
					};

					// An order is in progress until its shipment is complete, so the
					// "OrderInProgress" key holds the opposite of header.StatusCodeIsComplete.
					currentVoucher.Properties = currentVoucher.Properties
						.AddOrCreate("Shipment.Method", header.TransportMode)
						.AddOrCreate("OrderInProgress", (!header.StatusCodeIsComplete).ToInvariantCultureString())
						.AddOrCreate("EuTerminalen.Partial", header.IsPartial.ToInvariantCultureString())
						.AddOrCreate("EuTerminalen.WarehouseCountryCodeIso3", header.WarehouseCountryCodeIso3)
						.AddOrCreate("EuTerminalen.EdiCarrier",               header.EdiCarrier)
						.AddOrCreate("EuTerminalen.EdiSubCarrier",            header.EdiSubCarrier);
				}
				else if (rawLine.StartsWith("ROW") && currentVoucher != null)
				{
					// ROW and SER lines that come before any HEA fall through to the final else
					// and throw, because both branches require a current voucher.
					var line = new EuTerminalenLineRecordF945(rawLine);
					// Both sides come from the same 4-15 slice of their records, so the raw field
					// texts are compared; a row for picklist "PL2" under header "PL1" throws.
					if (line.PicklistNumber != currentVoucher.NumberFormatted)
						throw new Exception("Line " + line.PicklistNumber + " does not belong to " + currentVoucher.NumberFormatted + " but to " + line.PicklistNumber);

					// Quantity takes the ordered amount, while the shipped amount goes into the
					// Shipment.ShippedQuantity property and the text. SourceEntryId joins picklist
					// and position, so "PL1" and 3 give "PL1-3".
					var invoiceline = new InvoiceLine
					{
						ProductNumber = line.ProductNumber,
						Quantity      = line.QuantityOrdered,
						SourceEntryId = $"{line.PicklistNumber}-{line.PicklistPosition}",
						Text          = $"Skipped {line.QuantityShipped} {line.UnitCode} of {line.ProductNumber}. {line.QuantityOrdered} was ordered.",
						UnitCode      = line.UnitCode,
					};

					invoiceline.Properties = invoiceline.Properties
						.AddOrCreate("Shipment.ShippedQuantity", line.QuantityShipped?.ToString(CultureInfo.InvariantCulture))
						.AddOrCreate("LineNumberSort", line.PicklistPosition?.ToString(CultureInfo.InvariantCulture)).ToImmutableDictionary();

					currentVoucherLines.Add(invoiceline);
				}
				else if (rawLine.StartsWith("SER") && currentVoucher != null)
				{
					// Each SER line writes the same key, so repeated serial lines depend on how
					// AddOrCreate treats an existing key rather than building a list.
					currentVoucher.Properties = currentVoucher.Properties.AddOrCreate("EuTerminalen.SerialNumber", rawLine.SubstringTrimWhiteSpace(3, 24));
				}
				else
				{
					// Any other tag stops the whole read; the message includes the raw line and
					// the voucher under construction as indented JSON.
					throw new Exception("Line type " + rawLine.Substring(0, 3) + " is not yet supported. Contents: " + rawLine + Environment.NewLine + "CurrentVoucher: " + JsonConvert.SerializeObject( currentVoucher,  Formatting.Indented));
				}
			}

			// The last voucher has no following HEA to flush it, so it is added here; a file with
			// only the PICKLISTNOREADY line yields an empty list.
			if (currentVoucher != null) vouchers.Add(ToVoucher(currentVoucher, currentVoucherLines));

			// CreditorNumber is always null for this format.
			return new EuTerminalenShipments()	{ CreditorNumber = null, Vouchers = vouchers.ToReadOnlyCollection() };
		}
		/// <summary>
		/// Copies the gathered lines into an array on the voucher and then clears the shared list
		/// for the next voucher; ToArray has to come before Clear, or the voucher would get no
		/// lines. Returns currentVoucher.AsVoucherClone().
		/// </summary>
		private static IVoucher ToVoucher([NotNull] Voucher   currentVoucher,
		                                  [NotNull] List<InvoiceLine> voucherLines
		)
		{
			if (currentVoucher == null) throw new ArgumentNullException(nameof(currentVoucher));
			if (voucherLines == null) throw new ArgumentNullException(nameof(voucherLines));

			currentVoucher.Lines = voucherLines.ToArray();
			voucherLines.Clear();

			return currentVoucher.AsVoucherClone();
		}
	}
}
