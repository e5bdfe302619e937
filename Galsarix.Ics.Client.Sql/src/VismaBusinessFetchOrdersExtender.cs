/*
 * Builds SQL commands that read sales orders and their lines in place of invoices, with columns
 * aliased to the invoice field names the export expects. GetFetchInvoiceCommand checks the
 * arguments and settings, then rewrites the caller's command to select order headers joined to
 * dimension, currency, payment term, VAT, country and text tables. GetFetchInvoiceLinesCommand
 * runs afterwards on a batch of fetched invoices and builds a new command for their order lines on
 * the same connection and transaction. Both read the shared settings for object owner, filters and
 * row limits.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    [Description("Get order instead of invoice")]
    public class VismaBusinessFetchOrdersExtender : IFetchInvoiceCommandExtender, IFetchInvoiceLinesCommandExtender
    {
        /// <summary>
        /// Read on every call rather than copied, so later changes to the settings object show up
        /// in the next command built.
        /// </summary>
        protected VismaBusinessSettings Settings { get; }

        public VismaBusinessFetchOrdersExtender(VismaBusinessSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Every check runs before the command is touched, so a rejected call leaves the caller's
        /// command text unchanged.
        /// </summary>
        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand command, bool exportOpenOnly, Range range)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            if (Settings.UseOrderModule)
            {
                throw new NotSupportedException("Getting invoices from order module is not supported");
            }

            // Each dimension name is used as a table name and as a column name on Ord, so an empty
            // value would produce a broken identifier.
            if (StringExtensions.IsNullOrWhiteSpace(Settings.DepartmentDimension))
            {
                throw new NotSupportedException("DepartmentDimension must be set. Typically R1.");
            }

            if (StringExtensions.IsNullOrWhiteSpace(Settings.ProjectDimension))
            {
                throw new NotSupportedException("ProjectDimension must be set. Typically R2.");
            }

            if (exportOpenOnly)
            {
                throw new NotSupportedException("Export open only is not supported");
            }

            // Clears any text the caller put on the command, so only the order query is run.
            command.CommandText = "";
            // Dates are stored as integers in yyyyMMdd form and converted through varchar to date,
            // and zero becomes NULL. Each range bound ends in AND so the closing TrTp test always
            // completes the WHERE; for example From = 100 and To = null gives "o.OrdNo >= 100 AND
            // (o.TrTp = 1)". MaximumRows = 500 adds TOP 500.
            command.CommandText += $@"
SELECT {(Settings.MaximumRows.HasValue ? $"TOP {Settings.MaximumRows.Value}" : "")} 
    o.OrdNo VoucherNumber,
	IIF((o.OrdDt <> 0), CONVERT(date, convert(varchar(10), o.OrdDt)), NULL) InvoiceDate,
	o.CustNo CustomerNumber,
	rd.RNo DepartmentCode,
    rd.Nm Department,
	ro.Nm OurReference,
	o.Inf Text,
	o.Nm Name,
	v.Rt VatPercentage,
	t.Txt DeliveryMethod,
	o.DelMt DeliveryMethodCode,
    o.DelNm DeliveryAddressName,
	o.DelAd1 DeliveryAddress1,
	o.DelAd2 DeliveryAddress2,
	o.DelAd3 DeliveryAddress3,
	o.DelPArea DeliveryCity,
	l.Nm DeliveryCountry,
    l.ISO DeliveryCountryCode,
	o.DelPNo DeliveryZipCode,
	IIF(o.InvoCust > 99999999, o.InvoCust, NULL) OrganisationNumber,
    o.CID KID,

    o.OrdSum NetAmount,
    o.VatAm VatAmount,
    o.OrdBal Amount,

    IIF(o.DelDt <> 0, CONVERT(date, convert(varchar(10), o.DelDt)), NULL) DeliveryDate,
	c.ISO CurrencyCode,
	pt.Descr PaymentMethod,
    IIF(o.DueDt <> 0, CONVERT(date, convert(varchar(10), o.DueDt)), NULL) DueDate,
    13 VoucherType,
    IIF(ro.EStDt <> 0, CONVERT(DATE, convert(VARCHAR(10), ro.EStDt)), NULL) StartDate,
    IIF(ro.EEndDt <> 0, CONVERT(DATE, convert(VARCHAR(10), ro.EEndDt)), NULL) EndDate

FROM [{connection.Database}].[{Settings.ObjectOwner}].Ord o
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.DepartmentDimension}] rd ON o.[{Settings.DepartmentDimension}] = rd.RNo
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.ProjectDimension}] ro ON o.[{Settings.ProjectDimension}] = ro.RNo
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[Cur] c ON c.CurNo = o.Cur
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[PmtTrm] pt ON pt.PmtTrmNo = o.PmtTrm
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[Vat] v ON v.VatNo = o.ObVatNo
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[Ctry] l ON l.CtryNo = o.DelCtry
LEFT JOIN [{connection.Database}].[{Settings.ObjectOwner}].[Txt] t ON t.TxtTp = o.DelMt AND t.Lang = o.DelCtry
WHERE 
    o.CustNo <> 0 AND o.DInvoIF <> 0 AND
    {(range.From != null ? $"o.OrdNo >= {range.From} AND " : "")}
    {(range.To != null ? $"o.OrdNo <= {range.To} AND " : "")}
    (o.TrTp = 1)
";

            // Wrapped in parentheses so an OR inside the filter cannot widen the conditions before
            // it.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                command.CommandText += " and (" + Settings.SqlFilter + ")";
            }

            // Formatting as yyyyMMdd lets the date compare numerically against the integer OrdDt
            // column.
            if (Settings.StartDate != null)
            {
                command.CommandText += $" and (o.OrdDt >= {Settings.StartDate.Value:yyyyMMdd})";
            }

            // Appended last so the ordering follows every filter clause.
            command.CommandText += " order by o.OrdNo";

            return command;
        }

        /// <summary>
        /// A null return means no line query is run, either because there is no original command or
        /// because line fetching is switched off.
        /// </summary>
        public IDbCommand GetFetchInvoiceLinesCommand(IDbCommand original, Invoice[] invoiceBulk)
        {
            if (original == null)
            {
                return null;
            }

            if (invoiceBulk == null)
            {
                throw new ArgumentNullException(nameof(invoiceBulk));
            }

            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            // NetAmount is price times quantity less the discount amount; for example price 100,
            // quantity 3 and discount 30 give 270, and with a VatRt of 25 the VAT column becomes
            // 270 / 100 * 25 = 67.5.
            string query = $@"SELECT
                    l.OrdNo InvoiceNumber,
                    l.LnNo SourceEntryId,
                    l.ProdNo ProductNumber,
                    l.VatRt VatPercentage,
                    IIF((l.TrDt <> 0), CONVERT(date, convert(varchar(10), l.TrDt)), NULL) Date,
                    u.Descr UnitCode,
                    l.Descr ProductCategoryName,
                    l.TrInf1 SupplierProductNumber,
                    l.TrInf2 Text,
                    l.TrInf4 ProductCategoryNumber,
                    l.NoInvoAb Quantity,
	                c.CurNo Currency,
	                l.Price NetUnitPrice,
                    ((l.Price * l.NoInvoAb) - l.Dc1Am) NetAmount,
                    ((((l.Price * l.NoInvoAb) - l.Dc1Am) / 100) * l.VatRt) VatAmount,
                    l.Am + ((((l.Price * l.NoInvoAb) - l.Dc1Am) / 100) * l.VatRt) Amount,
	                IIF(l.FinDt <> 0, CONVERT(DATE, convert(VARCHAR(10), l.FinDt)), NULL) EndDate,
                    (l.CCstPr * l.NoInvoAb) TotalCostPrice,
                    l.Dc1P DiscountPercentage,
                    l.LnNo
                    FROM [{original.Connection.Database}].[{Settings.ObjectOwner}].OrdLn l
                    LEFT JOIN [{original.Connection.Database}].[{Settings.ObjectOwner}].Unit u ON u.Un = l.Un
                    LEFT JOIN [{original.Connection.Database}].[{Settings.ObjectOwner}].Cur c ON c.CurNo = l.Cur
                    WHERE l.OrdNo > 0 AND l.LnNo > 0 AND l.ProdNo <> '' AND l.NoInvoAb > 0 ";

            // Subclasses can supply an extra line filter through the overridable property.
            if (!string.IsNullOrEmpty(GetOrdersLinesSqlFilter))
            {
                query += $" AND ({GetOrdersLinesSqlFilter})";
            }

            // Each invoice contributes NumberFormatted when it is not blank, else Number as text,
            // with single quotes doubled; "A'1" and 42 give IN ('A''1','42'). An empty batch gives
            // IN ('').
            query += $" AND l.OrdNo IN ('{string.Join("','", invoiceBulk.Select(i => i.NumberFormatted.IfNotNullOrWhiteSpace().GetValueOrDefault(i.Number.ToString()).Replace("'", "''")).ToArray())}')";
            query += " ORDER BY l.OrdNo, l.LnNo ";

            // Sharing the original transaction keeps the line read inside the same transaction as
            // the header read.
            var command = original.Connection.CreateCommand();
            command.Transaction = original.Transaction;
            command.CommandText = query;
            return command;
        }

        /// <summary>
        /// Returns true for invoice, unspecified or order voucher types and false for any other; it
        /// never returns null.
        /// </summary>
        public bool? GetLinesForVoucher(IVoucher voucher)
        {
            return voucher.VoucherType.IsInvoiceOrUnspecified() || voucher.VoucherType == VoucherType.Order;
        }

        /// <summary>
        /// Returns null unless overridden, so no extra line filter is added by default.
        /// </summary>
        protected virtual string GetOrdersLinesSqlFilter { get; }
    }
}
