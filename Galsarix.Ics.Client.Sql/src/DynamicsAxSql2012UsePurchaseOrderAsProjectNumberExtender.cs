/*
 * Fills an empty project code from the first space-separated word of the PURCHASEORDER column,
 * when IsNumber accepts that word. A null invoice or an existing code is returned unchanged.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System.Data;
    using System.Linq;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    public class DynamicsAxSql2012UsePurchaseOrderAsProjectNumberExtender : IGetInvoiceExtender
    {
        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            if (invoice != null && string.IsNullOrEmpty(invoice.ProjectCode))
            {
                var purchaseOrder = SqlImplementationBase<SqlSettings>.ReadString(reader, "PURCHASEORDER");
                if (!string.IsNullOrEmpty(purchaseOrder))
                {
                    // A leading space makes the first word empty, e.g. " 4711 pipes" yields "" and
                    // sets no project code.
                    var projectNumber = purchaseOrder.Split(' ').First(); // Antar at prosjektnummeret er første ordet i ordreteksten
                    if (projectNumber.IsNumber())
                    {
                        invoice.ProjectCode = projectNumber;
                    }
                }
            }

            return invoice;
        }
    }
}
