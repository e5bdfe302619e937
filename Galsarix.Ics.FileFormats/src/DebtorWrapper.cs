using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// A debtor that hands every member on to the debtor it wraps; subclasses add their own.
    /// </summary>
    public abstract class DebtorWrapper : IDebtor
    {
        private readonly IDebtor _debtor;

        protected DebtorWrapper(IDebtor debtor)
        {
            _debtor = debtor ?? throw new ArgumentNullException(nameof(debtor));
        }

        public string Name => _debtor.Name;
        public string Email => _debtor.Email;
        public string Phone => _debtor.Phone;
        public string CellPhone => _debtor.CellPhone;
        public string PrivatePhone => _debtor.PrivatePhone;
        public string OrganisationNumber => _debtor.OrganisationNumber;
        public string PersonNumber => _debtor.PersonNumber;
        public string Number => _debtor.Number;
        public IAddress Address => _debtor.Address;
        public string Title => _debtor.Title;
        public string FirstName => _debtor.FirstName;
        public string LastName => _debtor.LastName;
        public string CustomerGroup => _debtor.CustomerGroup;
        public bool? NoMonitoring => _debtor.NoMonitoring;
        public string DebtorReference => _debtor.DebtorReference;
        public IReadOnlyDictionary<string, string> Properties => _debtor.Properties;

        public override string ToString() => _debtor.ToString();
    }
}
