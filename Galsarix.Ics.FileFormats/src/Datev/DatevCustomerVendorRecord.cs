using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.Datev
{
	/// <summary>
	/// One row of customer/vendor master data, holding a fixed 243 fields addressed by zero-based
	/// position through the DatevRecord indexer.
	/// </summary>
	internal class DatevCustomerVendorRecord : DatevRecord
	{
		/// <summary>
		/// Every position up to 242 must stay addressable, because the properties below index
		/// straight into this many slots.
		/// </summary>
		private const int FieldCount = 243;

		public DatevCustomerVendorRecord(int lineNumber)
			: base(lineNumber, FieldCount)
		{
		}

		/// <summary>
		/// Isn't treated as the account's tax identification number, but rather a character used to sort/classify the entry.
		/// </summary>
		public string AccountNumber
		{
			get { return this[0]; }
			set { this[0] = value; }
		}

		public string CompanyName
		{
			get { return this[1]; }
			set { this[1] = value; }
		}

		public string BusinessPurpose
		{
			get { return this[2]; }
			set { this[2] = value; }
		}

		public string NaturalPersonName
		{
			get { return this[3]; }
			set { this[3] = value; }
		}

		public string NaturalPersonFirstName
		{
			get { return this[4]; }
			set { this[4] = value; }
		}

		/// <summary>
		/// Usually left blank.
		/// </summary>
		public string UnknownTypeName
		{
			get { return this[5]; }
			set { this[5] = value; }
		}

		/// <summary>This is really an enum value.
		/// 1 = Account with Natural Person (meaning there's a value in NaturalPersonName / NaturalPersonFirstName but not CompanyName)
		/// 2 = Account with Company
		/// 0 = Undefined</summary>
		public int AddresseeType
		{
			get { return this.GetInt32(6); }
			// A zero is written like any other value, so 0 shows up in the row rather than as an
			// empty field.
			set { Set(6, value, true); }
		}

		/// <summary>
		/// In Sage, this is the 'Short' name, but in others it might be known as 'Match Key', 'Match Name' or similar.
		/// </summary>
		public string BriefDescription
		{
			get { return this[7]; }
			set { this[7] = value; }
		}

		/// <summary>
		/// In Sage, this is the 'Currency' value from the Contact record's Details section.
		/// </summary>
		public string EuMemberStateCountryCode
		{
			get { return this[8]; }
			set
			{
				// This keeps the value only if it is at most two characters long, so a
				// three-letter currency code will not fit here.
				this[8] = value.IfNoLongerThan(2, true);
			}
		}

		/// <summary>
		/// Value in Sage is found in Contact -> Details -> Tax Registration Number.
		/// Spaces will automatically be stripped from the value.
		/// value can be either null or 13 alphanumeric characters
		/// </summary>
		public string EuVatIdNumber
		{
			get { return this[9]; }
			set
			{
				// Only spaces are stripped, so "DE 123 456 789" becomes an 11-character value and
				// is rejected by the length check.
				var trimmedValue = value?.Replace(" ", "");

				// Null and empty values pass through and clear the field; any other value must be
				// exactly 13 characters after spaces are removed.
				if (trimmedValue != null && !trimmedValue.IsNullOrEmpty() && trimmedValue.Length != 13)
				{
					throw new Exception("The EU VAT ID Number must be 13 digits long");
				}

				this[9] = trimmedValue;
			}
		}

		public string Title
		{
			get { return this[10]; }
			set { this[10] = value; }
		}

		public string TitleOrAcademicDegree
		{
			get { return this[11]; }
			set { this[11] = value; }
		}

		public string TitleOfNobility
		{
			get { return this[12]; }
			set { this[12] = value; }
		}

		public string LastNamePrefix
		{
			get { return this[13]; }
			set { this[13] = value; }
		}

		public string AddressType
		{
			get { return this[14]; }
			set { this[14] = value; }
		}

		public string StreetAddress
		{
			get { return this[15]; }
			set { this[15] = value; }
		}

		public string PostOfficeBox
		{
			get { return this[16]; }
			set { this[16] = value; }
		}

		public string ZipCode
		{
			get { return this[17]; }
			set { this[17] = value; }
		}

		public string City
		{
			get { return this[18]; }
			set { this[18] = value; }
		}

		/// <summary>
		/// In Sage, if the country code is invalid, message "TT2111 Input error in field Country Area 01" gets thrown (one for each row where the value is invalid).
		/// </summary>
		public string CountryCode
		{
			get { return this[19]; }
			set
			{
				// Null or empty clears the field, and any other value must be exactly two
				// characters, so "DEU" throws.
				if (value != null && !value.IsNullOrEmpty() && value.Length != 2)
				{
					throw new System.Exception("Invalid country code " + value);
				}
				this[19] = value;
			}
		}

		public string AdditionalMailingInformation
		{
			get { return this[20]; }
			// Values over 50 characters are cut down to size here instead of being rejected.
			set { this[20] = value.MaxLength(50, false, ""); }
		}

		public string AdditionalAddressInformation
		{
			get { return this[21]; }
			set { this[21] = value.MaxLength(36, false, ""); }
		}

		public string AlternateSalutation
		{
			get { return this[22]; }
			set { this[22] = value; }
		}

		public string AlternateDeliveryIdentifier1
		{
			get { return this[23]; }
			set { this[23] = value; }
		}

		public string AlternateDeliveryIdentifier2
		{
			get { return this[24]; }
			set { this[24] = value; }
		}

		public bool MailingAddressIdentifier
		{
			get { return this[25] == "1"; }
			// False writes null instead of "0", so an unset flag leaves the field empty, and the
			// getter treats only "1" as true.
			set { this[25] = value ? "1" : null; }
		}

		public DateTime? AddressValidFrom
		{
			get { return GetDateNullable(26, false); }
			set { Set(26, value, false); }
		}

		public DateTime? AddressValidTo
		{
			get { return GetDateNullable(27, false); }
			set { Set(27, value, false); }
		}

		public string PhoneNumber
		{
			get { return this[28]; }
			set { this[28] = value.MaxLength(60, false, ""); }
		}

		public string PhoneNumberNotes
		{
			get { return this[29]; }
			set { this[29] = value.MaxLength(40, false, ""); }
		}

		public string ManagementPhoneNumber
		{
			get { return this[30]; }
			set { this[30] = value.MaxLength(60, false, ""); }
		}

		public string ManagementPhoneNumberNotes
		{
			get { return this[31]; }
			set { this[31] = value.MaxLength(40, false, ""); }
		}

		public string EmailAddress
		{
			get { return this[32]; }
			// Unlike the phone and notes fields, this uses IfNoLongerThan rather than MaxLength.
			set { this[32] = value.IfNoLongerThan(60, false); }
		}

		public string EmailAddressNotes
		{
			get { return this[33]; }
			set { this[33] = value.MaxLength(40, false, ""); }
		}

		/// <summary>
		/// Field 110
		/// </summary>
		public int? PaymentDueDays
		{
			// Position 109 is field 110, since the field numbers in the doc comments count from
			// one.
			get { return this.GetInt32(109); }
			set { Set(109, value, false); }
		}
	}
}
