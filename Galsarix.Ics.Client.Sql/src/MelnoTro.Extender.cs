/*
 * Extends a Dynamics AX invoice query by editing its SQL text, adding a cell phone column and an
 * email column looked up from PTSDISPLAYCONTACTINFO for the customer aliased cust.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class MelnoTroDynamicsAxExtender : IFetchInvoiceCommandExtender
    {
        public DynamicsAxSqlSettings Settings { get; }

        public MelnoTroDynamicsAxExtender([NotNull] DynamicsAxSqlSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// string.Replace is case-sensitive and replaces every occurrence, so the text must contain
        /// exactly one "FROM " and one "WHERE ". The cell phone is a non-empty locator of type 1 or
        /// 5 starting with 4 or 9. The email comes from type 2 and is kept only if it contains @.
        /// The original command itself is changed and returned.
        /// </summary>
        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
        {
            original.CommandText = original.CommandText
                .Replace(
                    "FROM ", 
                    ", cellphone.LOCATOR CellPhone, (CASE WHEN email.LOCATOR LIKE '%@%' THEN email.LOCATOR ELSE NULL END) Email " + Environment.NewLine +
                    "FROM ")
                .Replace(
                    "WHERE ", 
                    "OUTER APPLY (SELECT top 1 LOCATOR FROM PTSDISPLAYCONTACTINFO ptsSub WHERE ptsSub.ACCOUNTNUM = cust.ACCOUNTNUM AND ptsSub.DATAAREAID = cust.DATAAREAID AND ISNULL(LOCATOR,'') <> '' AND TYPE IN (1,5) AND (LOCATOR LIKE '4%' OR LOCATOR LIKE '9%')) cellphone \r\n" +
                    "                                                  OUTER APPLY (SELECT top 1 LOCATOR FROM PTSDISPLAYCONTACTINFO ptsSub WHERE ptsSub.ACCOUNTNUM = cust.ACCOUNTNUM AND ptsSub.DATAAREAID = cust.DATAAREAID AND ISNULL(LOCATOR,'') <> '' AND TYPE = 2) email\r\n" +
                    "                                                  WHERE ");
            return original;
        }
    }
}
