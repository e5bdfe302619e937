/*
 * Reads invoices and their lines from a SQL database using hand-built query text, and adapts each
 * invoice after the base reader has built it. CreateSelectInvoicesCommand wraps
 * CreateSelectInvoicesQuery, whose columns feed the base reader. GetInvoice then rebuilds totals
 * from the two net columns and maps the language code, while OnInvoiceRead attaches a PDF found
 * under the configured base path. Lines come from a separate query keyed by each invoice's
 * NumberFormatted.
 */
using System;

namespace Galsarix.Ics.Client.Sql
{
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;
    using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
    using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using log4net;
    using System.IO;

    public class TimpexImplementation : SqlImplementationBase<TimpexSettings>
    {
        public TimpexImplementation(TimpexSettings settings)
            : base(settings)
        {
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            // SetTotals reads U_F_PBEL and U_F_FBEL from the current row, so both columns must
            // stay in the SELECT built by CreateSelectInvoicesQuery.
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            SetTotals(invoice, reader);
            invoice.LanguageCode = CorrectLanguageCode(invoice.LanguageCode);

            return invoice;
        }

        /// <summary>
        /// Splits the invoice into a total line with VAT and one without. U_F_PBEL is the net that
        /// carries the invoice's whole VatAmount, and U_F_FBEL is the net with zero VAT. Lines for
        /// which HasAmounts is false are dropped, so Totals can hold two, one or no lines.
        /// </summary>
        private void SetTotals(Invoice invoice, IDataRecord reader)
        {
            // Vat
            var linesWithVat = new List<TotalLine>
            {
                new TotalLine
                {
                    NetAmount = reader.ReadDecimal("U_F_PBEL"),
                    VatAmount = invoice.VatAmount
                }
            };

            // No Vat
            var linesWithoutVat = new List<TotalLine>
            {
                new TotalLine
                {
                    NetAmount = reader.ReadDecimal("U_F_FBEL"),
                    VatAmount = 0
                }
            };

            invoice.Totals = linesWithVat.Concat(linesWithoutVat)
                .Where(l => l.HasAmounts())
                .ToArray();
        }

        /// <summary>
        /// Only the exact upper-case value GB is changed, to EN; null, lower-case gb and every
        /// other code are returned as they are.
        /// </summary>
        public static string CorrectLanguageCode(string languageCode)
        {
            if (languageCode == "GB")
            {
                return "EN";
            }

            return languageCode;
        }

        /// <summary>
        /// Runs only when a base path is configured. Any failure is caught and at most logged at
        /// debug level, so the invoice is still returned without PrintedInvoice. Failures include a
        /// NULL path column from the outer joins, a missing file or a non-PDF extension.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties,
            Range range)
        {
            if (Settings.PrintedDocumentBasePath.IsNotNullOrEmpty())
            {
                var invoicePath = reader.ReadString("PrintedInvoicePath");
                try
                {
                    // Path.Combine returns the second argument alone when it is rooted, so an
                    // absolute stored path ignores the base path. A null invoicePath throws and
                    // ends up in the catch below.
                    var path = Path.Combine(Settings.PrintedDocumentBasePath, invoicePath);
                    // The comparison ignores case, so report.PDF is accepted while report.txt
                    // throws into the catch.
                    if (Path.GetExtension(path).ToLowerInvariant() != ".pdf")
                    {
                        throw new Exception($"File must be of type .pdf but it was {Path.GetExtension(path)} | Full path: {path}");
                    }
                    var file = File.ReadAllBytes(path);
                    invoice.PrintedInvoice = new Attachment
                    {
                        Name = Path.GetFileName(path),
                        File = file,
                        ContentType = "application/pdf"
                    };
                }
                catch (Exception exception)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug($"Could not get file: {invoicePath} because of: {exception}");
                    }
                }
            }
        }
        /// <summary>
        /// Builds the invoice header query as plain text. WHERE 1 = 1 lets each optional filter be
        /// appended with AND, and the trailing order by invoice number sets the order in which rows
        /// reach the reader.
        /// </summary>
        public string CreateSelectInvoicesQuery(
            [System.Diagnostics.CodeAnalysis.NotNull] TimpexSettings settings,
            [System.Diagnostics.CodeAnalysis.NotNull] Range range,
            bool exportOpenOnly)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            // NetAmount and Amount are computed in SQL: nets of 800 and 200 with 250 VAT give
            // NetAmount 1000 and Amount 1250. Text joins two text rows with CR LF; under SQL
            // Server's default NULL concatenation, a missing row makes the whole Text NULL. The
            // left joins keep invoices that have no customer, postal place or printed document.
            var query = $@"
