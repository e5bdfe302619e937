/*
 * Turns one worksheet of an Excel workbook into a list of vouchers, one per data row. Read(Stream)
 * loads the workbook and picks a visible worksheet. Read(Worksheet) then runs ReadHeaders, which
 * fills any column index still unset by matching header texts, checks that the number, date and
 * amount columns are known, and walks the data rows. Each kept row is mapped to a Voucher and
 * linked either to a debtor from Debtors or to one built by SetDebtor. It is then passed to
 * OnInvoiceRead before being collected. Column properties set before reading take precedence,
 * since ReadHeaders only fills nulls.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class GenericExcelInvoiceFileReader : InfragisticsGenericExcelFileReaderBase, IInvoiceFileReader
    {
        [Description(@"First column with data")]
        public int StartColumnIndex { get; set; }

        /// <summary>
        /// When true, the row loop stops one row earlier, so the last row is not read as a voucher.
        /// </summary>
        public bool HasFooter { get; set; }

        /// <summary>
        /// One-based position among the visible worksheets; null means the first.
        /// </summary>
        public int? WorksheetNumber { get; set; }

        /// <summary>
        /// When false, rows whose invoice and voucher numbers are both empty or all zeros are
        /// skipped. The negated flag is also passed to SetNumberFormatted.
        /// </summary>
        public bool IncludeEmptyInvoiceNumbers { get; set; }

        /// <summary>
        /// Compared case-insensitively with the start of the cell at StartColumnIndex; matching
        /// rows are skipped.
        /// </summary>
        public string SkipRowsStartingWith { get; set; }

        /// <summary>
        /// Zero-based column indexes; any left null is looked up from the header row when
        /// HasHeaders is true.
        /// </summary>
        public int? CustomerNumberColumn { get; set; }

        public int? CustomerNameColumn { get; set; }

        public int? CustomerNameColumn2 { get; set; }

        public int? VoucherTypeCodeColumn { get; set; }

        public int? VoucherNumberColumn { get; set; }

        public int? InvoiceNumberColumn { get; set; }

        public int? InvoiceDateColumn { get; set; }

        public int? DueDateColumn { get; set; }

        public int? CurrencyColumn { get; set; }

        public int? LanguageCodeColumn { get; set; }

        public int? CashInvoiceColumn { get; set; }

        public int? TextColumn { get; set; }

        public int? NetAmountColumn { get; set; }

        public int? VatAmountColumn { get; set; }

        public int? AmountColumn { get; set; }

        public int? RemainderColumn { get; set; }

        public int? KidColumn { get; set; }

        public int? EmailAddressColumn { get; set; }

        public int? AddressColumn { get; set; }

        public int? Address2Column { get; set; }

        public int? ZipCodeColumn { get; set; }

        public int? CityColumn { get; set; }

        public int? CountryColumn { get; set; }

        public int? PhoneColumn { get; set; }

        public int? CellPhoneColumn { get; set; }

        public int? OrganisationNumberColumn { get; set; }

        public int? DebtorReferenceColumn { get; set; }

        public int? SalesPersonColumn { get; set; }

        public int? CustomerGroupColumn { get; set; }

        public int? NoMonitoringColumn { get; set; }

        public int? NoDebtorMonitoringColumn { get; set; }

        public int? ProjectCodeColumn { get; set; }

        [DisplayName("Project Name Column")]
        public int? ProjectColumn { get; set; }

        public int? DepartmentCodeColumn { get; set; }

        public int? DepartmentColumn { get; set; }

        /// <summary>
        /// A row whose customer number equals a debtor's Number reuses that debtor. If two debtors
        /// share the number, SingleOrDefault throws and the row fails.
        /// </summary>
        public List<IDebtor> Debtors { get; set; }

        /// <summary>
        /// Passed to every GetDecimal call for the amount columns.
        /// </summary>
        public IFormatProvider NumberFormatProvider { get; set; }

        public GenericExcelInvoiceFileReader(AddressExtractor addressExtractor) : base(addressExtractor)
        {
        }

        /// <summary>
        /// Creates its own AddressExtractor.
        /// </summary>
        public GenericExcelInvoiceFileReader() : this(new AddressExtractor())
        {
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var workbook = Workbook.Load(stream);
            // WorksheetNumber is one-based, so the default 1 maps to index 0 of the visible
            // sheets.
            var worksheetNumber = WorksheetNumber ?? 1;
            var worksheet = workbook.GetVisibleWorkSheetByIndex(worksheetNumber - 1);

            // A number past the last visible sheet yields null here and stops the read with an
            // exception naming that number.
            if (worksheet == null)
            {
                throw new Exception("Failed to get worksheet " + worksheetNumber);
            }

            return Read(worksheet);
        }

        protected virtual IEnumerable<IVoucher> Read(Worksheet worksheet)
        {
            var rows = worksheet.Rows;

            // Only true reads headers; false and null leave the column properties exactly as
            // configured.
            if (HasHeaders == true)
            {
                var row = rows[HeaderRowIndex];

                ReadHeaders(row.Cells);
            }

            // Either an invoice number column or a voucher number column is enough, while the date
            // and amount columns are both required.
            if (!(InvoiceNumberColumn ?? VoucherNumberColumn).HasValue)
            {
                throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.InvoiceNumber));
            }

            int invoiceDateColumn;
            if (InvoiceDateColumn.HasValue)
            {
                invoiceDateColumn = InvoiceDateColumn.Value;
            }
            else
            {
                throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Date));
            }

            if (!AmountColumn.HasValue)
            {
                throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Amount));
            }

            var invoices = new List<IVoucher>();
            int rowCount = rows.Count();

            // Offset adds back the empty top rows that Rows does not enumerate, and a footer
            // removes one. Example: with 10 enumerated rows, Offset 2, HasFooter true and
            // StartRowIndex 1, the loop reads indexes 1 to 10.
            for (var i = StartRowIndex; i < rowCount - (HasFooter ? 1 : 0) + Offset; i++)
            {
                try
                {
                    var cells = rows[i].Cells;

                    // Both sides are lower-cased, so a SkipRowsStartingWith of "Sum" also skips a
                    // row beginning "SUM total".
                    if (SkipRowsStartingWith != null && cells.GetValue(StartColumnIndex).ToLower().StartsWith(SkipRowsStartingWith.ToLower()))
                    {
                        continue;
                    }

                    // Check if all cells are empty
                    if (cells.All(c => c.Value?.ToString().IsNullOrWhiteSpace() ?? true))
                    {
                        continue;
                    }

                    var invoiceNumber = cells.GetValue(InvoiceNumberColumn);
                    var voucherNumber = cells.GetValue(VoucherNumberColumn);

                    // TrimStart('0') treats numbers made only of zeros as empty. With "000" in
                    // both columns the row is skipped unless IncludeEmptyInvoiceNumbers is set.
                    if (IncludeEmptyInvoiceNumbers == false && string.IsNullOrEmpty(invoiceNumber.TrimStart('0')) && string.IsNullOrEmpty(voucherNumber.TrimStart('0')))
                    {
                        continue;
                    }

                    // Read once because it is used both as Remainder and as the fallback for
                    // Amount.
                    var invoiceRemainder = cells.GetDecimal(RemainderColumn, NumberFormatProvider);

                    var voucherTypeCode = cells.GetValue(VoucherTypeCodeColumn);
                    // A known type name, either the current translation or one of the listed fixed
                    // spellings, sets the enum and clears the code. Any other text stays in
                    // VoucherTypeCode, and VoucherType then gets the enum's default value.
                    VoucherType? voucherType = null;
                    if (voucherTypeCode.EqualText(Translations.Invoice) || voucherTypeCode.EqualText("Invoice") || voucherTypeCode.EqualText("Faktura"))
                    {
                        voucherType = VoucherType.Invoice;
                        voucherTypeCode = null;
                    }
                    else if (voucherTypeCode.EqualText(Translations.CreditNote) || voucherTypeCode.EqualText("Creditnote") || voucherTypeCode.EqualText("Kreditnota"))
                    {
                        voucherType = VoucherType.CreditNote;
                        voucherTypeCode = null;
                    }
                    else if (voucherTypeCode.EqualText(Translations.Payment) || voucherTypeCode.EqualText("Payment") || voucherTypeCode.EqualText("Betaling"))
                    {
                        voucherType = VoucherType.Payment;
                        voucherTypeCode = null;
                    }
                    else if (voucherTypeCode.EqualText(Translations.InterestNote) || voucherTypeCode.EqualText("InterestNote") || voucherTypeCode.EqualText("Rentenota"))
                    {
                        voucherType = VoucherType.InterestNote;
                        voucherTypeCode = null;
                    }

                    // Date falls back to today when the cell gives no date. Amount falls back to
                    // the remainder and then to 0, so a row with an empty amount and Remainder 150
                    // gets Amount 150. Each row gets a new GUID-based SynchronizationReference.
                    var invoice = new Voucher
                    {
                        InvoiceNumber = invoiceNumber,
                        Date = cells.TryGetDate(invoiceDateColumn, dateFormat: DateFormat) ?? DateTime.Today,
                        DateDue = cells.TryGetDate(DueDateColumn, dateFormat: DateFormat),
                        Text = cells.GetValue(TextColumn),
                        NetAmount = cells.GetDecimal(NetAmountColumn, NumberFormatProvider),
                        VatAmount = cells.GetDecimal(VatAmountColumn, NumberFormatProvider),
                        Amount = cells.GetDecimal(AmountColumn, NumberFormatProvider) ?? invoiceRemainder ?? 0,
                        Remainder = invoiceRemainder,
                        Kid = cells.GetValue(KidColumn),
                        VoucherTypeCode = voucherTypeCode,
                        Department = cells.GetValue(DepartmentColumn),
                        DepartmentCode = cells.GetValue(DepartmentCodeColumn),
                        ProjectCode = cells.GetValue(ProjectCodeColumn),
                        ProjectName = cells.GetValue(ProjectColumn),
                        Currency = cells.GetValue(CurrencyColumn),
                        LanguageCode = cells.GetValue(LanguageCodeColumn),
                        VoucherType = voucherType.GetValueOrDefault(),
                        NoMonitoring = cells.GetValue(NoMonitoringColumn).ToBooleanNullable(),
                        DebtorReference = cells.GetValue(DebtorReferenceColumn),
                        SalesPerson = cells.GetValue(SalesPersonColumn),
                        CashInvoice = cells.GetValue(CashInvoiceColumn).ToBooleanNullable(),
                        SynchronizationReference = "iizy-xlsx-" + Guid.NewGuid()
                    };

                    // Passes the voucher number with the invoice number as its default.
                    invoice.SetNumberFormatted(voucherNumber.GetValueOrDefault(invoiceNumber), !IncludeEmptyInvoiceNumbers);

                    // A debtor found in Debtors is converted through AsDebtor; otherwise a new
                    // debtor is built from the row's own columns.
                    var existingDebtor = Debtors?.SingleOrDefault(d => d.Number == cells.GetValue(CustomerNumberColumn));

                    if (existingDebtor != null)
                    {
                        invoice.Debtor = existingDebtor.AsDebtor();
                    }
                    else
                    {
                        SetDebtor(invoice, cells);
                    }

                    // The hook runs after the debtor is set and before the voucher is collected,
                    // so overrides see the complete voucher together with the row's cells.
                    OnInvoiceRead(invoice, cells);

                    invoices.Add(invoice);
                }
                catch (Exception e)
                {
                    // Any failure in a row, such as a duplicate debtor number, is rethrown with
                    // the zero-based row index, and the whole read stops there.
                    throw new Exception("Failed to read invoices at row index " + i, e);
                }
            }

            return invoices;
        }

        /// <summary>
        /// Does nothing by default; derived readers can read extra columns or adjust the voucher
        /// here.
        /// </summary>
        protected virtual void OnInvoiceRead(Voucher voucher, WorksheetCellCollection cells)
        {
        }

        protected virtual void SetDebtor(Voucher voucher, WorksheetCellCollection cells)
        {
            // The defaults are copied onto the shared extractor on every call, so a change to
            // DefaultCountry between reads takes effect on the next row.
            AddressExtractor.DefaultCountry = DefaultCountry;
            AddressExtractor.DefaultCountryCode = DefaultCountryCode;

            // The zip code is read as displayed, so the text keeps the cell's number formatting,
            // such as leading zeros. The two customer name columns are combined into one Name.
            voucher.Debtor = new Debtor
            {
                Address = AddressExtractor.GetAddress(cells.GetValue(AddressColumn), cells.GetValue(Address2Column), cells.GetValue(ZipCodeColumn, TextFormatMode.AsDisplayed), cells.GetValue(CityColumn), cells.GetValue(CountryColumn)).AsAddress(),
                Number = cells.GetValue(CustomerNumberColumn),
                Name = cells.GetValue(CustomerNameColumn).Append(cells.GetValue(CustomerNameColumn2)),
                Email = cells.GetValue(EmailAddressColumn),
                OrganisationNumber = cells.GetValue(OrganisationNumberColumn),
                NoMonitoring = cells.GetValue(NoDebtorMonitoringColumn).ToBooleanNullable(),
                Phone = cells.GetValue(PhoneColumn),
                CellPhone = cells.GetValue(CellPhoneColumn),
                CustomerGroup = cells.GetValue(CustomerGroupColumn)
            };
        }

        /// <summary>
        /// Fills each still-null column by matching header cells against candidate names, trying
        /// the translated name first. Prefix matching (true) lets short stems like "Fakturan" or
        /// "Forf" catch longer headers. Under exact matching (false), forms such as "Saldo" and
        /// "Saldo hovedkrav" must be listed separately because neither matches the other.
        /// </summary>
        private void ReadHeaders(ICollection<WorksheetCell> row)
        {
            if (CustomerNumberColumn == null)
            {
                CustomerNumberColumn = GetColumnIndex(row, true, Translations.CustomerNumber, "Kundenummer", "Kundenr", "CustomerNumber", "Supplier No", "Supplier Nu", "Vendor No", "Vendor Nu", "Leverandørnummer", "Leverandørnr", "Debitor.Nummer", "Kundennummer", "Kundennr", "Kundn");
            }

            if (CustomerNameColumn == null)
            {
                CustomerNameColumn = GetColumnIndex(row, false, Translations.Customer, "Kunde", "Kundenavn", "CustomerName", "Name", "Navn", "Kund", "Namn", "Leverandør", "Leverandørnavn", "SupplierName", "VendorName", "Debitor.Navn");
            }

            if (VoucherNumberColumn == null)
            {
                // Spaces are removed before matching, so "Voucher N" and "Vouchern" compare the
                // same.
                VoucherNumberColumn = GetColumnIndex(row, true, Translations.VoucherNumber, "Bilagsn", "Vouchern", "Voucher N", "Belegn", "Kupongn");
            }

            if (InvoiceNumberColumn == null)
            {
                InvoiceNumberColumn = GetColumnIndex(row, true, Translations.InvoiceNumber, "Fakturan", "Fakturanummer", "InvoiceNumber", "InvoiceNo", "Rechnungsn");
            }

            if (InvoiceDateColumn == null)
            {
                InvoiceDateColumn = GetColumnIndex(row, true, Translations.VoucherDate, "Bilagsdato", "Date", "InvoiceDate", "Fakturadato", "Dato", "Datum", "Rechnungsd", "Fakturadatum");
            }

            if (DueDateColumn == null)
            {
                DueDateColumn = GetColumnIndex(row, true, Translations.DueDate, "DueDate", "Forf", "Fällig", "Farfallo", "Förfallo");
            }

            if (TextColumn == null)
            {
                TextColumn = GetColumnIndex(row, true, Translations.Text, Translations.Description, "Fritekst", "Tekst", "Text", "Beskrivelse", "Description", "Beschreibung", "Beskrivning");
            }

            if (NetAmountColumn == null)
            {
                // As a prefix, "Net" also matches headers such as "Net amount".
                NetAmountColumn = GetColumnIndex(row, true, Translations.Net, "Net");
            }

            if (VatAmountColumn == null)
            {
                VatAmountColumn = GetColumnIndex(row, false, Translations.Vat, "VAT", "VAT Amount", "MVA", "MVA-beløp", "Moms", "Momsbeløp", "USt.", "Umsatzsteuer");
            }

            if (AmountColumn == null)
            {
                // Matching is exact here, so a header such as "Amount incl. VAT" is not found.
                // Unless AmountColumn was set beforehand, the required-column check in Read then
                // fails.
                AmountColumn = GetColumnIndex(row, false, Translations.Amount, "Amount", "Beløp", "Fakturabeløp", "Hovedkrav", "Totalt", "Betrag", "Summa");
            }

            if (RemainderColumn == null)
            {
                RemainderColumn = GetColumnIndex(row, false, Translations.Remainder, "Remainder", "Saldo hovedkrav", "Utestående", "Saldo faktura", "Saldo", "Restbeløp", "Restanse", "Ausstehend", "Restbetrag", "Kvarvarande");
            }

            if (KidColumn == null)
            {
                // As a prefix, "Kid" also catches "KID-nummer".
                KidColumn = GetColumnIndex(row, true, Translations.KID, "Kid", "OCR");
            }

            if (EmailAddressColumn == null)
            {
                EmailAddressColumn = GetColumnIndex(row, true, Translations.Email, "Email", "E-mail", "Epost", "E-post");
            }

            if (AddressColumn == null)
            {
                // Exact matching keeps an "Address 2" header out of AddressColumn, leaving it for
                // Address2Column below.
                AddressColumn = GetColumnIndex(row, false, Translations.Address, Translations.Address + " 1", "Address", "Adresse", "Fakturaadresse", "Address 1", "Adresse 1", "Adress", "Adress 1");
            }

            if (Address2Column == null)
            {
                Address2Column = GetColumnIndex(row, false, Translations.Address + " 2", "Address 2", "Adresse 2", "Adress 2");
            }

            if (ZipCodeColumn == null)
            {
                ZipCodeColumn = GetColumnIndex(row, true, Translations.PostalCode, "Postn", "Zip", "Postleitzahl", "PLZ");
            }

            if (CityColumn == null)
            {
                CityColumn = GetColumnIndex(row, false, Translations.PostalCity, "Poststed", "Sted", "City", "Postal Code", "Ort");
            }

            if (CountryColumn == null)
            {
                CountryColumn = GetColumnIndex(row, false, Translations.Country, "Land", "Landskode", "Country", "CountryCode", "Country Code");
            }

            if (VoucherTypeCodeColumn == null)
            {
                VoucherTypeCodeColumn = GetColumnIndex(row, false, Translations.VoucherType, "VoucherType", "Bilagsart", "Belegart", "Kupongtyp");
            }

            if (DepartmentCodeColumn == null)
            {
                DepartmentCodeColumn = GetColumnIndex(row, true, Translations.DepartmentCode, "Avdelingsnummer", "Department Code", "Department Number", "Abteilungsnummer", "Avdelningsnummer");
            }

            if (DepartmentColumn == null)
            {
                // Prefix matching is used only when no department code column was found; otherwise
                // exact matching keeps "Department" from grabbing the code column.
                DepartmentColumn = GetColumnIndex(row, DepartmentCodeColumn == null, "Avdeling", "Department", "Abteilung", "Avdelning");
            }

            if (ProjectCodeColumn == null)
            {
                ProjectCodeColumn = GetColumnIndex(row, true, Translations.ProjectCode, "Prosjektn", "Prosjektk", "ProjectN", "Project N", "ProjectC", "Project C", "Projektn");
            }

            if (ProjectColumn == null)
            {
                ProjectColumn = GetColumnIndex(row, false, Translations.Project, "Prosjekt", "Project", "Projekt");
            }

            if (CurrencyColumn == null)
            {
                CurrencyColumn = GetColumnIndex(row, false, Translations.Currency, "Valuta", "Currency", "Währung");
            }

            if (LanguageCodeColumn == null)
            {
                LanguageCodeColumn = GetColumnIndex(row, true, Translations.LanguageCode, "Language", "Culture", "Språk", "Sprache");
            }

            if (CashInvoiceColumn == null)
            {
                CashInvoiceColumn = GetColumnIndex(row, false, Translations.CashInvoice, "Kontantfaktura", "CashInvoice", "Cash Invoice", "Barrechnung");
            }

            if (OrganisationNumberColumn == null)
            {
                // As a prefix, "Org" takes the first header that starts with those letters.
                OrganisationNumberColumn = GetColumnIndex(row, true, Translations.OrgNo, Translations.OrganisationNumber, "Org", "USt.-ID");
            }

            if (PhoneColumn == null)
            {
                PhoneColumn = GetColumnIndex(row, true, Translations.Phone, "Telefon", "Phone");
            }

            if (CellPhoneColumn == null)
            {
                CellPhoneColumn = GetColumnIndex(row, true, Translations.Cellphone, "Mobil", "Mob n", "Mobnr", "Mob. nr", "Mob.nr", "Cell Phone");
            }

            if (NoDebtorMonitoringColumn == null)
            {
                NoDebtorMonitoringColumn = GetColumnIndex(row, false, Translations.NoMonitoring + " (" + Translations.Debtor + ")", "Ingen oppfølging (Debitor)", "No Monitoring (Debtor)", "Kein Monitoring (Debitor)", "Ingen bevakning (Gäldenär)");
            }

            // The debtor-level column is resolved first. When it exists, the invoice-level names
            // are matched exactly, so "No Monitoring" cannot take the "No Monitoring (Debtor)"
            // header by prefix.
            if (NoMonitoringColumn == null)
            {
                NoMonitoringColumn = GetColumnIndex(row, NoDebtorMonitoringColumn == null, Translations.NoMonitoring, "Ingen oppfølging", "Ingen oppfølging (Faktura)", "No Monitoring", "NoMonitoring", "Kein Monitoring (Rechnung)", "No Monitoring (Invoice)", "Ingen bevakning (Faktura)");
            }

            if (DebtorReferenceColumn == null)
            {
                DebtorReferenceColumn = GetColumnIndex(row, true, Translations.DebtorReference, "Debtor Reference", "Deres ref", "Your ref", "Debitorenzeichen", "Gäldenärens referens");
            }

            if (SalesPersonColumn == null)
            {
                SalesPersonColumn = GetColumnIndex(row, true, Translations.SalesPerson, "Selger", "Sales P", "Verkäufer", "Säljare");
            }

            if (CustomerGroupColumn == null)
            {
                // Exact matching, so only headers equal to these names after lower-casing and
                // space removal are taken.
                CustomerGroupColumn = GetColumnIndex(row, false, Translations.CustomerGroup, "Kundegruppe", "Customer Group");
            }
        }
    }
}
