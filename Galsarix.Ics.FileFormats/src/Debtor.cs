/*
 * Holds a debtor's identity, contact and address data and exposes it through IDebtor. Contact
 * persons are not kept in a field of their own but as JSON in Properties under
 * "Debtor.ContactPersonsJson". The getter parses that JSON and caches the list by the SHA-256 hash
 * of the text, so it parses again only after the JSON changes. Debtors are compared for equality
 * by Number alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class Debtor : IDebtor
    {
        public Debtor()
        {
            Address = new Address();
        }

        public string Number { get; set; }

        private string _displayName;

        public string Name
        {
            get
            {
                // An explicitly set name wins; otherwise the name is composed from Title,
                // FirstName and LastName through Append with " ".
                if(!string.IsNullOrEmpty(_displayName))
                    return _displayName;
                return Title
                    .Append(FirstName, " ")
                    .Append(LastName, " ");
            }
            set { _displayName = value; }
        }

        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Address Address { get; set; }

        IAddress IDebtor.Address
        {
            get { return Address; }
        }

        public string Email { get; set; }
        public string PrivatePhone { get; set; }
        public string Phone { get; set; }
        public string CellPhone { get; set; }
        public string CustomerGroup { get; set; }
        public bool? NoMonitoring { get; set; }
        public string DebtorReference { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        IReadOnlyDictionary<string, string> IDebtor.Properties => Properties;
        public string OrganisationNumber { get; set; }
        public string PersonNumber { get; set; }

        private string _lastSerializedContactPersonsHash;
        private ImmutableList<ContactPerson> _contactPersons;
        public ImmutableList<ContactPerson> ContactPersons
        {
            get
            {
                var contactPersonsJson = Properties.TryGet("Debtor.ContactPersonsJson");
                // Missing or empty JSON, or JSON that yields no contact persons, gives a new empty
                // list and leaves the cache as it was.
                if (contactPersonsJson.IsNullOrEmpty())
                {
                    return ImmutableList.ToImmutableList(new List<ContactPerson>());
                }
                if (contactPersonsJson.HashSha256() == _lastSerializedContactPersonsHash && _contactPersons != null)
                {
                    return _contactPersons;
                }

                var deserializeJson = contactPersonsJson.DeserializeJson<List<ContactPerson>>(true);
                var contactPersons = deserializeJson?.ToImmutableList();
                if (contactPersons.IsNullOrEmpty())
                {
                    return ImmutableList.ToImmutableList(new List<ContactPerson>());
                }

                _contactPersons = contactPersons;
                _lastSerializedContactPersonsHash = contactPersonsJson.HashSha256();
                return _contactPersons;

            }
            set
            {
                var contactPersonsJson = value.AsJson();
                if(contactPersonsJson.IsNullOrEmpty() || contactPersonsJson == _lastSerializedContactPersonsHash)
                    return;
                
                _lastSerializedContactPersonsHash = contactPersonsJson.HashSha256();
                _contactPersons = value;

                // Properties is created on first write so the JSON has somewhere to be stored.
                if (Properties == null)
                {
                    Properties = new Dictionary<string, string>();
                }

                Properties["Debtor.ContactPersonsJson"] = contactPersonsJson;
            }
        }

        public override string ToString()
        {
            return Number + " " + Name;
        }
    }

    public class DebtorEqualityComparer<T> : IEqualityComparer<T>
        where T : class, IDebtor
    {
        public bool Equals(T x, T y)
        {
            // Null on either side is never equal, not even two nulls. A null Number counts as an
            // empty string, so two debtors without numbers are equal.
            if (x != null && y != null)
            {
                return (x.TryGet(d => d.Number) ?? "") == (y.TryGet(d => d.Number) ?? "");
            }
            return false;
        }

        public int GetHashCode(T obj)
        {
            // Hashes the same normalised number that Equals compares, so equal debtors land in the
            // same bucket.
            return (obj.TryGet(d => d.Number) ?? "").GetHashCode();
        }
    }

    /// <summary>
    /// Non-generic form for comparing any IDebtor.
    /// </summary>
    public class DebtorEqualityComparer : DebtorEqualityComparer<IDebtor>
    {
    }
}
