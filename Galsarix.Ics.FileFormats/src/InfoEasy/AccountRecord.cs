using System.Collections.Generic;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
	/// <summary>
	/// The InfoEasy AccountRecord type is used for customer data. It is a type 545 file.
	/// </summary>
	public class AccountRecord : InfoEasyFileRecord, IDebtor
	{
		/// <summary>
		/// Constructs a <see cref="AccountRecord"/> from a <see cref="Record"/>.
		/// </summary>
		/// <param name="record">The text to be analyzed.</param>
		public AccountRecord(string record) : base(record)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="AccountRecord"/> with all the internal variables set to initial value.
		/// </summary>
		public AccountRecord() : base(545, RecordTypeCustomer)
		{
		}

		/// <summary>
		/// Gets or sets whether the <see cref="AccountRecord"/> should be treated as an update or an insert.
		/// </summary>
		public bool? IsUpdate
		{
			// Only 'J' counts as an update; any other character or a blank position reads as
			// false, never null.
			get => (GetChar(2) ?? null) == 'J';
			// Writing false or null both clear the position, so false cannot be told apart from
			// unset.
			set => SetChar(2, value == true ? 'J' : (char?) null);
		}

		/// <summary>
		/// Gets or sets the debtor's number.
		/// </summary>
		public string Number
		{
			// Read from positions 3–8 or from the alternative range 513–521; leading zeros are
			// stripped, so "000042" reads as "42".
			get => GetField(3, 8, 513, 521).TrimStart('0');
			set => SetField(3, 8, 513, 521, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's name.
		/// </summary>
		public string Name
		{
			// Name is written to both a 15-character and a 30-character field, each cut to fit, so
			// the short field holds only the first 15 characters.
			get => GetField(9, 23, 24, 53);
			set
			{
				// Trim cuts an overlong name instead of failing, unlike setters that pass no
				// behavior.
				SetField(9, 23, value: value, RecordBase.FieldSizeExceededBehavior.Trim);
				SetField(24, 53, value: value, RecordBase.FieldSizeExceededBehavior.Trim);
			}
		}

		/// <summary>
		/// Gets or sets the debtor's reference.
		/// </summary>
		public string Reference
		{
			get => GetField(54, 83, true);
			set => SetField(54, 83, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's first address line.
		/// </summary>
		public string Address1
		{
			get => GetField(84, 113, true);
			set => SetField(84, 113, value: value, RecordBase.FieldSizeExceededBehavior.Trim);
		}

		/// <summary>
		/// Gets or sets the debtor's second address line.
		/// </summary>
		public string Address2
		{
			get => GetField(114, 143, true);
			set => SetField(114, 143, value: value, RecordBase.FieldSizeExceededBehavior.Trim);
		}

		/// <summary>
		/// Gets or sets the debtor's ZIP code.
		/// </summary>
		public string ZipCode
		{
			get => GetField(144, 149, true);
			// Skip is used for zip code and phones, unlike Trim for address and city; a value that
			// does not fit is not cut to fit.
			set => SetField(144, 149, value: value, RecordBase.FieldSizeExceededBehavior.Skip);
		}

		/// <summary>
		/// Gets or sets the debtor's city.
		/// </summary>
		public string City
		{
			get => GetField(150, 172, true);
			set => SetField(150, 172, value: value, RecordBase.FieldSizeExceededBehavior.Trim);
		}

		/// <summary>
		/// Gets or sets the debtor's country name.
		/// </summary>
		public string Country
		{
			get => GetField(173, 195, true);
			set => SetField(173, 195, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's first phone number.
		/// </summary>
		public string Phone
		{
			get => GetField(196, 208, true);
			// Unlike Phone2, Telefax and CellPhone, spaces in Phone are kept, so "22 33 44 55"
			// takes 11 of the 13 positions.
			set => SetField(196, 208, value: value, false, RecordBase.FieldSizeExceededBehavior.Skip);
		}

		/// <summary>
		/// Gets or sets the debtor's second phone number.
		/// </summary>
		public string Phone2
		{
			get => GetField(209, 221, true);
			set => SetField(209, 221, value: value?.Replace(" ", ""), RecordBase.FieldSizeExceededBehavior.Skip);
		}

		/// <summary>
		/// Gets or sets the debtor's fax phone number.
		/// </summary>
		public string Telefax
		{
			get => GetField(222, 234, true);
			set => SetField(222, 234, value: value?.Replace(" ", ""), RecordBase.FieldSizeExceededBehavior.Skip);
		}

		/// <summary>
		/// Gets or sets the debtor's mobile phone number.
		/// </summary>
		public string CellPhone
		{
			get => GetField(235, 247, true);
			set => SetField(235, 247, value: value?.Replace(" ", ""), RecordBase.FieldSizeExceededBehavior.Skip);
		}

		/// <summary>
		/// Gets or sets the debtor's email address.
		/// </summary>
		public string Email
		{
			get => GetField(248, 297, true);
			// The value goes through Library.EmailAddress.TryParse before it is stored, so what is stored
			// may differ from what was set.
			set => SetField(248, 297, value: Library.EmailAddress.TryParse(value));
		}

		/// <summary>
		/// Gets or sets the debtor's own sorting code.
		/// </summary>
		public string Sorting
		{
			get => GetField(298, 301, true);
			set => SetField(298, 301, value: value);
		}

		/// <summary>
		/// Gets or sets a freetext field.
		/// </summary>
		public string FreeField
		{
			get => GetField(302, 346, true);
			set => SetField(302, 346, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's organisation number.
		/// </summary>
		public string OrganisationNumber
		{
			get => GetField(347, 364, true);
			// Dots and spaces are removed, so "987 654.321" is stored as "987654321"; null is
			// stored as an empty value.
			set => SetField(347, 364, value: (value ?? "").Replace(".", "").Replace(" ", ""));
		}

		/// <summary>
		/// Gets or sets the number of the person at the debtor, who is owner of this account.
		/// </summary>
		public string OwnerNumber
		{
			get => GetField(365, 370, true);
			set => SetField(365, 370, value: value);
		}

		/// <summary>
		/// Gets or sets the Giro type: 1 for bank Giro, 2 for post Giro and 3 for sub-groups.
		/// </summary>
		public char? GiroType
		{
			get => GetChar(371);
			set => SetChar(371, value);
		}

		/// <summary>
		/// Gets or sets the Giro account where payment should be made.
		/// </summary>
		public string GiroNumber
		{
			get => GetField(372, 384, true);
			set => SetField(372, 384, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's contact person.
		/// </summary>
		public string ContactPerson
		{
			get => GetField(385, 419, true);
			set => SetField(385, 419, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's ledger group.
		/// </summary>
		public char? DebtorLedgerGroup
		{
			get => GetChar(420);
			set => SetChar(420, value);
		}

		/// <summary>
		/// Gets or sets the debtor's sorting code.
		/// </summary>
		public string SortCode
		{
			get => GetField(421, 422, true);
			set => SetField(421, 422, value: value);
		}

		/// <summary>
		/// Gets or sets the collection method (Kode for auto-inkasso / avtalegiro etc.).
		/// </summary>
		public char? CollectionOrRemittanceSetting
		{
			get => GetChar(423);
			set => SetChar(423, value);
		}

		/// <summary>
		/// Gets or sets the date for the debtor's last payment.
		/// </summary>
		public System.DateTime? LastPaymentDate
		{
			// The date starts at position 424; the next field begins at 432, leaving positions
			// 424–431 for it.
			get => GetDate(424);
			set => SetDate(424, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's card account number.
		/// </summary>
		public string CardNumber
		{
			get => GetField(432, 435, true);
			set => SetField(432, 435, value: value);
		}

		/// <summary>
		/// Gets or sets the code for the debtor's payment term.
		/// </summary>
		public string PaymentTermCode
		{
			get => GetField(436, 437, true);
			set => SetField(436, 437, value: value);
		}

		/// <summary>
		/// Gets or sets the debtor's currency code.
		/// </summary>
		public string CurrencyCode
		{
			get => GetField(438, 442, true);
			set => SetField(438, 442, value: value);
		}

		/// <summary>
		/// Gets or sets the ledger account type for this debtor.
		/// </summary>
		public char? DebtorLedgerType
		{
			get => GetChar(443);
			set => SetChar(443, value);
		}

		/// <summary>
		/// The account's active status. If the account's active status is set to inactive
		/// then no invoicing is performed after the system date.
		/// Value 0 = Active.
		/// Value 1 = Inactive.
		/// Value 3 = Invoicing stop temporarily using the invoicing stop code standing in field 446 in the account file.
		/// </summary>
		public char? ActiveStatus
		{
			get => GetChar(444);
			set => SetChar(444, value);
		}

		/// <summary>
		/// Gets or sets the debtor's global location number.
		/// </summary>
		public string Gln
		{
			get => GetField(533, 545, true);
			set => SetField(533, 545, value: value, RecordBase.FieldSizeExceededBehavior.Trim);
		}

		public string Title => null;
		public string FirstName => null;
		public string LastName => null;

		/// <summary>
		/// A new Address is built on every access from the current fields; the country code is
		/// looked up from the country name each time.
		/// </summary>
		public Address Address => new Address
		{
			Address1 = Address1,
			Address2 = Address2,
			City = City,
			ZipCode = ZipCode,
			Country = Country,
			Name = Name,
			CountryCode = Library.CountryCodes.TryGetCountryCode(Country)
		};

		/// <summary>
		/// IDebtor members with no field in this record return null.
		/// </summary>
		IAddress IDebtor.Address => Address;
		string IDebtor.CustomerGroup => null;
		bool? IDebtor.NoMonitoring => null;
		string IDebtor.DebtorReference => null;
		string IActor.PrivatePhone => null;
		string IActor.PersonNumber => null;
		IReadOnlyDictionary<string, string> IDebtor.Properties => null;
	}
}
