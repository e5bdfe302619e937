/*
 * Reads customer rows from an .xlsx workbook stream with ExcelDataReader and turns each non-empty
 * row into a Debtor with a number, name and address. Column positions come from the configured
 * properties; when HasHeaders is true, ReadHeaders fills any still-unset column from the header
 * row just above StartRowIndex, so explicit settings win over detection. Read then walks the data
 * rows forward once and builds each address in one of two ways: it joins the cells listed in
 * ExtractAddressColumns and parses them with the AddressExtractor, or it reads separate address
 * columns. Missing country data falls back to the base class defaults, and any failing row aborts
 * the whole read.
 */
using ExcelDataReader;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class GenericExcel2007DebtorFileReader : ExcelDataReaderGenericExcelFileReaderBase, IDebtorFileReader
    {
        public GenericExcel2007DebtorFileReader(AddressExtractor addressExtractor)
            : base(addressExtractor) { }

        public int? CustomerNumberColumn { get; set; }

        public int? CustomerNameColumn { get; set; }

        public string ExtractAddressColumns { get; set; }

        public int? Address1Column { get; set; }

        public int? Address2Column { get; set; }

        public int? ZipCodeColumn { get; set; }

        public int? CityColumn { get; set; }

        public int? CountryCodeColumn { get; set; }

        public int? PhoneColumn { get; set; }

        public List<IDebtor> Debtors { get; set; }

        public IEnumerable<IDebtor> Read(Stream stream)
        {
            var debtors = new List<IDebtor>();

            using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                // rowIndex is the zero-based index of the last row consumed; -1 means no row has
                // been read yet.
                var rowIndex = -1;

                // Skips ahead so that the next Read lands on the header row, if there is one, and
                // then on data row StartRowIndex; a header takes one row off the skip. Example:
                // StartRowIndex 2 with headers loops while rowIndex < 0 and consumes row 0;
                // without headers it loops while rowIndex < 1 and consumes rows 0 and 1. It stops
                // early if the sheet runs out.
                while (rowIndex < StartRowIndex - Convert.ToInt16(HasHeaders.GetValueOrDefault()) - 1 && reader.Read())
                {
                    rowIndex++;
                }

                // The header is the row directly before StartRowIndex, because the skip above left
                // exactly that row next.
                if (HasHeaders == true)
                {
                    rowIndex++;
                    reader.Read();
                    ReadHeaders(reader);
                }

                // Required
                if (!CustomerNumberColumn.HasValue)
                {
                    // This check runs after header detection, so a number column found by
                    // ReadHeaders satisfies it; it is the only column Read insists on.
                    throw new Exception(
                        string.Format(
                            Translations.CouldNotDetermineColumn,
                            Translations.CustomerNumber));
                }

                // Each Read advances one row, and the loop also stops once rowIndex reaches
                // 1,000,000, which caps how many rows are scanned.
                while (reader.Read() && rowIndex < 1000000)
                {
                    rowIndex++;

                    try
                    {
                        // Skip empty rows
                        if (reader.GetCells().ToArray().All(c => c.Item2.IsNullOrWhiteSpace()))
                        {
                            // Blank rows have already advanced rowIndex, so the row numbers in
                            // error messages still count them.
                            continue;
                        }

                        Address address;
                        if (!string.IsNullOrEmpty(ExtractAddressColumns))
                        {
                            // ExtractAddressColumns is a comma-separated list of column indexes;
                            // blank entries are dropped, so "3,4,,6" becomes [3, 4, 6].
                            int[] indexes = ExtractAddressColumns
                                .Split(',')
                                .Where(s => !string.IsNullOrWhiteSpace(s))
                                .Select(s => s.ToInt32())
                                .ToArray();

                            string addressLines = "";
                            foreach (int index in indexes)
                            {
                                // A newline is added only once some text has accumulated, so empty
                                // leading cells add no blank lines, while an empty cell after text
                                // still adds a line break.
                                if (!string.IsNullOrEmpty(addressLines))
                                {
                                    addressLines += Environment.NewLine;
                                }

                                addressLines += reader.GetString(index);
                            }

                            address = AddressExtractor.Extract(addressLines).AsAddress();

                            // The country code column is used only when the extractor found
                            // neither a country name nor a code.
                            if (CountryCodeColumn.HasValue && string.IsNullOrEmpty(address.Country) && string.IsNullOrEmpty(address.CountryCode))
                            {
                                address.CountryCode = reader.GetString(CountryCodeColumn);
                            }
                        }
                        else
                        {
                            // Without an extraction list, each part comes from its own column;
                            // Address2 stays null when it is unset or points at the same column as
                            // Address1, so the same text is not repeated.
                            address = new Address
                            {
                                Address1 = reader.GetString(Address1Column),
                                Address2 = Address2Column.HasValue && Address2Column != Address1Column ? reader.GetString(Address2Column) : null,
                                City = reader.GetString(CityColumn),
                                ZipCode = reader.GetString(ZipCodeColumn),
                                CountryCode = reader.GetString(CountryCodeColumn)
                            };
                        }
                        // This applies to both branches: when neither a country nor a code is
                        // present, the base class defaults are used.
                        if (string.IsNullOrEmpty(address.CountryCode) && string.IsNullOrEmpty(address.Country))
                        {
                            address.CountryCode = DefaultCountryCode;
                            address.Country = DefaultCountry;
                        }

                        var debtor = new Debtor
                        {
                            Number = reader.GetString(CustomerNumberColumn),
                            Name = reader.GetString(CustomerNameColumn),
                            Address = address
                        };

                        debtors.Add(debtor);
                    }
                    catch (Exception exception)
                    {
                        // Any failure is wrapped with a one-based row number (rowIndex + 1) and
                        // ends the whole read, so no partial list is returned.
                        throw new Exception("Failed to read invoices at row " + (rowIndex + 1), exception);
                    }
                }
            }

            return debtors;
        }
        /// <summary>
        /// Only columns that are still null are looked up, so values set by the caller are kept,
        /// and detected indexes stay on the properties for later Read calls on the same instance.
        /// </summary>
        private void ReadHeaders(IExcelDataReader reader)
        {
            if (!CustomerNumberColumn.HasValue)
            {
                CustomerNumberColumn = GetColumnIndex(reader, true, "Kundenummer", "Kundenr", "CustomerNumber");
            }
            if (!CustomerNameColumn.HasValue)
            {
                CustomerNameColumn = GetColumnIndex(reader, false, "Kunde", "Kundenavn", "CustomerName", "Navn");
            }
            if (!Address1Column.HasValue)
            {
                Address1Column = GetColumnIndex(reader, false, "Address", "Adresse", "Fakturaadresse");
            }
            if (!Address2Column.HasValue)
            {
                Address2Column = GetColumnIndex(reader, false, "Address 2", "Adresse 2");
            }
            if (!ZipCodeColumn.HasValue)
            {
                ZipCodeColumn = GetColumnIndex(reader, true, "Postn", "Zip");
            }
            if (!CityColumn.HasValue)
            {
                CityColumn = GetColumnIndex(reader, false, "Poststed", "Sted", "City", "Postal Code");
            }
            if (!CountryCodeColumn.HasValue)
            {
                CountryCodeColumn = GetColumnIndex(reader, false, "Landskod", "Landskode", "Country Code");
            }
            if (!PhoneColumn.HasValue)
            {
                PhoneColumn = GetColumnIndex(reader, false, "Telefon", "Phone");
            }
        }
    }
}