SELECT 
    f.U_FAKNR InvoiceNumber,
    f.U_FAKKNR CustomerNumber,
    k.U_NAVN Name,
    k.U_ADRESSE1 Address1,
    k.U_ADRESSE2 Address2,
    k.U_UTLPOST ZipCode,
    p.U_POSTSTED City,
    k.U_NASJKODE CountryCode,
    k.U_SPRAK LanguageCode,
    k.U_TELEFON Phone,
    k.U_EMAIL Email, 
    f.U_FAKDATO InvoiceDate,
    f.U_BETDATO DueDate,
    f.U_F_PBEL + f.U_F_FBEL NetAmount,
    f.U_F_MVA VatAmount,
    f.U_F_PBEL + f.U_F_FBEL + f.U_F_MVA Amount,
    f.U_VALKODE CurrencyCode,
    f.U_F_PBEL,
    f.U_F_FBEL,
    f.U_F_MVA,
    (SELECT U_TEKST FROM [dbo].U_FAKTTEKST txt1 WHERE txt1.U_SPRAAK = k.U_SPRAK AND txt1.U_TYPE = 'INFO' AND txt1.U_LINJENR = 0)+ CHAR(13) + CHAR(10) + (SELECT U_TEKST FROM [dbo].U_FAKTTEKST txt1 WHERE txt1.U_SPRAAK = k.U_SPRAK AND txt1.U_TYPE = 'INFO' AND txt1.U_LINJENR = 1) [Text],
    dc.U_FILENAME PrintedInvoicePath,
    f.U_KID Kid
FROM [{Settings.ObjectOwner}].U_FAKTHODE f
    LEFT JOIN [{Settings.ObjectOwner}].U_KUNDE k on f.U_FAKKNR = k.U_RESKNR
    LEFT JOIN [{Settings.ObjectOwner}].U_STEDREG p on p.U_LKOD = k.U_NASJKODE and p.U_PNR = k.U_UTLPOST
    LEFT OUTER JOIN [{Settings.ObjectOwner}].[U_INVOICEDOCUMENT] idoc ON idoc.U_INVOICEID = f.U_FAKNR AND idoc.U_TYPE = 'IV'
    LEFT OUTER JOIN [{Settings.ObjectOwner}].[U_DOCUMENTCONTENTS] dc ON dc.U_ID = idoc.U_ID
