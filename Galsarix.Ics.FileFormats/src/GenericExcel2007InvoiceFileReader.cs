/*
 * Reads invoice rows from an .xlsx worksheet through ExcelDataReader and turns each data row into
 * a Voucher with its debtor, delivery address, optional single line and custom properties. Read
 * opens the workbook, skips the leading rows, lets ReadHeaders fill any column index that is still
 * unset from the header row, checks that the required columns are known, then walks the data rows.
 * Each row goes through ToVoucher, the MapAdditionalColumnsToVoucher hook, number formatting,
 * debtor lookup or creation, and the OnInvoiceRead hook, in that order, before it is added. Column
 * positions are zero-based nullable indexes, and each has a letter-named twin kept in step through
 * the two Col helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using IDebtor = Galsarix.Ics.Contracts.IDebtor;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Column mapping can come from configuration, through the index or letter properties, or from
    /// header detection. Configured values win because ReadHeaders only fills columns that are
    /// still null.
    /// </summary>
    [FileFormatType(FileFormatType.Excel)]
    public class GenericExcel2007InvoiceFileReader : ExcelDataReaderGenericExcelFileReaderBase, IInvoiceFileReader
    {
        /// <summary>
        /// Optional override for the number passed to SetNumberFormatted. It receives the reader
        /// positioned on the current row, the voucher number cell and the invoice number cell, in
        /// that order. When it is null, Read passes the voucher number with the invoice number as
        /// the GetValueOrDefault fallback.
        /// </summary>
        public Func<IExcelDataReader, string, string, string> GetNumberFormatted = null;
        /// <summary>
        /// Culture used for every decimal parse in this reader: amounts, net, VAT, remainder, line
        /// quantity and unit price. A sheet written with a comma decimal separator needs a matching
        /// provider.
        /// </summary>
        public IFormatProvider NumberFormatProvider { get; set; } = CultureInfo.CurrentCulture;
        public GenericExcel2007InvoiceFileReader(AddressExtractor addressExtractor):base(addressExtractor)
        {
        }

        /// <summary>
        /// Turns a column label into a zero-based index by reading the letters as a base-26 number
        /// where A is 1 and Z is 26, then subtracting one. Example: for "AB", B=2 and A=1; after
        /// reversing, the weights give 2*1 + 1*26 = 28, and minus one gives 27. "A" gives 0.
        /// Returns null when IfNotNullOrWhiteSpace yields null, which leaves the column unmapped.
        /// </summary>
        protected static int? Col(string columnIndex)
        {
            var letters = columnIndex.IfNotNullOrWhiteSpace();
            if (letters == null)
                return null;
            // Each character is mapped by its distance from 'A'. Reverse puts the rightmost letter
            // at power 0.
            return letters
                .Select(c => c - 'A' + 1)
                .Reverse()
                .Select((v, i) => v * (int) Math.Pow(26, i))
                .Sum() - 1;
        }

        /// <summary>
        /// Inverse of Col(string): it turns a zero-based index back into a column label and returns
        /// an empty string for null. Example: 27 becomes n=28. The first pass gives x=27%26=1, so
        /// "B", and n=(28-1)/26=1. The second pass gives x=0, so "A", and the result is "AB".
        /// </summary>
        protected static string Col(int? columnNumber)
        {
            var sb = string.Empty;
            if (!columnNumber.HasValue)
                return sb;
            // Shifting to one-based makes the bijective base-26 loop work, since column labels
            // have no zero digit.
            var n = columnNumber.Value + 1;
            while (n > 0)
            {
                // x is the digit for the rightmost remaining letter, 0 for A through 25 for Z.
                // Subtracting it before dividing removes exactly that letter.
                var x = (n - 1) % 26;
                sb = Convert.ToChar('A' + x) + sb;
                n = ((n - x) / 26);
            }
            return sb;
        }

        /// <summary>
        /// When true, the read loop stops before the sheet's last row instead of turning it into a
        /// voucher.
        /// </summary>
        public bool HasFooter { get; set; } = false;
        public int? WorksheetNumber { get; set; }
        /// <summary>
        /// When set, every row gets this type, and the row's voucher type code is kept as read
        /// instead of being matched and cleared.
        /// </summary>
        public virtual VoucherType? OverrideVoucherType { get; set; } = null;
        /// <summary>
        /// Passed to the ExcelDataReader configuration in Read so that protected workbooks can be
        /// opened.
        /// </summary>
        public string ExcelFilePassword { get; set; }
        /// <summary>
        /// When true, rows whose invoice and voucher numbers are both empty are still read, and
        /// SetNumberFormatted is called without requiring a valid number.
        /// </summary>
        public bool IncludeEmptyInvoiceNumbers { get; set; }

        /// <summary>
        /// Compared case-insensitively against the start of the text in the first column (index 0),
        /// not against any mapped column.
        /// </summary>
        public string SkipRowsStartingWith { get; set; }

        /// <summary>
        /// Zero-based column index. Null means unmapped until ReadHeaders looks for a matching
        /// header.
        /// </summary>
        public int? CustomerNumberColumn { get; set; }
        /// <summary>
        /// Letter form of CustomerNumberColumn. Reading and writing go through Col, so setting "C"
        /// stores 2. Every ColumnName property below follows the same pattern for its own index.
        /// </summary>
        [Editable(false)]
        public string CustomerNumberColumnName
        {
            get
            {
                return Col(CustomerNumberColumn);
            }
            set
            {
                CustomerNumberColumn = Col(value);
            }
        }

        /// <summary>
        /// Used only when SetDebtor builds a new debtor, not when a debtor from Debtors is matched.
        /// </summary>
        public int? CustomerNameColumn { get; set; }
        [Editable(false)]
        public string CustomerNameColumnName
        {
            get
            {
                return Col(CustomerNameColumn);
            }
            set
            {
                CustomerNameColumn = Col(value);
            }
        }

        /// <summary>
        /// ReadHeaders detects first and last name columns, but they are read only in SetDebtor,
        /// and only copied when at least one of them has text.
        /// </summary>
        public int? FirstNameColumn { get; set; }
        [Editable(false)]
        public string FirstNameColumnName
        {
            get
            {
                return Col(FirstNameColumn);
            }
            set
            {
                FirstNameColumn = Col(value);
            }
        }

        public int? LastNameColumn { get; set; }
        [Editable(false)]
        public string LastNameColumnName
        {
            get
            {
                return Col(LastNameColumn);
            }
            set
            {
                LastNameColumn = Col(value);
            }
        }

 
        public int? VoucherTypeCodeColumn { get; set; }
        [Editable(false)]
        public string VoucherTypeCodeColumnName
        {
            get
            {
                return Col(VoucherTypeCodeColumn);
            }
            set
            {
                VoucherTypeCodeColumn = Col(value);
            }
        }

        /// <summary>
        /// Either this or InvoiceNumberColumn must be known once headers are read, or Read throws
        /// before any data row is processed.
        /// </summary>
        public int? VoucherNumberColumn { get; set; }
        [Editable(false)]
        public string VoucherNumberColumnName
        {
            get
            {
                return Col(VoucherNumberColumn);
            }
            set
            {
                VoucherNumberColumn = Col(value);
            }
        }

        public int? InvoiceNumberColumn { get; set; }
        [Editable(false)]
        public string InvoiceNumberColumnName
        {
            get
            {
                return Col(InvoiceNumberColumn);
            }
            set
            {
                InvoiceNumberColumn = Col(value);
            }
        }
        /// <summary>
        /// Required unless SkipRequireDateColumn is set. When it is unmapped or the cell is empty,
        /// the voucher date falls back to today.
        /// </summary>
        public int? InvoiceDateColumn { get; set; }
        [Editable(false)]
        public string InvoiceDateColumnName
        {
            get
            {
                return Col(InvoiceDateColumn);
            }
            set
            {
                InvoiceDateColumn = Col(value);
            }
        }
        /// <summary>
        /// An empty cell leaves DateDue null rather than giving it a default.
        /// </summary>
        public int? DueDateColumn { get; set; }
        [Editable(false)]
        public string DueDateColumnName
        {
            get
            {
                return Col(DueDateColumn);
            }
            set
            {
                DueDateColumn = Col(value);
            }
        }
        public int? CurrencyColumn { get; set; }
        [Editable(false)]
        public string CurrencyColumnName
        {
            get
            {
                return Col(CurrencyColumn);
            }
            set
            {
                CurrencyColumn = Col(value);
            }
        }
        /// <summary>
        /// Only two-character values are kept, upper-cased, so "nb" becomes "NB" and "nob" is
        /// stored as null.
        /// </summary>
        public int? LanguageCodeColumn { get; set; }
        [Editable(false)]
        public string LanguageCodeColumnName
        {
            get
            {
                return Col(LanguageCodeColumn);
            }
            set
            {
                LanguageCodeColumn = Col(value);
            }
        }
        /// <summary>
        /// Read with reader.GetBoolean into the voucher's CashInvoice flag.
        /// </summary>
        public int? CashInvoiceColumn { get; set; }
        [Editable(false)]
        public string CashInvoiceColumnName
        {
            get
            {
                return Col(CashInvoiceColumn);
            }
            set
            {
                CashInvoiceColumn = Col(value);
            }
        }
        public int? TextColumn { get; set; }
        [Editable(false)]
        public string TextColumnName
        {
            get
            {
                return Col(TextColumn);
            }
            set
            {
                TextColumn = Col(value);
            }
        }

        public int? RemainderColumn { get; set; }
        [Editable(false)]
        public string RemainderColumnName
        {
            get
            {
                return Col(RemainderColumn);
            }
            set
            {
                RemainderColumn = Col(value);
            }
        }

        /// <summary>
        /// Required unless SkipRequireAmountColumn is set. With that flag, an empty cell is read as
        /// 0.
        /// </summary>
        public int? AmountColumn { get; set; }
        [Editable(false)]
        public string AmountColumnName
        {
            get
            {
                return Col(AmountColumn);
            }
            set
            {
                AmountColumn = Col(value);
            }
        }

        public int? NetAmountColumn { get; set; }
        [Editable(false)]
        public string NetAmountColumnName
        {
            get
            {
                return Col(NetAmountColumn);
            }
            set
            {
                NetAmountColumn = Col(value);
            }
        }

        public int? VatAmountColumn { get; set; }
        [Editable(false)]
        public string VatAmountColumnName
        {
            get
            {
                return Col(VatAmountColumn);
            }
            set
            {
                VatAmountColumn = Col(value);
            }
        }

        /// <summary>
        /// Copied as text to the voucher's Kid without parsing.
        /// </summary>
        public int? KidColumn { get; set; }
        [Editable(false)]
        public string KidColumnName
        {
            get
            {
                return Col(KidColumn);
            }
            set
            {
                KidColumn = Col(value);
            }
        }
        public int? EmailAddressColumn { get; set; }
        [Editable(false)]
        public string EmailAddressColumnName
        {
            get
            {
                return Col(EmailAddressColumn);
            }
            set
            {
                EmailAddressColumn = Col(value);
            }
        }
        public int? AddressColumn { get; set; }
        [Editable(false)]
        public string AddressColumnName
        {
            get
            {
                return Col(AddressColumn);
            }
            set
            {
                AddressColumn = Col(value);
            }
        }
        public int? Address2Column { get; set; }
        [Editable(false)]
        public string Address2ColumnName
        {
            get
            {
                return Col(Address2Column);
            }
            set
            {
                Address2Column = Col(value);
            }
        }

        public int? ZipCodeColumn { get; set; }
        [Editable(false)]
        public string ZipCodeColumnName
        {
            get
            {
                return Col(ZipCodeColumn);
            }
            set
            {
                ZipCodeColumn = Col(value);
            }
        }
        public int? CityColumn { get; set; }
        [Editable(false)]
        public string CityColumnName
        {
            get
            {
                return Col(CityColumn);
            }
            set
            {
                CityColumn = Col(value);
            }
        }
        public int? CountryColumn { get; set; }
        [Editable(false)]
        public string CountryColumnName
        {
            get
            {
                return Col(CountryColumn);
            }
            set
            {
                CountryColumn = Col(value);
            }
        }

        public int? PhoneColumn { get; set; }
        [Editable(false)]
        public string PhoneColumnName
        {
            get
            {
                return Col(PhoneColumn);
            }
            set
            {
                PhoneColumn = Col(value);
            }
        }

        public int? CellPhoneColumn { get; set; }
        [Editable(false)]
        public string CellPhoneColumnName
        {
            get
            {
                return Col(CellPhoneColumn);
            }
            set
            {
                CellPhoneColumn = Col(value);
            }
        }

        public int? OrganisationNumberColumn { get; set; }
        [Editable(false)]
        public string OrganisationNumberColumnName
        {
            get
            {
                return Col(OrganisationNumberColumn);
            }
            set
            {
                OrganisationNumberColumn = Col(value);
            }
        }

        public int? DebtorReferenceColumn { get; set; }
        [Editable(false)]
        public string DebtorReferenceColumnName
        {
            get
            {
                return Col(DebtorReferenceColumn);
            }
            set
            {
                DebtorReferenceColumn = Col(value);
            }
        }

        public int? SalesPersonColumn { get; set; }
        [Editable(false)]
        public string SalesPersonColumnName
        {
            get
            {
                return Col(SalesPersonColumn);
            }
            set
            {
                SalesPersonColumn = Col(value);
            }
        }

        public int? CustomerGroupColumn { get; set; }
        [Editable(false)]
        public string CustomerGroupColumnName
        {
            get
            {
                return Col(CustomerGroupColumn);
            }
            set
            {
                CustomerGroupColumn = Col(value);
            }
        }

        /// <summary>
        /// Applies to the voucher. NoDebtorMonitoringColumn below applies to the debtor built in
        /// SetDebtor.
        /// </summary>
        public int? NoMonitoringColumn { get; set; }
        [Editable(false)]
        public string NoMonitoringColumnName
        {
            get
            {
                return Col(NoMonitoringColumn);
            }
            set
            {
                NoMonitoringColumn = Col(value);
            }
        }
        public int? NoDebtorMonitoringColumn { get; set; }

        [Editable(false)]
        public string NoDebtorMonitoringColumnName
        {
            get
            {
                return Col(NoDebtorMonitoringColumn);
            }
            set
            {
                NoDebtorMonitoringColumn = Col(value);
            }
        }

        /// <summary>
        /// Stored as the voucher's ProjectName. ProjectCodeColumn below feeds ProjectCode.
        /// </summary>
        [DisplayName("Project Name Column")]
        public int? ProjectColumn { get; set; }
        [Editable(false)]
        public string ProjectColumnName
        {
            get
            {
                return Col(ProjectColumn);
            }
            set
            {
                ProjectColumn = Col(value);
            }
        }

        public int? ProjectCodeColumn { get; set; }
        [Editable(false)]
        public string ProjectCodeColumnName
        {
            get
            {
                return Col(ProjectCodeColumn);
            }
            set
            {
                ProjectCodeColumn = Col(value);
            }
        }

        public int? DepartmentColumn { get; set; }
        [Editable(false)]
        public string DepartmentColumnName
        {
            get
            {
                return Col(DepartmentColumn);
            }
            set
            {
                DepartmentColumn = Col(value);
            }
        }
        
        public int? DepartmentCodeColumn { get; set; }
        [Editable(false)]
        public string DepartmentCodeColumnName
        {
            get
            {
                return Col(DepartmentCodeColumn);
            }
            set
            {
                DepartmentCodeColumn = Col(value);
            }
        }

        /// <summary>
        /// ReadHeaders searches for none of the delivery columns, so they are only used when
        /// configured.
        /// </summary>
        public int? DeliveryAddress1Column { get; set; }
        [Editable(false)]
        public string DeliveryAddress1ColumnName
        {
            get
            {
                return Col(DeliveryAddress1Column);
            }
            set
            {
                DeliveryAddress1Column = Col(value);
            }
        }
        public int? DeliveryAddress2Column { get; set; }
        [Editable(false)]
        public string DeliveryAddress2ColumnName
        {
            get
            {
                return Col(DeliveryAddress2Column);
            }
            set
            {
                DeliveryAddress2Column = Col(value);
            }
        }

        public int? DeliveryZipCodeColumn { get; set; }
        [Editable(false)]
        public string DeliveryZipCodeColumnName
        {
            get
            {
                return Col(DeliveryZipCodeColumn);
            }
            set
            {
                DeliveryZipCodeColumn = Col(value);
            }
        }
        public int? DeliveryCityColumn { get; set; }
        [Editable(false)]
        public string DeliveryCityColumnName
        {
            get
            {
                return Col(DeliveryCityColumn);
            }
            set
            {
                DeliveryCityColumn = Col(value);
            }
        }

        /// <summary>
        /// The code column takes precedence. The name column is used only when the code cell is
        /// blank.
        /// </summary>
        public int? DeliveryCountryCodeColumn { get; set; }
        [Editable(false)]
        public string DeliveryCountryCodeColumnName
        {
            get
            {
                return Col(DeliveryCountryCodeColumn);
            }
            set
            {
                DeliveryCountryCodeColumn = Col(value);
            }
        }
        public int? DeliveryCountryNameColumn { get; set; }
        [Editable(false)]
        public string DeliveryCountryNameColumnName
        {
            get
            {
                return Col(DeliveryCountryNameColumn);
            }
            set
            {
                DeliveryCountryNameColumn = Col(value);
            }
        }
        public int? DeliveryNameColumn { get; set; }
        [Editable(false)]
        public string DeliveryNameColumnName
        {
            get
            {
                return Col(DeliveryNameColumn);
            }
            set
            {
                DeliveryNameColumn = Col(value);
            }
        }

        /// <summary>
        /// ReadHeaders never fills this or the other line columns, so they have to be configured.
        /// When the quantity cell is empty, TryGetSingleLine returns null for that row.
        /// </summary>
        [Description("If this column is specified, a new line will be created with the quantity and with calculated amounts based on the voucher. This must be specified to get lines.")]
        public int? LineQuantityColumn { get; set; }
        public int? LineProductNumberColumn { get; set; }

        [Editable(false)]
        public string LineQuantityColumnName
        {
            get
            {
                return Col(LineQuantityColumn);
            }
            set
            {
                LineQuantityColumn = Col(value);
            }
        }

        /// <summary>
        /// When empty, TryGetSingleLine derives the unit price from the net amount if the line has
        /// one.
        /// </summary>
        public int? LineNetUnitPriceColumn { get; set; }
        [Editable(false)]
        public string LineNetUnitPriceColumnName
        {
            get
            {
                return Col(LineNetUnitPriceColumn);
            }
            set
            {
                LineNetUnitPriceColumn = Col(value);
            }
        }

        /// <summary>
        /// Parsed again for every row in ToVoucher. Each line is split on "=&gt;" and both sides
        /// are trimmed, so a carriage return left by Windows line endings is removed.
        /// </summary>
        [Description("Format (one per line): [column label] => [custom property name]. Example: AB => DeliveryCustomerNumber")]
        [TextArea]
        public string CustomPropertiesColumns { get; set; }

        [DisplayName("Do not require Date column")]
        public bool SkipRequireDateColumn { get; set; }

        [DisplayName("Do not require Amount column")]
        public bool SkipRequireAmountColumn { get; set; }


        /// <summary>
        /// Known debtors, matched by Number against the customer number cell. A match is attached
        /// instead of building a debtor from the row's columns. When the list is null, every row
        /// builds its own debtor.
        /// </summary>
        public List<IDebtor> Debtors { get; set; }

        /// <summary>
        /// Returns the vouchers in sheet order. A failure in any row stops the read and surfaces as
        /// an exception naming that row, so no partial list is returned.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var vouchers = new List<IVoucher>();
            // Only the OpenXml reader is created, so the stream must be an .xlsx workbook. The
            // reader is disposed when the loop ends.
            using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream, new ExcelReaderConfiguration()
            {
                FallbackEncoding = Encoding.Default,
                Password = ExcelFilePassword,
            }))
            {
                // Index of the last row consumed. It starts before the first row.
                var rowIndex = -1;
                // Skips the rows before the header, or before the data when there is no header.
                // Example: with StartRowIndex 3 and headers, the loop stops at rowIndex 1. The
                // header is then read at index 2, and data starts at index 3. The index is tested
                // before Read, so no extra row is consumed.
                while (rowIndex < StartRowIndex - Convert.ToInt16(HasHeaders) - 1 && reader.Read())
                    rowIndex++;

                // The header row is consumed here, so the data loop begins on the row after it.
                if (HasHeaders == true)
                {
                    rowIndex++;
                    reader.Read();
                    ReadHeaders(reader);
                }

                // These checks run after header detection, so configured and detected columns both
                // count. The messages come from Translations.
                if (InvoiceNumberColumn == null && VoucherNumberColumn == null)
                    throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.InvoiceNumber));
                if (!SkipRequireDateColumn && InvoiceDateColumn == null)
                    throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Date));
                if (!SkipRequireAmountColumn && AmountColumn == null)
                    throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Amount));
                // Upper bound on the row index, so the read cannot run past a million rows. With
                // HasFooter the sheet's last row is the footer and is not read.
                while (reader.Read() && rowIndex < 1000000 && !(HasFooter && rowIndex + 1 == reader.RowCount - 1))
                {
                    // rowIndex now names the zero-based row just read, the same value the footer
                    // test compared with RowCount - 1. Example: with RowCount 10 and HasFooter,
                    // after index 8 is processed the next Read reaches index 9. The test matches
                    // and the loop ends without processing it.
                    rowIndex++;
                    try
                    {
                        var cells = reader.GetCells().ToArray();

                        // Column 0 is compared whatever the mapping is. A null first cell becomes
                        // an empty string through Convert.ToString before the comparison.
                        if (SkipRowsStartingWith != null && Convert.ToString(reader.GetValue(0)).ToLower().StartsWith(SkipRowsStartingWith.ToLower()))
                            continue;

                        // Rows where every cell is blank are skipped, so gaps inside the data do
                        // not end the read.
                        if (cells.All(c => c.Item2.IsNullOrWhiteSpace()))
                            continue;

                        var invoiceNumber = reader.GetString(InvoiceNumberColumn);
                        var voucherNumber = reader.GetString(VoucherNumberColumn);
                        // Leading zeros are trimmed before the emptiness test, so "000" counts as
                        // empty. Example: invoice "000" with no voucher number skips the row,
                        // while invoice "0012" is kept.
                        if (!IncludeEmptyInvoiceNumbers && string.IsNullOrEmpty((invoiceNumber ?? "").TrimStart('0')) && string.IsNullOrEmpty((voucherNumber ?? "").TrimStart('0')))
                            continue;

                        // ToVoucher runs first, so MapAdditionalColumnsToVoucher sees a filled
                        // voucher. The formatted number is only set after that hook.
                        var voucher = ToVoucher(invoiceNumber, reader);
                        MapAdditionalColumnsToVoucher(reader, voucher);
                        var numberFormatted = GetNumberFormatted != null ? GetNumberFormatted(reader, voucherNumber, invoiceNumber) : voucherNumber.GetValueOrDefault(invoiceNumber);
                        voucher.SetNumberFormatted(numberFormatted, requireValidNumber: !IncludeEmptyInvoiceNumbers);

                        // SingleOrDefault throws if two debtors share the customer number, and the
                        // catch below turns that into a row error. The customer number cell is
                        // read again for each debtor compared.
                        var debtor = Debtors?.SingleOrDefault(d => d.Number == reader.GetString(CustomerNumberColumn));
                        if (debtor == null)
                        {
                            SetDebtor(voucher, reader);
                        }
                        else
                        {
                            // AsDebtor converts the matched IDebtor. SetDebtor and the address
                            // columns are not used for this row.
                            voucher.Debtor = debtor.AsDebtor();
                        }

                        // Runs last, after the debtor is attached, so an override sees the
                        // complete voucher.
                        OnInvoiceRead(voucher, reader);

                        vouchers.Add(voucher);
                    }
                    catch (Exception e)
                    {
                        // rowIndex counts every row consumed from the top of the sheet, including
                        // skipped ones. Adding one gives the row's one-based position in the
                        // sheet.
                        throw new Exception("Failed to read invoices at row " + (rowIndex + 1), e);
                    }
                }
            }

            return vouchers;
        }

        /// <summary>
        /// Hook for subclasses. The default does nothing.
        /// </summary>
        protected virtual void OnInvoiceRead(Voucher voucher, IExcelDataReader reader)
        {
        }

        /// <summary>
        /// Builds the voucher from the current row in this order: scalar cells, then the optional
        /// line, then the amount back-fill from that line, then the custom properties.
        /// </summary>
        private Voucher ToVoucher(string invoiceNumber, IExcelDataReader reader)
        {
            var voucherTypeCode = reader.GetString(VoucherTypeCodeColumn);
            // Passed by ref because a recognized code is cleared to null, so VoucherTypeCode keeps
            // only codes that did not map to a known type.
            var voucherType = GetVoucherType(ref voucherTypeCode);
            var amount = reader.GetString(AmountColumn);
            // Only the skip flag turns a blank amount into zero. Otherwise the blank string goes
            // to ToDecimal unchanged.
            if (amount.IsNullOrEmpty() && SkipRequireAmountColumn)
                amount = "0";
            var languageCode = reader.GetString(LanguageCodeColumn);

            // An unrecognized voucher type falls back to the enum's default value through
            // GetValueOrDefault. NetAmount, VatAmount and Remainder are parsed inside TryCatch,
            // whose second lambda wraps the error in an exception naming the field.
            // SynchronizationReference gets a fresh Guid each time, so reading the same file twice
            // gives different references.
            var voucher = new Voucher
            {
                InvoiceNumber = invoiceNumber,
                Date = GetDate(reader, InvoiceDateColumn) ?? DateTime.Today,
                DateDue = GetDate(reader, DueDateColumn),
                Text = reader.GetString(TextColumn),
                NetAmount = TryCatch(() => reader.GetString(NetAmountColumn).ToDecimalNullable(NumberFormatProvider), e => new Exception("Failed to read NetAmount", e)),
                VatAmount = TryCatch(() => reader.GetString(VatAmountColumn).ToDecimalNullable(NumberFormatProvider), e => new Exception("Failed to read VatAmount", e)),
                Amount = amount.ToDecimal(NumberFormatProvider),
                Remainder = TryCatch(() => reader.GetString(RemainderColumn).ToDecimalNullable(NumberFormatProvider), e => new Exception("Failed to read Remainder", e)),
                Kid = reader.GetString(KidColumn),
                VoucherType = voucherType.GetValueOrDefault(),
                VoucherTypeCode = voucherTypeCode,
                DepartmentCode = reader.GetString(DepartmentCodeColumn),
                Department = reader.GetString(DepartmentColumn),
                ProjectCode = reader.GetString(ProjectCodeColumn),
                ProjectName = reader.GetString(ProjectColumn),
                Currency = reader.GetString(CurrencyColumn),
                LanguageCode = (languageCode != null && languageCode.Length == 2) ? languageCode.ToUpper() : null,
                NoMonitoring = reader.GetBoolean(NoMonitoringColumn),
                DebtorReference = reader.GetString(DebtorReferenceColumn),
                SalesPerson = reader.GetString(SalesPersonColumn),
                CashInvoice = reader.GetBoolean(CashInvoiceColumn),
                DeliveryAddress = GetDeliveryAddress(reader),
                SynchronizationReference = $"iizy-Excel-{Guid.NewGuid()}",
            };

            // Null when there is no quantity column or the quantity cell is empty, which skips the
            // back-fill below.
            voucher.Lines = TryGetSingleLine(reader, voucher);

            // The back-fill only touches empty totals: Amount when it is zero, NetAmount when it
            // is null or zero. Example: Amount 0, NetAmount 100, VatAmount 25 and a quantity give
            // a line Amount of 125, which becomes the voucher Amount.
            if (!voucher.Lines.IsNullOrEmpty())
            {
                var linesAmountSum = voucher.Lines.Sum(l => l.Amount);
                if (voucher.Amount == 0 && linesAmountSum.IsNotNullOrZero())
                    voucher.Amount = linesAmountSum.Value;
                var linesNetAmountSum = voucher.Lines.Sum(l => l.NetAmount);
                if (!voucher.NetAmount.IsNotNullOrZero() && linesNetAmountSum.IsNotNullOrZero())
                    voucher.NetAmount = linesNetAmountSum;
            }

            if(!CustomPropertiesColumns.IsNullOrEmpty())
            {
                // Example: "AB => DeliveryCustomerNumber" reads column index 27 and stores its
                // text under that name in voucher.Properties.
                var properties = CustomPropertiesColumns.Split('\n');
                foreach (var property in properties)
                {
                    var fields = property.Split("=>").Select(p => p.Trim()).ToArray();
                    // Lines without exactly one "=>" are ignored, including blank lines.
                    if(fields.Length == 2)
                    {
                        var col = Col(fields[0]);
                        var propName = fields[1];
                        var data = reader.GetString(col);
                        voucher.Properties = voucher.Properties.AddOrCreate(propName, data);
                    }
                }
            }

            return voucher;
        }
        /// <summary>
        /// Builds at most one product line from the row, starting from the voucher's own totals and
        /// text. The fill order matters. The unit price is derived from the net amount first. The
        /// net amount is derived from unit price times quantity only when it was missing. So
        /// neither calculation overwrites a value read from the sheet.
        /// </summary>
        private InvoiceLine[] TryGetSingleLine(IExcelDataReader reader, IVoucher voucher)
        {
            var quantity = reader.GetString(LineQuantityColumn).ToDecimalNullable(NumberFormatProvider);
            if (!quantity.HasValue)
                return null;

            var result = new InvoiceLine()
            {
                InvoiceLineType = InvoiceLineType.Product,
                Amount = voucher.Amount,
                NetAmount = voucher.NetAmount,
                VatAmount = voucher.VatAmount,
                NetUnitPrice = reader.GetString(LineNetUnitPriceColumn).ToDecimalNullable(NumberFormatProvider),
                Text = voucher.Text,
                Quantity = quantity,
                ProductNumber = reader.GetString(LineProductNumberColumn),
            };

            if (!result.NetUnitPrice.HasValue && result.NetAmount.HasValue)
                result.NetUnitPrice = result.GetNetUnitPrice();
            // When both the net amount and the unit price are missing, the nullable arithmetic
            // leaves NetAmount null.
            if (!result.NetAmount.HasValue)
                result.NetAmount = result.NetUnitPrice * result.Quantity - result.GetNetDiscountAmount(round: true);
            // A zero or missing amount is rebuilt as net plus VAT, each treated as 0 when null.
            if (result.Amount.GetValueOrDefault() == 0)
                result.Amount = result.NetAmount.GetValueOrDefault() + result.VatAmount.GetValueOrDefault();

            return new[] { result };
        }

        /// <summary>
        /// The AddressExtractor belongs to the whole reader, so its default country and country
        /// code are set from this reader's values before every extraction.
        /// </summary>
        private Address GetAddress(IExcelDataReader reader)
        {
            this.AddressExtractor.DefaultCountry = DefaultCountry;
            this.AddressExtractor.DefaultCountryCode = DefaultCountryCode;
            var address = AddressExtractor.GetAddress(reader.GetString(AddressColumn), reader.GetString(Address2Column), reader.GetString(ZipCodeColumn), reader.GetString(CityColumn), reader.GetString(CountryColumn));

            return address.AsAddress();
        }

        /// <summary>
        /// Returns null instead of an empty address, so vouchers with no delivery data carry no
        /// delivery address.
        /// </summary>
        private Address GetDeliveryAddress(IExcelDataReader reader)
        {
            this.AddressExtractor.DefaultCountry = DefaultCountry;
            this.AddressExtractor.DefaultCountryCode = DefaultCountryCode;
            var address = AddressExtractor.GetAddress(reader.GetString(DeliveryAddress1Column), reader.GetString(DeliveryAddress2Column), reader.GetString(DeliveryZipCodeColumn), reader.GetString(DeliveryCityColumn), reader.GetString(DeliveryCountryCodeColumn).IfNotNullOrWhiteSpace() ?? reader.GetString(DeliveryCountryNameColumn)).AsAddress();
            if (!address.IsNullOrEmpty(false))
                return address;
            return null;
        }

        /// <summary>
        /// Checks the code against the translated label and fixed English and Scandinavian
        /// spellings, in the order invoice, credit note, payment, interest note. Returns null when
        /// nothing matches, and the code is then left as read.
        /// </summary>
        private VoucherType? GetVoucherType(ref string voucherTypeCode)
        {
            // The code is not cleared on this path.
            if (OverrideVoucherType != null)
                return OverrideVoucherType;

            if (voucherTypeCode.EqualText(Translations.Invoice) || voucherTypeCode.EqualText("Invoice") || voucherTypeCode.EqualText("Faktura"))
            {
                voucherTypeCode = null;
                return VoucherType.Invoice;
            }
            if (voucherTypeCode.EqualText(Translations.CreditNote) || voucherTypeCode.EqualText("Creditnote") || voucherTypeCode.EqualText("Kreditnota"))
            {
                voucherTypeCode = null;
                return VoucherType.CreditNote;
            }
            if (voucherTypeCode.EqualText(Translations.Payment) || voucherTypeCode.EqualText("Payment") || voucherTypeCode.EqualText("Betaling"))
            {
                voucherTypeCode = null;
                return VoucherType.Payment;

            }
            if (voucherTypeCode.EqualText(Translations.InterestNote) || voucherTypeCode.EqualText("InterestNote") || voucherTypeCode.EqualText("Rentenota"))
            {
                voucherTypeCode = null;
                return VoucherType.InterestNote;
            }

            return null;
        }

        /// <summary>
        /// Builds a fresh debtor from the row's customer columns. It is used only when Debtors has
        /// no match.
        /// </summary>
        private void SetDebtor(Voucher voucher, IExcelDataReader reader)
        {
            this.AddressExtractor.DefaultCountry = DefaultCountry;
            this.AddressExtractor.DefaultCountryCode = DefaultCountryCode;
            voucher.Debtor = new Debtor
            {
                Address = GetAddress(reader),
                Number = reader.GetString(CustomerNumberColumn),
                Name = reader.GetString(CustomerNameColumn),
                NoMonitoring = reader.GetBoolean(NoDebtorMonitoringColumn),
                Email = reader.GetString(EmailAddressColumn),
                Phone = reader.GetString(PhoneColumn),
                OrganisationNumber = reader.GetString(OrganisationNumberColumn),
                CustomerGroup = reader.GetString(CustomerGroupColumn),
                CellPhone = reader.GetString(CellPhoneColumn),
            };

            var firstName = reader.GetString(FirstNameColumn);
            var lastName = reader.GetString(LastNameColumn);
            // The name parts are set only when at least one of them has text. Otherwise the debtor
            // keeps its defaults.
            if (!firstName.IsNullOrEmpty() || !lastName.IsNullOrEmpty())
            {
                voucher.Debtor.FirstName = firstName;
                voucher.Debtor.LastName = lastName;
            }
        }

        /// <summary>
        /// Returns null when the column is unmapped or the cell text is empty. Otherwise it hands
        /// off to the non-nullable overload.
        /// </summary>
        private DateTime? GetDate(IExcelDataReader reader, int? column)
        {
            if (!column.HasValue)
                return null;
            if (reader.GetString(column).IsNullOrEmpty())
                return null;
            return GetDate(reader, column.Value);
        }

        /// <summary>
        /// Tries three readings in turn. First the cell text is parsed with DateFormat, or with a
        /// general parse when no format is set. Then the reader's typed DateTime is tried. Last,
        /// the cell is read as an OLE Automation serial number through FromOADate. If that also
        /// fails, its exception reaches the row handler in Read.
        /// </summary>
        private DateTime GetDate(IExcelDataReader reader, int column)
        {
            try
            {
                return !DateFormat.IsNullOrEmpty()
                    ? reader.GetString(column).ParseDateExact(DateFormat)
                    : reader.GetString(column).ParseDate();
            }
            catch
            {
                try
                {
                    return reader.GetDateTime(column);
                }
                catch
                {
                    return DateTime.FromOADate(reader.GetDouble(column));
                }
            }
        }

        /// <summary>
        /// Called once, with the reader on the header row. Each column that is still unmapped is
        /// looked up by its translated label followed by fixed spellings. Order matters where one
        /// lookup's flag depends on an earlier result: DepartmentCode comes before Department, and
        /// NoDebtorMonitoring before NoMonitoring.
        /// </summary>
        private void ReadHeaders(IExcelDataReader reader)
        {
            if (!CustomerNumberColumn.HasValue)
                CustomerNumberColumn = GetColumnIndex(reader, true, Translations.CustomerNumber, "Kundenummer", "Kundenr", "CustomerNumber", "Supplier No", "Supplier Nu", "Vendor No", "Vendor Nu", "Leverandørnummer", "Leverandørnr", "Kundennummer", "Kundennr", "Kundn", "Debitorn");
            if (!CustomerNameColumn.HasValue)
                CustomerNameColumn = GetColumnIndex(reader, false, Translations.Customer, "Kunde", "Kundenavn", "CustomerName", "Name", "Navn", "Kund", "Namn", "Leverandør", "Leverandørnavn", "Debitor navn", "SupplierName", "VendorName", "Debitor.Navn");
            if (!FirstNameColumn.HasValue)
                FirstNameColumn = GetColumnIndex(reader, false, "Fornavn", "First Name");
            if (!LastNameColumn.HasValue)
                LastNameColumn = GetColumnIndex(reader, false, "Etternavn", "Last Name");
            if (!VoucherNumberColumn.HasValue)
                VoucherNumberColumn = GetColumnIndex(reader, true, Translations.VoucherNumber, "Bilagsn", "Vouchern", "Voucher N", "Belegn", "Kupongn");
            if (!InvoiceNumberColumn.HasValue)
                InvoiceNumberColumn = GetColumnIndex(reader, true, Translations.InvoiceNumber, "Fakturan", "Fakturanummer", "InvoiceNumber", "InvoiceNo", "Rechnungsn");
            if (!InvoiceDateColumn.HasValue)
                InvoiceDateColumn = GetColumnIndex(reader, true, Translations.Date, Translations.InvoiceDate, Translations.VoucherDate, "Bilagsdato", "InvoiceDate", "Fakturadato", "Dato", "Rechnungsd", "Date", "Datum", "Fakturadatum");
            if (!DueDateColumn.HasValue)
                DueDateColumn = GetColumnIndex(reader, true, Translations.DueDate, "DueDate", "Forf", "Fällig", "Farfallo", "Förfallo");
            if (!TextColumn.HasValue)
                TextColumn = GetColumnIndex(reader, true, Translations.Text, Translations.Description, "Fritekst", "Tekst", "Text", "Beskrivelse", "Description", "Beschreibung", "Beskrivning");
            if (!AmountColumn.HasValue)
                AmountColumn = GetColumnIndex(reader, false, Translations.Amount, "Amount", "Beløp", "Fakturabeløp", "Hovedkrav", "Totalt", "Betrag", "Summa");
            if (!NetAmountColumn.HasValue)
                NetAmountColumn = GetColumnIndex(reader, true, Translations.Net, "Net");
            if (!VatAmountColumn.HasValue)
                VatAmountColumn = GetColumnIndex(reader, false, Translations.Vat, "VAT", "VAT Amount", "MVA", "MVA-beløp", "Moms", "Momsbeløp", "USt.", "Umsatzsteuer");
            if (!RemainderColumn.HasValue)
                RemainderColumn = GetColumnIndex(reader, false, Translations.Remainder, "Remainder", "Saldo hovedkrav", "Utestående", "Saldo faktura", "Saldo", "Restbeløp", "Restanse", "Ausstehend", "Restbetrag", "Kvarvarande");
            if (!KidColumn.HasValue)
                KidColumn = GetColumnIndex(reader, true, Translations.KID, "Kid", "OCR");
            if (!EmailAddressColumn.HasValue)
                EmailAddressColumn = GetColumnIndex(reader, true, Translations.Email, "Email", "E-mail", "Epost", "E-post");
            if (!AddressColumn.HasValue)
                AddressColumn = GetColumnIndex(reader, false, Translations.Address, Translations.Address + " 1", "Address", "Adresse", "Fakturaadresse", "Address 1", "Adresse 1", "Adress", "Adress 1");
            if (!Address2Column.HasValue)
                Address2Column = GetColumnIndex(reader, false, Translations.Address + " 2", "Address 2", "Adresse 2", "Adress 2");
            if (!ZipCodeColumn.HasValue)
                ZipCodeColumn = GetColumnIndex(reader, true, Translations.PostalCode, "Postn", "Zip", "Postleitzahl", "PLZ");
            if (!CityColumn.HasValue)
                CityColumn = GetColumnIndex(reader, false, Translations.PostalCity, "Poststed", "Sted", "City", "Postal Code", "Ort");
            if (!CountryColumn.HasValue)
                CountryColumn = GetColumnIndex(reader, false, Translations.Country, "Land", "Landskode", "Country", "CountryCode", "Country Code");
            if (!VoucherTypeCodeColumn.HasValue)
                VoucherTypeCodeColumn = GetColumnIndex(reader, false, Translations.VoucherType, "VoucherType", "Bilagsart", "Belegart", "Kupongtyp");
            if (!DepartmentCodeColumn.HasValue)
                DepartmentCodeColumn = GetColumnIndex(reader, true, Translations.DepartmentCode, "Avdelingsnummer", "Department Code", "Department Number", "Abteilungsnummer", "Avdelningsnummer");
            // The flag passed to GetColumnIndex depends on whether a department code column was
            // found above.
            if (!DepartmentColumn.HasValue)
                DepartmentColumn = GetColumnIndex(reader, !DepartmentCodeColumn.HasValue, "Avdeling", "Department", "Abteilung", "Avdelning");
            if (!ProjectCodeColumn.HasValue)
                ProjectCodeColumn = GetColumnIndex(reader, true, Translations.ProjectCode, "Prosjektn", "Prosjektk", "ProjectN", "Project N", "ProjectC", "Project C", "Projektn");
            if (!ProjectColumn.HasValue)
                ProjectColumn = GetColumnIndex(reader, false, Translations.Project, "Prosjekt", "Project", "Projekt");
            if (!CurrencyColumn.HasValue)
                CurrencyColumn = GetColumnIndex(reader, false, Translations.Currency, "Valuta", "Currency", "Währung");
            if (!LanguageCodeColumn.HasValue)
                LanguageCodeColumn = GetColumnIndex(reader, true, Translations.LanguageCode, "Language", "Culture", "Språk", "Sprache");
            if (!CashInvoiceColumn.HasValue)
                CashInvoiceColumn = GetColumnIndex(reader, false, Translations.CashInvoice, "Kontantfaktura", "CashInvoice", "Cash Invoice", "Barrechnung");
            if (!PhoneColumn.HasValue)
                PhoneColumn = GetColumnIndex(reader, true, Translations.Phone, "Telefon", "Phone");
            if (!CellPhoneColumn.HasValue)
                CellPhoneColumn = GetColumnIndex(reader, true, Translations.Cellphone, "Mobiltelefon", "Cellphone", "Tlf mob");
            if (!OrganisationNumberColumn.HasValue)
                OrganisationNumberColumn = GetColumnIndex(reader, true, Translations.OrganisationNumber, Translations.OrgNo, "Organisasjon", "Org n", "Organisation", "Organization", "Org.-Nr.", "Organisationsnummer", "USt.-ID");
            if (!NoDebtorMonitoringColumn.HasValue)
                NoDebtorMonitoringColumn = GetColumnIndex(reader, false, Translations.NoMonitoring + " (" + Translations.Debtor + ")", "Ingen oppfølging (Debitor)", "No Monitoring (Debtor)", "Kein Monitoring (Debitor)", "Ingen bevakning (Gäldenär)");
            // The flag likewise depends on whether the debtor-level monitoring column was found
            // just above.
            if (!NoMonitoringColumn.HasValue)
                NoMonitoringColumn = GetColumnIndex(reader, !NoDebtorMonitoringColumn.HasValue, Translations.NoMonitoring, "Ingen oppfølging", "Ingen oppfølging (Faktura)", "No Monitoring", "NoMonitoring", "Kein Monitoring (Rechnung)", "No Monitoring (Invoice)", "Ingen bevakning (Faktura)");
            if (!DebtorReferenceColumn.HasValue)
                DebtorReferenceColumn = GetColumnIndex(reader, true, Translations.DebtorReference, "Debtor Reference", "Deres ref", "Your ref", "Debitorenzeichen", "Gäldenärens referens");
            if (!SalesPersonColumn.HasValue)
                SalesPersonColumn = GetColumnIndex(reader, true, Translations.SalesPerson, "Selger", "Sales P", "Verkäufer", "Säljare");
            if (!CustomerGroupColumn.HasValue)
                CustomerGroupColumn = GetColumnIndex(reader, false, Translations.CustomerGroup, "Kundegruppe", "Customer Group");

            // Runs after the built-in lookups, so subclasses can add mappings or replace them.
            ReadAdditionalHeaders(reader);
        }

        /// <summary>
        /// Hook called for each row right after ToVoucher. The default does nothing.
        /// </summary>
        public virtual void MapAdditionalColumnsToVoucher(IExcelDataReader reader, Voucher voucher)
        {
        }

        /// <summary>
        /// Hook called at the end of ReadHeaders while the reader is still on the header row. The
        /// default does nothing.
        /// </summary>
        public virtual void ReadAdditionalHeaders(IExcelDataReader reader)
        {
        }
    }
}
