/*
 * Turns vouchers into a fixed-field-length text file encoded as code page 1252. Write wraps the
 * vouchers and CreditorNumber in an EuTerminalenShipments batch and passes it to ToFile. ToFile
 * builds the whole text in memory and writes it out in one go. The file has one creditor line,
 * then for each voucher a header record, one record per line with a nonzero quantity, and an
 * optional SER serial line. SetPriceAndAmount decides whether prices and amounts appear in the
 * output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.EuTerminalen
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    [DisplayName("EU-Terminalen Shipment File Writer (F940)")]
    public class EuTerminalenShipmentFileWriter : IVoucherFileWriter
    {
        #region Properties

        private static Encoding FileEncoding { get; } = Encoding.GetEncoding(1252);

        /// <summary>
        /// If this is left null, string interpolation turns it into an empty string, so the first
        /// line starts "-KUNDORDER".
        /// </summary>
        public string CreditorNumber { get; set; } = null!;

        /// <summary>
        /// When false, TotalAmount, DefaultUnitPrice and NetAmount are passed as null, and the
        /// quantities are sent without prices.
        /// </summary>
        public bool SetPriceAndAmount { get; set; }

        #endregion

        #region Methods

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Disposing the StreamWriter flushes it and also closes the caller's stream.
            using var sw = new StreamWriter(stream, FileEncoding);
            // ToFile runs before anything is written, so an exception from it leaves no text in
            // the stream.
            sw.Write(ToFile(
                new EuTerminalenShipments {Vouchers = vouchers.ToReadOnlyCollection(), CreditorNumber = CreditorNumber}));
        }

        public string ToFile([NotNull] EuTerminalenShipments batch)
        {
            if (batch == null) throw new ArgumentNullException(nameof(batch));

            var sb = new StringBuilder();

            // Per filgruppering. Ett kundnr per fil.
            sb.AppendLine($"{batch.CreditorNumber}-KUNDORDER".PadRight(20));

            foreach (var header in batch.Vouchers)
            {
                // Null entries are skipped. A voucher with no debtor throws at the next step and
                // aborts the whole file.
                if (header == null)
                    continue;

                var headerDebtor = header.Debtor ?? throw new Exception("Debtor was null");

                var headerDeliveryAddress = header.DeliveryAddress.IsNullOrEmpty(true)
                    ? header.Debtor.Address
                    : header.DeliveryAddress;

                if (headerDeliveryAddress == null) throw new Exception("Address was null");

                // Address2 is split on line feeds, and Trim also strips a trailing carriage
                // return. For "A\nB\nC", ShipmentAddress2 gets "A", PostBox gets "C", and "B" is
                // dropped. With a single line, PostBox stays null.
                var deliveryAddressLines = headerDeliveryAddress.Address2?.IfNotNullOrWhiteSpace()?
                    .Split("\n").Select(l => l.Trim()).ToArray();

                var deliveryAddressLine2 = deliveryAddressLines?.FirstOrDefault();
                string? deliveryAddressLine3 = null;

                if (deliveryAddressLines?.Length > 1) deliveryAddressLine3 = deliveryAddressLines.LastOrDefault();

                // A missing country code throws. PaymentTermsDays prefers the
                // PaymentTermCreditDays property, parsed with the invariant culture. Otherwise it
                // uses the whole days from Date to DateDue, so a Date of the 1st and a DateDue of
                // the 31st give 30. A due date before Date, or no due date, gives 0.
                sb.AppendLine(new EuTerminalenHeaderRecordF940
                {
                    NumberFormatted = header.NumberFormatted,
                    Date = header.Date,
                    DebtorNumber = header.Debtor.Number,
                    ShipmentDebtorName = (header.DeliveryAddress?.Name)
                                         .GetValueOrDefault(headerDebtor?.Name),
                    ShipmentContactPerson = headerDeliveryAddress?.Name,
                    ShipmentAddress1 = headerDeliveryAddress?.Address1,
                    ShipmentAddress2 = deliveryAddressLine2,
                    PostBox = deliveryAddressLine3,
                    ShipmentZipCode = headerDeliveryAddress?.ZipCode!,
                    ShipmentCity = headerDeliveryAddress?.City!,
                    CountryCode = headerDeliveryAddress?.CountryCode ?? throw new Exception("Country code must be set"),
                    VatNumber = headerDebtor?.OrganisationNumber,
                    Phone = headerDebtor?.Phone?.GetValueOrDefault(headerDebtor?.Phone) ?? null,
                    Email = headerDebtor?.Email,
                    CurrencyCode = header.Currency,
                    DebtorReference = header.DebtorReference,
                    Kid = header.Kid,
                    ShipmentText = header.Text,
                    TotalAmount = SetPriceAndAmount ? header.Amount : null,
                    OrderType = header.Properties.TryGet("EuTerminalen.OrderType"),
                    PaymentTermsDays =
                        header.Properties.TryGet("PaymentTermCreditDays").ToInt32Nullable(CultureInfo.InvariantCulture)
                        ?? (header.DateDue is {} dateDue && (dateDue.Date >= header.Date.Date)
                            ? Convert.ToInt32((dateDue.Date - header.Date.Date).TotalDays)
                            : 0),
                    OurReference = header.Properties.TryGet("OurReference"),
                    FreightCostAmount = null,
                    NoteToLogistics = header.Properties.TryGet("InternalNotes"),
                    ExternalDebtorNumber = header.Properties.TryGet("EuTerminalen.ExternalDebtorNumber"),
                    ExternalDebtorAddressId =
                        headerDebtor?.Properties.TryGet("Debtor.AddressSourceEntryId")
                }.ToString());

                var orderRowNumber = 0;
                // Null lines and lines with zero quantity are left out of the file.
                var lines = header.Lines?.Where(l => l != null && l.Quantity != default(decimal)) ?? Array.Empty<IInvoiceLine>();

                foreach (var row in lines)
                {
                    // SourceLineNumber uses the numeric SourceEntryId when there is one. Otherwise
                    // it takes the next counter value, so three lines without ids get 1, 2 and 3.
                    // Each line repeats the header's NumberFormatted.
                    sb.AppendLine(new EuTerminalenLineRecordF940
                    {
                        SourceLineNumber = row.SourceEntryId.ToInt64NullableSafe() ?? ++orderRowNumber,
                        ProductDescription = row.Text,
                        ProductName = row.GetProductName(),
                        ProductNumber = row.ProductNumber,
                        Note = row.Properties?.TryGet("Line.Notes"),
                        EanNumber = row.SupplierProductNumber,
                        DefaultUnitPrice = SetPriceAndAmount ? row.DefaultUnitPrice : null,
                        DiscountPercentage = row.GetDiscountPercentage(),
                        Quantity = row.Quantity,
                        UnitCode = row.UnitCode.GetValueOrDefault("PCE"),
                        EnvironmentalFee = null,
                        NetAmount = SetPriceAndAmount ? row.NetAmount : null,
                        NumberFormatted = header.NumberFormatted,
                        OrderNumber = row.Properties?.TryGet("OrderNumber")
                    }.ToString());
                }

                var serialNumber = header.Properties?.TryGet("EuTerminalen.SerialNumber");

                if (serialNumber.IsNotNullOrEmpty())
                {
                    // The serial number is padded to 24 characters, so a short value gives a
                    // 27-character line.
                    sb.AppendLine($"SER{(serialNumber ?? string.Empty).PadRight(24)}");
                }
            }


            // Removes the line break after the last record, so the file does not end with a
            // newline.
            return sb.ToString().TrimEnd('\n', '\r');
        }

        #endregion
    }

    /// <summary>
    /// The batch handed to ToFile. Vouchers must be set, because the foreach over a null collection
    /// throws.
    /// </summary>
    public class EuTerminalenShipments
    {
        #region Properties

        public string CreditorNumber { get; set; } = null!;

        public IReadOnlyCollection<IVoucher> Vouchers { get; set; } = null!;

        #endregion
    }
}
