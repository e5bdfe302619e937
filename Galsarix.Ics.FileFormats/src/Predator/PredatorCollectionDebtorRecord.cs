using Galsarix.Ics.Library;
using System;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Predator
{
    public class PredatorCollectionDebtorRecord : PredatorCollectionFileRecord
    {
        /// <summary>
        /// Each debtor record is 631 characters long. The second base argument is the record type
        /// character.
        /// </summary>
        public const int Length = 631;

        public PredatorCollectionDebtorRecord() : base(Length, 'A')
        {
        }
        public PredatorCollectionDebtorRecord(Line line) : base(line)
        {
        }

        /// <summary>
        /// Creditors number, positions 2-8. Number has to be stored in PredatorCreditorIndex.
        /// </summary>
        public string CreditorNumber
        {
            // Field offsets are zero-based, so position 2 in the comment is offset 2 after offset
            // 0. The second argument is the field's end offset.
            get { return GetField(2, 7, true); }
            // A creditor number that is not numeric throws instead of being written.
            set { SetInt32(2, 7, value.ToInt32Nullable(), true); }
        }
        /// <summary>
        /// Customers reference number to debtor(invoice number etc.), positions 9-28.
        /// </summary>
        public string ReferenceNumber { get { return GetField(8, 27, true); } set { SetField(8, 27, value); } }
        /// <summary>
        /// Debtorname, positions 29-58.
        /// </summary>
        public string Name1 { get { return GetField(28, 57, true); } set { SetField(28, 57, value.RemoveControlCharacters(), RecordBase.FieldSizeExceededBehavior.Trim); } }
        /// <summary>
        /// Debtorname, positions 59-88.
        /// </summary>
        public string Name2 { get { return GetField(58, 87, true); } set { SetField(58, 87, value.RemoveControlCharacters(), RecordBase.FieldSizeExceededBehavior.Trim); } }
        /// <summary>
        /// Debtor address, positions 89-118.
        /// </summary>
        public string Address1 { get { return GetField(88, 117, true); } set { SetField(88, 117, value.RemoveControlCharacters()?.Trim(' ', '/'), RecordBase.FieldSizeExceededBehavior.Trim); } }
        /// <summary>
        /// Debtor address, positions 119-148.
        /// </summary>
        public string Address2 { get { return GetField(118, 147, true); } set { SetField(118, 147, value.RemoveControlCharacters()?.Trim(' ', '/'), RecordBase.FieldSizeExceededBehavior.Trim); } }
        /// <summary>
        /// TDebtor zip code, positions 149-155.
        /// </summary>
        public string ZipCode { get { return GetField(148, 154, true); } set { SetField(148, 154, value.RemoveControlCharacters()); } }
        /// <summary>
        /// Identity number, positions 156-168.
        /// </summary>
        public string IdentityNumber { get { return GetField(155, 167, true); } set { SetField(155, 167, value, RecordBase.FieldSizeExceededBehavior.Skip); } }
        /// <summary>
        /// Debtor private phone, positions 169-188.
        /// </summary>
        public string PrivatePhone { get { return GetField(168, 187, true); } set { SetField(168, 187, value, RecordBase.FieldSizeExceededBehavior.Skip); } }
		/// <summary>
		/// Debtor start date, positions 189-199.
		/// </summary>
		public DateTime? StartDate { get { return GetDate(188); } set { SetDate(188, value); } }
		/// <summary>
		/// Debtor category, position 199.
		/// </summary>
		public char? Category { get { return GetChar(198) ?? PredatorCollectionDebtorCategory.Unspecified; } set { SetChar(198, value); } }
        /// <summary>
        /// Debtor city, positions 200-229.
        /// </summary>
        public string City { get { return GetField(199, 228, true); } set { SetField(199, 228, value.RemoveControlCharacters(), RecordBase.FieldSizeExceededBehavior.Trim); } }
        /// <summary>
        /// Second reference number, positions 230-243.
        /// </summary>
        public string ReferenceNumber2 { get { return GetField(229, 242, true); } set { SetField (229, 242, value); } }
		/// <summary>
		/// This flag defines product type, position 244.
		/// </summary>
		public PredatorCollectionProduct Product { get { return PredatorCollectionProductCodes.ToEnumValue(GetField(243, 243, true)); } set { SetField(243, 243, PredatorCollectionProductCodes.ToStringValue(value)); } }
        /// <summary>
        /// Debtor country code, positions 245-246.
        /// </summary>
        public string CountryCode { get { return GetField(244, 245, true); } set { SetField(244, 245, value); } }
        /// <summary>
        /// Email address for debtor, positions 247-284.
        /// </summary>
        public string Email { get { return GetField(246, 284, true); } set { SetField(246, 284, value, RecordBase.FieldSizeExceededBehavior.Skip); } }
        /// <summary>
        /// Collection notice sent to debtor, positions 286-293.
        /// </summary>
        public DateTime? CollectionNoticeSent { get { return GetDateNullable(285); } set { SetDate(285, value); } }
        /// <summary>
        /// Original creditors name and address, position 294-323.
        /// </summary>
        public string OriginalCreditorName { get { return GetField(293, 322, true); } set { SetField(293, 322, value); } }
        /// <summary>
        /// Claim code (if write off), positions 324-325.
        /// </summary>
        public string ClaimCode { get { return GetField(323, 324, true); } set { SetField(323, 324, value); } }
        /// <summary>
        /// Debtors bank account number, positions 326-338.
        /// </summary>
        public string DebtorBankAccountNumber { get { return GetField(325, 337, true); } set { SetField(325, 337, value); } }
        /// <summary>
        /// ClaimCode2, positions 339-343.
        /// </summary>
        public string ClaimCode2 { get { return GetField(338, 342, true); } set { SetField(338, 342, value); } }
        /// <summary>
        /// Legal basis code, positions 344-350.
        /// </summary>
        public string LegalBasis { get { return GetField(343, 349, true); } set { SetField(343, 349, value); } }
        /// <summary>
        /// Is debtor clean in the address database, position 351.
        /// </summary>
        public bool CleanAddresses { get { return GetChar(350) == 'J'; } set { SetChar(350, value ? 'J' : 'N'); } }
        /// <summary>
        /// Debtor is obsolete and no longer available (to recipient), position 352-359.
        /// </summary>
        public DateTime? Obsolescence { get { return GetDate(351); } set { SetDate(351, value); } }
        /// <summary>
        /// Debtor profile code, position 360-363.
        /// </summary>
        public string Profile { get { return GetField(359, 362, true); } set { SetField (359, 362, value); } }
    }
}
