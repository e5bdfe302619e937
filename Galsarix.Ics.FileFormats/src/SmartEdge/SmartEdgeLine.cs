/*
 * Gives typed read and write access to one tab-separated row of an invoice import file, with each
 * property bound to a fixed column and its own text format: money with two decimals, quantities
 * with six, "Y"/"N" flags and short letter codes. Most accessors use one-based column numbers and
 * subtract one before calling the zero-based indexer, but some properties call the indexer or base
 * helpers with a zero-based index directly. Constructors build the row through the base class,
 * fill in blank defaults, then stamp the batch number. The InvoiceLine setter copies an invoice
 * line into the item, amount and new-product columns. It reports lines it cannot use through
 * IsTextLine and LineError, and it reads CreateProducts and DefaultItemType, so those must be set
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.SmartEdge
{
    public class SmartEdgeLine : CsvLine
    {
        /// <summary>
        /// Shared format with a fixed "." decimal separator and two decimals, so money text does
        /// not depend on the thread culture; SetMoney's "N" formatting takes its digit count from
        /// here.
        /// </summary>
        protected static readonly NumberFormatInfo MoneyFormat = new NumberFormatInfo { NumberDecimalDigits = 2, NumberDecimalSeparator = "." };

        /// <summary>
        /// Each constructor sets the defaults before the batch, so a line without these values
        /// starts with business unit 0 and the invoice text.
        /// </summary>
        public SmartEdgeLine(int number, string line, string batchNumber)
            : base(number, line, "\t", '\t', "")
        {
            SetDefaults();
            Batch = batchNumber;
        }

        public SmartEdgeLine(int number, int capacity, string batchNumber)
            : base(number, capacity, '\t', "")
        {
            SetDefaults();
            Batch = batchNumber;
        }

        public SmartEdgeLine(int number, IEnumerable<string> csv, string batchNumber)
            : base(number, csv, '\t', "")
        {
            SetDefaults();
            Batch = batchNumber;
        }

        /// <summary>
        /// Only fills blanks, so values already parsed from an existing row are kept; the Text
        /// setter ignores blank input, so the invoice text is written only when the column is
        /// empty.
        /// </summary>
        private void SetDefaults()
        {
            if (BusinessUnitId == null)
                BusinessUnitId = 0;
            if (Text.IsNullOrWhiteSpace())
                Text = Translations.Invoice;
        }

        /// <summary>
        /// Column numbers are one-based here: GetInteger(6) reads indexer position 5.
        /// </summary>
        protected int? GetInteger(int column)
        {
            return this[column - 1].ToInt32NullableSafe();
        }

        [Obsolete("Use zero-based column index of column number")]
        protected void SetInteger(int column, int? value)
        {
            // A null value writes an empty string, so the column is cleared; the money and numeric
            // setters instead leave the old value in place.
            this[column - 1] = value.HasValue ? value.Value.ToString("0", CultureInfo.InvariantCulture) : "";
        }

        protected override void SetBool(int index, bool value)
        {
            // Takes a zero-based index, unlike the column-number helpers above, and writes "Y" or
            // "N".
            this[index] = value ? "Y" : "N";
        }

        protected decimal? GetMoney(int column)
        {
            return this[column - 1].ToDecimalNullable(MoneyFormat);
        }

        protected void SetMoney(int column, decimal? value)
        {
            // Null leaves the existing column text unchanged, so an amount cannot be cleared
            // through this setter.
            if (!value.HasValue)
                return;

            // Decimal.Round rounds half to even, so 2.345 is written as "2.34" and 2.355 as
            // "2.36".
            this[column - 1] = Decimal.Round(value.Value, 2).ToString("N", MoneyFormat);
        }

        protected decimal? GetNumeric(int column)
        {
            // Parses with a fixed "." separator, matching what SetNumeric writes.
            return this[column - 1].ToDecimalNullable(new NumberFormatInfo { NumberDecimalSeparator = "." });
        }

        protected void SetNumeric(int column, decimal? value, int maxDecimals)
        {
            if (!value.HasValue)
                return;

            // The digit count passed in sets both the rounding and the printed decimals, so 1.5
            // with maxDecimals 6 becomes "1.500000".
            this[column - 1] = Decimal.Round(value.Value, maxDecimals).ToString("N", new NumberFormatInfo { NumberDecimalDigits = maxDecimals, NumberDecimalSeparator = "." });
        }

        public string Batch
        {
            get { return GetByColumnNumber(1); }
            set { SetStringByColumnNumber(1, value, 30); }
        }

        public DateTime TransactionDate
        {
            get { return GetDate(1); }
            set { SetDate(1, value); }
        }

        public int? TransactionAccountNumber
        {
            // Uses the zero-based indexer directly, so index 2 is the third column; the setter
            // stores null when no number is given.
            get { return this[2].ToInt32Nullable(); }
            set { this[2] = value.HasValue ? value.Value.ToString("0", CultureInfo.InvariantCulture) : null; }
        }

        public string TransactionAccountCode
        {
            get { return this[3]; }
            // Zero-based index 3, which is the fourth column, right before
            // TransactionAccountName's column 5; the code is cut to 10 characters.
            set { this[3] = value.MaxLength(10); }
        }

        public string TransactionAccountName
        {
            get { return GetByColumnNumber(5); }
            set { SetStringByColumnNumber(5, value, 50); }
        }

        public int? ContraAccount
        {
            // A missing or unparsable value reads as 0, so this getter never returns null even
            // though the type is nullable.
            get { return GetInteger(6) ?? 0; }
            set { SetInteger(6, value); }
        }

        public string ContraAccountCode
        {
            get { return GetByColumnNumber(7); }
            set { SetStringByColumnNumber(7, value, 10); }
        }

        public string ContraAccountName
        {
            get { return GetByColumnNumber(8); }
            set { SetStringByColumnNumber(8, value, 50); }
        }

        public string Text
        {
            get { return GetByColumnNumber(9); }
            set
            {
                // Blank input is ignored rather than written, so once a text is set it cannot be
                // cleared through this property.
                if (value.IsNullOrWhiteSpace())
                    return;

                SetStringByColumnNumber(9, value, 50);
            }
        }

        public string Reference
        {
            get { return GetByColumnNumber(10); }
            set { SetStringByColumnNumber(10, value, 30); }
        }

        public decimal? GrossAmount
        {
            get { return GetMoney(11); }
            set { SetMoney(11, value); }
        }

        public decimal? NetAmount
        {
            get { return GetMoney(12); }
            set { SetMoney(12, value); }
        }

        public int? VatClass
        {
            get { return GetInteger(13); }
            set { SetInteger(13, value); }
        }

        public string CurrencyCode
        {
            get { return GetByColumnNumber(14); }
            set { SetStringByColumnNumber(14, value, 3); }
        }

        public decimal? CurrencyAmount
        {
            get { return GetMoney(15); }
            set { SetMoney(15, value); }
        }

        public int? BusinessUnitId
        {
            get { return GetInteger(16); }
            set { SetInteger(16, value); }
        }

        public string BusinessUnitCode
        {
            get { return GetByColumnNumber(17); }
            set { SetStringByColumnNumber(17, value); }
        }

        public DateTime? DueDate
        {
            get { return GetDate(17); }
            set { SetDate(17, value); }
        }

        public bool CalculateTax
        {
            // SetBool writes this[18], a zero-based index, so this flag sits in column 19 after
            // BusinessUnitCode's column 17.
            get { return GetBool(18); }
            set { SetBool(18, value); }
        }

        public string TransactionCode
        {
            get { return this[19]; }
            set { Set(19, value.IfNoLongerThan(2, true), true); }
        }

        public VoucherType VoucherType
        {
            get
            {
                // Only the five listed codes map to a voucher type; an empty or any other code
                // throws, so TransactionCode must be filled before this is read.
                switch (TransactionCode)
                {
                    case "IN":
                    case "SR":
                        return VoucherType.Invoice;
                    case "CN":
                    case "DC":
                        return VoucherType.CreditNote;
                    case "DP":
                        return VoucherType.SupplierInvoice;
                    default:
                        throw new Exception("Unknown transaction code: " + TransactionCode);
                }
            }
        }
        
        public string ProduceDocument
        {
            get { return this[20]; }
            set { this[20] = value; }
        }

        public string LineReference
        {
            get { return GetByColumnNumber(23); }
            set { SetStringByColumnNumber(23, value, 30); }
        }
        
        public string Kid
        {
            get { return GetByColumnNumber(24); }
            set { SetStringByColumnNumber(24, value, 25); }
        }

        public SmartEdgeInvoiceLineType LineType
        {
            get
            {
                // An empty column means None, "C" means Totals, and any other non-empty text is
                // treated as an ordinary line.
                string hodeLine = GetByColumnNumber(25);
                if (hodeLine.IsNullOrEmpty())
                    return SmartEdgeInvoiceLineType.None;

                return (hodeLine == "C") ? SmartEdgeInvoiceLineType.Totals : SmartEdgeInvoiceLineType.Line;
            }
            set
            {
                // Each case also sets the book type at zero-based index 35, marking totals rows as
                // customer book and clearing it for the others; an enum value outside these three
                // cases writes nothing.
                switch (value)
                {
                    case SmartEdgeInvoiceLineType.None:
                        SetStringByColumnNumber(25, string.Empty, 1);
                        IsCustomerBook = null;
                        break;

                    case SmartEdgeInvoiceLineType.Line:
                        SetStringByColumnNumber(25, "L", 1);
                        IsCustomerBook = null;
                        break;

                    case SmartEdgeInvoiceLineType.Totals:
                        SetStringByColumnNumber(25, "C", 1);
                        IsCustomerBook = true;
                        break;
                }
            }
        }

        public string LineItemCode
        {
            get { return GetByColumnNumber(26); }
            // Leading spaces, zeros, commas and hyphens are stripped before storing, so "00-123"
            // is written as "123"; the result is cut to 20 characters.
            set { SetStringByColumnNumber(26, value.GetValueOrDefault(String.Empty).TrimStart(' ', '0', ',', '-').GetValueOrDefault("0"), 20); }
        }

        public decimal? LineQuantity
        {
            get { return GetNumeric(27); }
            set { SetNumeric(27, value, 6); }
        }

        public decimal? CostPrice
        {
            get { return GetNumeric(28); }
            set
            {
                // A lifted comparison with null is false, so both null and negative prices throw;
                // zero is accepted.
                if (value >= 0)
                {
                    SetNumeric(28, value, 6);
                    return;
                }

                throw new Exception("Only positive numbers are allowd as cost price");
            }
        }

        public int? WarehouseId
        {
            get { return GetInteger(29); }
            set { SetInteger(29, value); } //На складе (НомерСклад)
        }

        public string WarehouseCode
        {
            get { return GetByColumnNumber(30); }
            set { SetStringByColumnNumber(30, value, 50); }
        }

        public string ItemLineText
        {
            get { return GetByColumnNumber(33); }
            set { SetStringByColumnNumber(33, value, 999); }
        }

        public SmartEdgeItemType NewItemType
        {
            get
            {
                string itemType = GetByColumnNumber(34);
                // Only the four listed codes are understood; an empty column also throws, so read
                // this only on rows where the item type was set.
                switch (itemType)
                {
                    case "P":
                        return SmartEdgeItemType.ProductOrStockItem;

                    case "S":
                        return SmartEdgeItemType.Service;

                    case "IM":
                        return SmartEdgeItemType.RawMaterial;

                    case "F":
                        return SmartEdgeItemType.FreightOrDeliveryCharges;

                    default:
                        throw new Exception("Item type " + itemType + " doesn't exist!");
                }
            }
            set
            {
                string itemType;
                switch (value)
                {
                    case SmartEdgeItemType.ProductOrStockItem:
                        itemType = "P";
                        break;

                    case SmartEdgeItemType.Service:
                        itemType = "S";
                        break;

                    case SmartEdgeItemType.RawMaterial:
                        itemType = "IM";
                        break;

                    case SmartEdgeItemType.FreightOrDeliveryCharges:
                        itemType = "F";
                        break;

                    default:
                        throw new Exception("Enum value " + value + " can't be used as new item type!");
                }
                // The two-character limit is just wide enough for the longest code, "IM".
                SetStringByColumnNumber(34, itemType, 2); //Новая номенклатура:Тип продукта
            }
        }

        public string NewItemName
        {
            get { return GetByColumnNumber(35); }
            set { SetStringByColumnNumber(35, value, 50); } //Новая номенклатура:Name
        }

        bool? IsCustomerBook
        {
            get
            {
                // Zero-based index 35 is column 36, a separate cell from NewItemName in column 35.
                string bookType = this[35];
                if (bookType.IsNullOrEmpty())
                    return null;

                if (bookType == "C")
                    return true;

                if (bookType == "S")
                    return false;

                throw new Exception("Unexpected value: " + bookType);
            }

            // Null clears the cell, true writes "C" and false writes "S".
            set { this[35] = value == null ? null : value.Value ? "C" : "S"; }
        }

        bool? IsSupplier
        {
            // Negating a nullable bool keeps null as null, so an empty book type reads as neither
            // supplier nor customer.
            get { return !IsCustomerBook; }
            set { IsCustomerBook = !value; } //Тип бухгалтерской книги 2: 'S' - account book, 'C' - debtor/customer book
        }

        public bool IsCompany
        {
            // Any value other than "C", including an empty column, reads as a private person.
            get { return GetByColumnNumber(37) == "C"; }
            set { SetStringByColumnNumber(37, value ? "C" : "P", 1); } //Тип юр. лица (c-юр.лицо p-физ.лицо)
        }

        public string DebtorNumber
        {
            get { return GetByColumnNumber(38); }
            set { SetStringByColumnNumber(38, value, 50); } //Номер клиента
        }

        public bool IsPrivatePerson
        {
            get { return !IsCompany; }
            set { IsCompany = !value; }
        }

        public string DebtorName
        {
            get { return GetByColumnNumber(39); }
            set { SetStringByColumnNumber(39, value, 50); }//Имя
        }

        public string DebtorFirstName
        {
            get { return GetByColumnNumber(40); }
            set { SetStringByColumnNumber(40, value, 50); }//Имя
        }

        public string DebtorLastName
        {
            get { return GetByColumnNumber(41); }
            set { SetStringByColumnNumber(41, value, 50); } //Фамилия
        }

        public string DebtorEmail
        {
            get { return GetByColumnNumber(42); }
            set { SetStringByColumnNumber(42, value, 50); } //Адрес эл. почты
        }

        public string DebtorPhone
        {
            get { return GetByColumnNumber(43); }
            set { SetStringByColumnNumber(43, value, 50); }//Телефон
        }

        public string DebtorFax
        {
            get { return GetByColumnNumber(44); }
            set { SetStringByColumnNumber(44, value, 50); }
        }

        public string DebtorVatNumber
        {
            get { return GetByColumnNumber(45); }
            set { SetStringByColumnNumber(45, value, 50); } //НДС Регистрационный номер
        }

        public string DebtorOrganizationNumber
        {
            get { return GetByColumnNumber(46); }
            set { SetStringByColumnNumber(46, value, 20); }
        }

        public string DebtorBankAccountNumber
        {
            get { return GetByColumnNumber(47); }
            set { SetStringByColumnNumber(47, value, 20); }
        }

        public string DebtorAddressLines
        {
            get { return GetByColumnNumber(48); }
            set { SetStringByColumnNumber(48, value, 500); }
        }

        public string DebtorAddressCity
        {
            get { return GetByColumnNumber(49); }
            set { SetStringByColumnNumber(49, value, 50); }
        }

        public string DebtorAddressZipCode
        {
            get { return GetByColumnNumber(50); }
            set { SetStringByColumnNumber(50, value, 50); }
        }

        public string DebtorAddressCountryCode
        {
            get { return GetByColumnNumber(52); }
            set { SetStringByColumnNumber(52, value, 2); } //Адрес страны (2 bytesIso)
        }

        public string OriginalInvoiceNumber
        {
            get { return GetByColumnNumber(56); }
            set { SetStringByColumnNumber(56, value, 30); }
        }

        public string EhfReference
        {
            get { return GetByColumnNumber(57); }
            set { SetStringByColumnNumber(57, value, 50); }
        }

        public int SalesRepresentativeId
        {
            // -1 stands for no sales representative, both for a missing column and, via the
            // setter, for any negative input, so -5 is stored as "-1".
            get { return GetInteger(58) ?? -1; }
            set { SetInteger(58, value < 0 ? -1 : value); } //НомерПредставителя продаж
        }

        public string SalesRepresentativeName
        {
            get { return GetByColumnNumber(59); }
            set { SetStringByColumnNumber(59, value, 100); }
        }

        public string DebtorInvoiceReference
        {
            get { return GetByColumnNumber(60); }
            set { SetStringByColumnNumber(60, value, 30); }
        }

        public string DebtorContact
        {
            get { return GetByColumnNumber(61); }
            set { SetStringByColumnNumber(61, value, 100); }
        }

        public string ItemLineEhfCode
        {
            get { return GetByColumnNumber(62); }
            set { SetStringByColumnNumber(62, value, 50); }
        }

        /// <summary>
        /// The percentage is stored as a fraction with four decimals, so a percent with two
        /// decimals reads back unchanged. For example, 12.5 is stored as "0.1250".
        /// </summary>
        public decimal LineDiscount
        {
            get { return (GetNumeric(63) * 100) ?? 0; }
            // The fraction is rounded half to even, so 12.345 becomes 0.12345, is stored as
            // "0.1234" and reads back as 12.34.
            set { SetNumeric(63, value / 100, 4); }
        }

        public int LineProjectNumber
        {
            get { return GetInteger(64) ?? 0; }
            set { SetInteger(64, value); } //Ссылка Проект(PRJR_NO)
        }

        public string LineProjectNameOrCode
        {
            get { return GetByColumnNumber(65); }
            set { SetStringByColumnNumber(65, value, 100); }
        }

        public IDebtor Debtor
        {
            get
            {
                // Only the first comma-separated piece becomes Address1, and the last becomes
                // Address2 when there are two or more; pieces in between are not carried into the
                // debtor.
                var lines = DebtorAddressLines.Split(",");

                return new Debtor
                {
                    Number = DebtorNumber,
                    Name = DebtorName,
                    FirstName = DebtorFirstName,
                    LastName = DebtorLastName,
                    Address = new Address
                    {
                        Address1 = lines.FirstOrDefault(),
                        Address2 = lines.Length > 1 ? lines.Last() : null,
                        City = DebtorAddressCity,
                        ZipCode = DebtorAddressZipCode,
                        CountryCode = DebtorAddressCountryCode
                    },
                    Email = DebtorEmail,                    
                    OrganisationNumber = DebtorOrganizationNumber,
                    Phone = DebtorPhone
                };
            }
        }

        public IInvoiceLine InvoiceLine
        {
            set
            {
                // Lines without a product number, without any of the four amounts, or failing
                // HasAmounts are only flagged as text lines, and no columns are written for them.
                if (value == null || value.NetAmount == null || value.NetUnitPrice == null || value.Amount == null || value.Quantity == null || !value.HasAmounts() || value.ProductNumber.IsNullOrEmpty())
                {
                    IsTextLine = true;
                    return;
                }

                ItemLineText = value.Text;
                LineItemCode = value.ProductNumber;
                // The project code is converted with ToInt32 and stored as the project number only
                // when present; LineProjectNameOrCode below prefers the project name and falls
                // back to this code.
                if (!value.ProjectCode.IsNullOrEmpty())
                    LineProjectNumber = value.ProjectCode.ToInt32();

                LineReference = value.Project;

                LineQuantity = value.Quantity;
                // The warehouse comes from DepartmentCode here and may be replaced for stock items
                // when products are created below.
                WarehouseId = value.DepartmentCode.ToInt32Nullable();
                LineProjectNameOrCode = value.Project.GetValueOrDefault(value.ProjectCode);
                // A positive VAT amount both sets VAT class -1 and turns on tax calculation;
                // otherwise VatClass keeps whatever the row held.
                bool taxable = value.VatAmount > 0;
                if (taxable)
                    VatClass = -1;
                // The CostPrice setter throws on a negative unit price, which stops the assignment
                // after the columns above have already been written.
                CostPrice = value.NetUnitPrice;
                LineDiscount = value.DiscountPercentage.GetValueOrDefault();
                CalculateTax = taxable;

                // Zero-quantity lines keep the item columns but get no amounts or line type; the
                // error text makes HasError true.
                if (value.Quantity == 0)
                {
                    LineError = "Quantity is null";
                    return;
                }

                // The currency amount is given the same gross amount, with no conversion.
                GrossAmount = value.Amount;
                NetAmount = value.NetAmount;
                CurrencyAmount = value.Amount;
                // Setting the line type to Line also clears the book type cell at index 35.
                LineType = SmartEdgeInvoiceLineType.Line; //Типстроки(L = line,C = Итого)

                // CreateProducts must be set before this setter runs, since it is read here rather
                // than stored for later.
                if (!CreateProducts)
                    return;

                NewItemName = value.Text;

                SmartEdgeItemType itemType;
                // Enum.TryParse accepts an enum name with matching case or a numeric string, so a
                // category number can choose the item type directly.
                if (!value.ProductCategoryNumber.IsNullOrEmpty() && Enum.TryParse(value.ProductCategoryNumber, out itemType))
                {
                    NewItemType = itemType;

                    if (itemType == SmartEdgeItemType.ProductOrStockItem)
                        WarehouseId = value.Department.ToInt32NullableSafe() ?? 0;
                }
                else
                    NewItemType = DefaultItemType.GetValueOrDefault(SmartEdgeItemType.Service);
            }
        }

        /// <summary>
        /// CreateProducts and DefaultItemType are inputs read by the InvoiceLine setter; LineError
        /// and IsTextLine are its outputs, and HasError is derived from LineError being non-empty.
        /// </summary>
        public bool CreateProducts { get; set; }
        public string LineError { get; set; }
        public bool HasError { get { return !LineError.IsNullOrEmpty(); } }
        public bool IsTextLine { get; set; }
        public SmartEdgeItemType? DefaultItemType { get; set; }
    }
}
