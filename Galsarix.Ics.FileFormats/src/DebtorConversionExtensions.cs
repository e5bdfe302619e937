using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public static class DebtorConversionExtensions
    {
        /// <summary>
        /// Returns the same instance when it already is a Debtor, so later edits change the
        /// caller's object; otherwise a copy. Null stays null.
        /// </summary>
        public static Debtor AsDebtor(this IDebtor debtor) => debtor == null ? null : debtor as Debtor ?? debtor.AsDebtorClone();

        /// <summary>
        /// A new Debtor with the fields, address and properties copied.
        /// </summary>
        public static Debtor AsDebtorClone(this IDebtor debtor)
        {
            if (debtor == null)
                return null;

            return new Debtor
            {
                Number = debtor.Number,
                Name = debtor.Name,
                Title = debtor.Title,
                FirstName = debtor.FirstName,
                LastName = debtor.LastName,
                Address = debtor.Address?.AsAddressClone(),
                Email = debtor.Email,
                PrivatePhone = debtor.PrivatePhone,
                Phone = debtor.Phone,
                CellPhone = debtor.CellPhone,
                CustomerGroup = debtor.CustomerGroup,
                NoMonitoring = debtor.NoMonitoring,
                DebtorReference = debtor.DebtorReference,
                OrganisationNumber = debtor.OrganisationNumber,
                PersonNumber = debtor.PersonNumber,
                Properties = debtor.Properties?.ToDictionary(p => p.Key, p => p.Value) ?? new Dictionary<string, string>()
            };
        }
    }
}
