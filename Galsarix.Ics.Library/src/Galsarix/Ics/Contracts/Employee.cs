using System.Collections.Generic;

namespace Galsarix.Ics.Contracts
{
    /// <summary>
    /// The employee a salary slip is made out to; as the slip's debtor it is an IDebtor.
    /// </summary>
    public class Employee : IDebtor
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public IAddress Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string CellPhone { get; set; }
        public string PrivatePhone { get; set; }
        public string OrganisationNumber { get; set; }
        public string PersonNumber { get; set; }
        public string CustomerGroup { get; set; }
        public bool? NoMonitoring { get; set; }
        public string DebtorReference { get; set; }
        public IReadOnlyDictionary<string, string> Properties { get; set; }
    }
}
