/*
 * Reads invoices from the Topspeed table b_kfil through TopspeedImplementationBase.
 * CreateSelectInvoicesCommand fixes the column order, and the overrides read several values by
 * ordinal, so the select list and the indexes used in GetInvoice and GetDeliveryAddress must
 * change together. Dates are read and filtered through the base's Clarion date helpers. The
 * address extractor turns the delivery columns into a structured address.
 */
using System;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
    public class NorrwinImplementation : TopspeedImplementationBase<NorrwinSettings>
    {
        private readonly AddressExtractor _addressExtractor;

        public NorrwinImplementation(NorrwinSettings settings, AddressExtractor ex) : base(settings)
        {
            _addressExtractor = ex;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // Index 16 is FAKTURADATO and 17 is FORFALL; a missing invoice date falls back to
            // today, while a missing due date stays null.
            invoice.Date = ReadClarionDate(reader, 16) ?? DateTime.Today;
            invoice.DateDue = ReadClarionDate(reader, 17);

            // Two totals are built, one holding only the rounding from index 5 (AVRUNDING) and one
            // with net and VAT; only those for which HasAmounts is true are kept, so an invoice
            // without rounding may end up with a single total.
            invoice.Totals = new[]{
                new TotalLine
                {
                    Rounding = reader.ReadDecimal(5)
                },
                new TotalLine
                {
                    NetAmount = invoice.NetAmount,
                    VatAmount = invoice.VatAmount
                }
            }.Where(t => t.HasAmounts()).ToArray();

            return invoice;
        }

        protected override Address GetAddress(IDataReader reader)
        {
            var a = base.GetAddress(reader);

            // An empty first line lets the second move up: Address1 empty and Address2 'Box 12'
            // become Address1 'Box 12' and Address2 null.
            if (string.IsNullOrEmpty(a.Address1))
            {
                a.Address1 = a.Address2;
                a.Address2 = null;
            }
            return a;
        }

        protected override Address GetDeliveryAddress(IDataReader reader)
        {
            // Ordinals 12 to 14 are LEV_ADR1, LEV_ADR2 and LEV_STED; the delivery name at index 11
            // is not used here.
            var deliveryAddress1 = reader.ReadString(12);
            var deliveryAddress2 = reader.ReadString(13);
            var deliveryZipAndCity = reader.ReadString(14);
            var nl = Environment.NewLine;
            // Each part is followed by a newline, so the extractor receives one three-line block
            // even when some parts are empty.
            var address = deliveryAddress1 + nl + deliveryAddress2 + nl + deliveryZipAndCity + nl;

            return _addressExtractor
                .Extract(address, false)
                .AsWcfAddress();
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly,
            Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            // No open-only query exists here, so the call fails before any command is created.
            if (exportOpenOnly)
                throw new NotImplementedException("exportOpenOnly is not implemented");

            var cmd = connection.CreateCommand();
            // f.FAKTURANR <> 0 leaves out rows that carry no invoice number.
            var sql = "select " +
                "f.DEBITORNR CustomerNumber, " +
                "f.FAKTURANR InvoiceNumber, " +
                "f.TOTAL Amount, " +
                "f.MOMS VatAmount, " +
                "f.SUM$ NetAmount, " +
                "f.AVRUNDING Rounding, " +
                "f.KUNDE Name, " +
                "f.Adresse1 Address1, " +
                "f.Adresse2 Address2, " +
                "f.Adresse3 ZipCode, " +
                "f.Adresse4 City, " +
                "f.LEV_NAVN DeliveryName, " +
                "f.LEV_ADR1 DeliveryAddress1, " +
                "f.LEV_ADR2 DeliveryAddress2, " +
                "f.LEV_STED DeliveryZipAndCity, " +
                "f.LEV_DATO DeliveryDate, " +
                "f.FAKTURADATO InvoiceDate, " +
                "f.FORFALL DueDate, " +
                "f.DERES_REF Reference, " +
                "f.FAKTURATEKST Text, " +
                "f.KID KID " +
                "from b_kfil f where f.FAKTURANR <> 0";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += String.Format(" and ({0}) ", Settings.SqlFilter);

            // The start date is added unquoted, as the value GetClarionDate produces, rather than
            // as a date literal.
            if (Settings.StartDate.HasValue)
                sql += " and f.FAKTURADATO >= " + GetClarionDate(Settings.StartDate.Value);

            if (range.From.HasValue)
                sql += " and f.FAKTURANR >= " + range.From.Value;

            if (range.To.HasValue)
                sql += " and f.FAKTURANR <= " + range.To.Value;

            cmd.CommandText = sql;
            return cmd;
        }
    }
}
