/*
 * Builds one row of the "[Contacts]" section of a PowerOffice import file from a debtor. Each
 * property reads and writes the base record's case-insensitive value dictionary under the column
 * name the file uses, which often differs from the property name (CustomerNumber is stored as
 * "CustomerNo"). The constructor fills its values through the property setters, so the
 * country-code check runs during construction. GetColumns puts the constructor's columns first, in
 * a fixed order, ahead of any other stored keys; the file writer uses that list as the section's
 * header row.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Linq;

// https://online.poweroffice.no/Help#/KnowledgeBank/36

namespace Galsarix.Ics.FileFormats.PowerOffice
{
    public class PowerOfficeContactRecord : PowerOfficeFileRecord
    {
        /// <summary>
        /// Copies the debtor's number, name, group, phone, email, organisation number and mail
        /// address into the record. A null debtor throws ArgumentNullException before anything is
        /// stored.
        /// </summary>
        public PowerOfficeContactRecord(IDebtor debtor) : base("[Contacts]")
        {
            if (debtor == null)
                throw new ArgumentNullException(nameof(debtor));
            CustomerNumber = debtor.Number;
            ContactName = debtor.Name;
            ContactGroup = debtor.CustomerGroup;
            // Combines Phone, CellPhone and PrivatePhone through chained GetValueOrDefault calls
            // in that order, so the order of the three decides which number is written.
            Phone = debtor.Phone.GetValueOrDefault(debtor.CellPhone).GetValueOrDefault(debtor.PrivatePhone);
            Email = debtor.Email;
            OrganisationNumber = debtor.OrganisationNumber;
            // Without an address the five mail columns are never stored: their getters return
            // null, GetColumns still lists them, and the writer leaves those cells empty.
            if (debtor.Address != null)
            {
                Address1 = debtor.Address.Address1;
                Address2 = debtor.Address.Address2;
                ZipCode = debtor.Address.ZipCode;
                City = debtor.Address.City;
                // Goes through the CountryCode setter, so a debtor whose country code is not
                // exactly two characters, for example "NOR", makes the constructor throw; null is
                // accepted.
                CountryCode = debtor.Address.CountryCode;
            }
        }
        /// <summary>
        /// The string key, not the property name, is the column header written to the file. The
        /// bracketed numbers after each property are field lengths, and these setters neither check
        /// nor truncate values against them.
        /// </summary>
        public string CustomerNumber { get => this["CustomerNo"]; set => this["CustomerNo"] = value; }//(40)
        public string SupplierNumber { get => this["SupplierNo"]; set => this["SupplierNo"] = value; }//(40)
        public string EmployeeNumber { get => this["EmployeeNo"]; set => this["EmployeeNo"] = value; }//(40)
        public string ContactName { get => this[nameof(ContactName)]; set => this[nameof(ContactName)] = value; }//(60)
        public string ContactGroup { get => this[nameof(ContactGroup)]; set => this[nameof(ContactGroup)] = value; }//(60)
        /// <summary>
        /// Dates are stored as DateTime objects and formatted with the base record's DateFormat
        /// when written; the getter parses the string form back if the stored value is not a
        /// DateTime.
        /// </summary>
        public DateTime? CustomerSince { get => GetDateTimeNullable(nameof(CustomerSince)); set => Set(nameof(CustomerSince), value); }//DD-MM-YYYY
        public DateTime? SupplierSince { get => GetDateTimeNullable(nameof(SupplierSince)); set => Set(nameof(SupplierSince), value); }//DD-MM-YYYY
        public DateTime? EmployeeSince { get => GetDateTimeNullable(nameof(EmployeeSince)); set => Set(nameof(EmployeeSince), value); } //DD-MM-YYYY
        /// <summary>
        /// Has no setter in this class, so it reads false through Get&lt;bool&gt; unless something
        /// else has stored a value under this key.
        /// </summary>
        public bool IsVatFree => GetBoolean(nameof(IsVatFree));
        public string Phone { get => this[nameof(Phone)]; set => this[nameof(Phone)] = value; }//(20)
        public string Email { get => this[nameof(Email)]; set => this[nameof(Email)] = value; }//(100)
        public string Web { get => this[nameof(Web)]; set => this[nameof(Web)] = value; }//(100)
        public string OrganisationNumber { get => this["OrganizationNo"]; set => this["OrganizationNo"] = value; } //(20)
        public string Address1 { get => this["MailAddress1"]; set => this["MailAddress1"] = value; }//(50)
        public string Address2 { get => this["MailAddress2"]; set => this["MailAddress2"] = value; }//(50)
        public string ZipCode { get => this["MailPostcode"]; set => this["MailPostcode"] = value; }//(50)
        public string City { get => this["MailCity"]; set => this["MailCity"] = value; }//(50)
        public string CountryCode { get => this["MailCountry"]; set { if (value != null && value.Length != 2) throw new Exception($"Invalid country code {value}"); this["MailCountry"] = value; } }
        public string DeliveryAddress1 { get => this[nameof(DeliveryAddress1)]; set => this[nameof(DeliveryAddress1)] = value; } //(50)
        public string DeliveryAddress2 { get => this[nameof(DeliveryAddress2)]; set => this[nameof(DeliveryAddress2)] = value; }//(50)
        public string DeliveryZipCode { get => this["DeliveryPostcode"]; set => this["DeliveryPostcode"] = value; }//(50)
        public string DeliveryCity { get => this[nameof(DeliveryCity)]; set => this[nameof(DeliveryCity)] = value; }//(50)
        /// <summary>
        /// Applies the same two-character rule as CountryCode: any other length throws, and null is
        /// stored as null.
        /// </summary>
        public string DeliveryCountry { get => this[nameof(DeliveryCountry)]; set { if (value != null && value.Length != 2) throw new Exception($"Invalid country code {value}"); this[nameof(DeliveryCountry)] = value; } }
        public string BankAccount { get => this[nameof(BankAccount)]; set => this[nameof(BankAccount)] = value; }//(20)
        public string Iban { get => this[nameof(Iban)]; set => this[nameof(Iban)] = value; }//(30)
        public string Bic { get => this["Swift"]; set => this["Swift"] = value; } //(20)
        public string ContactPersonFirstName { get => this[nameof(ContactPersonFirstName)]; set => this[nameof(ContactPersonFirstName)] = value; } //(50)
        public string ContactPersonLastName { get => this[nameof(ContactPersonLastName)]; set => this[nameof(ContactPersonLastName)] = value; }//(50)
        public string ContactPersonPhone { get => this[nameof(ContactPersonPhone)]; set => this[nameof(ContactPersonPhone)] = value; }//(20)
        public string ContactPersonEmail { get => this[nameof(ContactPersonEmail)]; set => this[nameof(ContactPersonEmail)] = value; }//(100)
        /// <summary>
        /// Returns a stored enum value directly. If the value has another type, it parses the text
        /// as an integer instead; GetInt32Nullable turns 0 or unparsable text into null, and
        /// GetValueOrDefault then gives 0. An absent key also yields the member with value 0.
        /// </summary>
        public PowerOfficeInvoiceDelivery InvoiceDelivery { get { try { return Get<PowerOfficeInvoiceDelivery>(nameof(InvoiceDelivery)); } catch (Exception) { return (PowerOfficeInvoiceDelivery)GetInt32Nullable(nameof(InvoiceDelivery)).GetValueOrDefault(); } } }
        
        /// <summary>
        /// The fixed list keeps the contact columns in a stable order. Union then appends any other
        /// stored keys and drops case-insensitive duplicates, so "customerno" added later would not
        /// repeat the first column.
        /// </summary>
        public override string[] GetColumns()
        {
            var base_ = base.GetColumns();
            return new[] {
                "CustomerNo",
                "ContactName",
                "ContactGroup",
                "Phone",
                "Email",
                "OrganizationNo",
                "MailAddress1",
                "MailAddress2",
                "MailPostcode",
                "MailCity",
                "MailCountry"
            }.Union(base_, StringComparer.InvariantCultureIgnoreCase).ToArray();
        }
    }
}
