/*
 * Serializable debtor record implementing IDebtor, with names, contact details, identifiers, a
 * monitoring flag and a list of free-form key/value properties. IDebtor reaches the address
 * through an explicit member and sees the properties as a read-only dictionary built from the
 * Properties array.
 */
using Galsarix.Ics.Contracts;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Debtor : IDebtor
    {
        [DataMember]
        public string Number { get; set; } = null!;

        [DataMember]
        public string Name { get; set; } = null!;

        [DataMember]
        public string? Title { get; set; }

        [DataMember]
        public string? FirstName { get; set; }

        [DataMember]
        public string? LastName { get; set; }

        /// <summary>
        /// MaybeNull on the getter tells nullable analysis that the value may be null. It does not
        /// change serialization.
        /// </summary>
        [DataMember]
        public Address? Address { [return: System.Diagnostics.CodeAnalysis.MaybeNull] get; set; }

        /// <summary>
        /// Explicit implementation that exposes the concrete Address as IAddress, so the data
        /// member keeps its concrete type.
        /// </summary>
        IAddress? IDebtor.Address => Address;

        [DataMember]
        public string? Email { get; set; }

        [DataMember]
        public string? Phone { get; set; }

        [DataMember]
        public string? PrivatePhone { get; set; }

        [DataMember]
        public string? CellPhone { get; set; }

        [DataMember]
        public string? CustomerGroup { get; set; }

        [DataMember]
        public bool? NoMonitoring { get; set; }

        [DataMember]
        public string? OrganisationNumber { get; set; }

        [DataMember]
        public string? PersonNumber { get; set; }

        [DataMember]
        public string? DebtorReference { get; set; }

        [DataMember]
        public DebtorProperty[]? Properties { get; set; }

        System.Collections.Generic.IReadOnlyDictionary<string, string>? IDebtor.Properties
            => PropertiesDictionary;

        public System.Collections.Generic.IReadOnlyDictionary<string, string>? PropertiesDictionary
        {
            get
            {
                var properties = Properties;
                if (properties == null) return null;
                // A new dictionary is built on every read, so callers that need it repeatedly
                // should keep the result. A null array gives null and an empty array gives an
                // empty dictionary. Two properties with the same Key make ToDictionary throw
                // ArgumentException.
                return System.Linq.Enumerable.ToDictionary(properties, a => a.Key, a => a.Value);
            }
        }

        public override string ToString()
        {
            // Joins number and name with a space, for example "1001 Sample Ltd".
            return Number + " " + Name;
        }
    }
}