WHERE 1 = 1";


            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query = query + " and (" + Settings.SqlFilter + ") ";
            }


            // The builder receives the invoice number column. When it returns null, no range
            // clause is added and every invoice passing the other filters is selected.
            var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("f.U_FAKNR").Get(range);
            if (rangeFilter != null)
            {
                query = query + " AND (" + rangeFilter + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                // The date goes in unquoted as an eight-digit number in the StringDateFormat
                // pattern, written with the invariant culture so the digits do not depend on the
                // machine's locale.
                query = query + " AND f.U_FAKDATO >= " + Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture);
            }

            query += " order by f.U_FAKNR";

            return query;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            // The command runs in the caller's transaction and has no parameters, because every
            // value is already in the text.
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = CreateSelectInvoicesQuery(Settings, range, exportOpenOnly);

            return command;
        }

        /// <summary>
        /// Gives the unquoted yyyyMMdd form used for the StartDate filter on U_FAKDATO.
        /// </summary>
        protected override string StringDateFormat => "yyyyMMdd";

        protected override IDbCommand CreateSelectInvoiceLinesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            Invoice[] invoices)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException(nameof(invoices));
            }

            // Each invoice contributes its NumberFormatted, which the line query compares with the
            // lines' InvoiceNumber.
            var commandText = CreateSelectInvoiceLinesQuery(invoices.Select(i => i.NumberFormatted));

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Single quotes in each number are doubled, so O'1 becomes O''1 inside the quoted IN list.
        /// A null number becomes an empty entry. An empty sequence yields IN (''), which matches
        /// only an empty invoice number.
        /// </summary>
        public string CreateSelectInvoiceLinesQuery(IEnumerable<string> invoiceNumbers)
        {
            var escapedInvoiceNumbers = invoiceNumbers.Select(n => n?.Replace("'", "''"));

            // Unions two kinds of rows. The first is a text-only row per order with NULL amounts,
            // produced only when U_REF is non-empty. The second is priced rows from U_KUNGRL where
            // U_VALBEL is not zero. SQL Server sorts NULL SortKey first, so each order's text row
            // precedes its priced rows, and UNION drops rows that are identical across both parts.
            // FOR XML PATH('') joins one CR LF prefixed entry per tour, reading dates as style 112
            // and writing them as style 104. If a handler subquery finds no row, Text becomes
            // NULL.
            return $@"SELECT * FROM ( 

	                        SELECT DISTINCT
                                NULL AS SortKey,
		                        l.U_FAKNR InvoiceNumber,
		                        l.U_LINJENR LineNumber,
		                        NULL AS NetAmount,
		                        NULL AS VatAmount,
		                        NULL AS Amount,
                                NULL AS DepartmentCode,
                                NULL AS Quantity,
                                NULL AS NetUnitPrice,
		                        k.U_OPPDRAG AS OrderNumber,
		                        'Saksbehandler: ' + (
                                            SELECT TOP 1 sbh.U_PERSNAVN
                                            FROM [dbo].U_SAKSBEH sbh
                                            WHERE sbh.U_PERSKODE = k.U_SAKSBEH
			                            )
                                        + ' | Ref.: ' + k.U_REF
                                        + ' | Frbrnr: ' + CONVERT(VARCHAR, k.U_FRBRNR)
                                        + ' | Oppdrag: ' + LTRIM(STR(k.U_OPPDRAG))
                                        + ' | Avsender.: ' + UPPER(ISNULL(sender.U_NAVN, ''))
                                        + ' | Mottaker.: ' + UPPER(ISNULL(receiver.U_NAVN, ''))
                                        + ' | Innlev.: ' + UPPER(ISNULL(sender.U_STED, ''))
                                        + ' | Utlev.: ' + UPPER(ISNULL(receiver.U_STED, ''))
                                        + (STUFF((
                                        SELECT 
                                         CHAR(13) + CHAR(10) + ' | Turnr: ' + RTRIM(LTRIM(STR(t.U_TURNR))) + ' med avgangsdato: ' + CONVERT(VARCHAR, CONVERT(DATE, CAST(ut.U_AVGDATO AS VARCHAR), 112), 104)
                                        FROM [dbo].U_TUROPP t 
                                        LEFT JOIN [dbo].U_TUR ut ON ut.U_TURNR = t.U_TURNR
                                        WHERE t.U_OPPDRAG = k.U_OPPDRAG 
                                        FOR XML PATH('')
                                        ),1,0,'')) AS [Text],
		                            NULL AS ProductNumber
	                            FROM [dbo].U_KUNOPP k
                                INNER JOIN [dbo].U_KUNGRL g ON g.U_OPPDRAG = k.U_OPPDRAG
                                INNER JOIN [dbo].U_FAKLINJE l ON k.U_OPPDRAG = l.U_OPPDRAG AND k.U_FAKKNR = l.U_FAKKNR AND k.U_FAKNR = l.U_FAKNR
                                LEFT OUTER JOIN [dbo].U_TUROPP t ON t.U_OPPDRAG = k.U_OPPDRAG
                                LEFT OUTER JOIN [dbo].U_TUR ut ON ut.U_TURNR = t.U_TURNR
                                LEFT OUTER JOIN [dbo].U_ADRESSE sender ON sender.U_OPPDRAG = k.U_OPPDRAG AND sender.U_KODE = 'HAGAN'
                                LEFT OUTER JOIN [dbo].U_ADRESSE receiver ON receiver.U_OPPDRAG = k.U_OPPDRAG AND receiver.U_KODE = 'LGAN'
                                LEFT OUTER JOIN [dbo].U_FRBRHODE f ON f.U_OPPDRAG = k.U_OPPDRAG
                                WHERE ISNULL(k.U_REF, '') <> ''

                            UNION

                            SELECT DISTINCT
                                g.U_SORTKODE AS SortKey, 
                                l.U_FAKNR InvoiceNumber, 
                                l.U_LINJENR LineNumber, 
                                g.U_VALBEL NetAmount, 
                                g.U_VALMVA VatAmount, 
                                g.U_VALBEL + g.U_VALMVA Amount,
                                g.U_AVD As DepartmentCode,
                                g.U_MENGDE As Quantity,
                                g.U_FPRIS As NetUnitPrice,
                                l.U_OPPDRAG AS OrderNumber,
                                'Saksbehandler: ' + (
			                        SELECT TOP 1 sbh.U_PERSNAVN
			                        FROM [dbo].U_KUNOPP ko
			                        LEFT JOIN [dbo].U_SAKSBEH sbh ON ko.U_SAKSBEH = sbh.U_PERSKODE
			                        WHERE
                                        ko.U_OPPDRAG = l.U_OPPDRAG
                                        AND ko.U_FAKKNR = l.U_FAKKNR
                                        AND ko.U_FAKNR = l.U_FAKNR
                                        AND sbh.U_INACTIVE = 'False'
                                        AND sbh.U_ANSVARLIG = 'True'
			                        ) + '. ' + g.U_FGTEXT [Text], 
                                g.U_VAREKODE ProductNumber
                                FROM [{Settings.ObjectOwner}].U_FAKLINJE l
                                INNER JOIN [{Settings.ObjectOwner}].U_KUNGRL g ON g.U_OPPDRAG = l.U_OPPDRAG
                                WHERE
                                    g.U_VALBEL <> 0
                            ) line
                            WHERE InvoiceNumber IN ('{string.Join("','", escapedInvoiceNumbers)}')
                            ORDER BY InvoiceNumber, OrderNumber, SortKey";
        }

        protected override bool RequiresFirstAndLastWithSameDigits => true;
    }
}
