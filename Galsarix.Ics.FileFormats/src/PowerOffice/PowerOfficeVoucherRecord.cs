/*
 * Builds one row of the [Vouchers] section from a ledger transaction, storing each field as a
 * named column through the base record's indexer and typed Get/Set helpers. The constructor copies
 * the common fields. It then fills account and VAT fields for accounting lines, or customer and
 * contact fields for receivable lines, and rejects every other ledger type. The properties map
 * readable names to the file's column names. GetColumns lists the fixed columns first, then any
 * further columns the base record reports.
 */
using System;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.PowerOffice
{
    /// <summary>
    /// The base record is created with the section header '[Vouchers]'. All property values live in
    /// the base record's columns, not in fields of this class.
    /// </summary>
    public class PowerOfficeVoucherRecord : PowerOfficeFileRecord
    {
        public PowerOfficeVoucherRecord(ILedgerTransaction t) : base("[Vouchers]")
        {
            // Throws ArgumentNullException both for a null transaction and for a transaction whose
            // VoucherNumber is null, because the ?? covers the whole expression.
            VoucherNumber = t?.VoucherNumber ?? throw new ArgumentNullException(nameof(t));
            InvoiceNumber = t.InvoiceNumber.ToInt64Nullable();
            Kid = t.Kid;
            DueDate = t.DateDue;
            Text = t.Text;
            // Document date and posting date both take the transaction date.
            PostingDate = DocumentDate = t.Date;
            Amount = t.GetAmount();
            Currency = t.Currency;
            VoucherType = t.VoucherType.AsPowerOfficeVoucherType();
            // Project and department codes are copied for every ledger type; their names are never
            // set here.
            ProjectCode = t.ProjectCode;
            DepartmentCode = t.DepartmentCode;
            
            switch (t.LedgerType)
            {
                case LedgerType.Accounting:
                    Account = t.AccountNumber;
                    AccountName = t.AccountName;
                    // A non-blank TaxCode takes precedence over VatClass and must parse as a
                    // PowerOfficeVatCode member name or number, or the constructor throws. A blank
                    // TaxCode falls back to mapping VatClass.
                    if (!string.IsNullOrWhiteSpace(t.TaxCode))
                    {
                        if (Enum.TryParse(t.TaxCode, out PowerOfficeVatCode powerOfficeVatCode))
                            VatCode = powerOfficeVatCode;
                        else 
                            throw new Exception($"Unknown VAT code {t.TaxCode}");
                    }
                    else
                    {
                        VatCode = t.VatClass.AsPowerOfficeVatCode();
                    }
                        
                    break;

                case LedgerType.AccountsReceivable:
                    // Receivable lines get no VAT handling and use the ledger account number as
                    // the customer number; Account and AccountName stay unset.
                    VatCode = PowerOfficeVatCode.NoVatHandling;
                    CustomerNumber = t.AccountNumber;
                    if (t.Debtor != null)
                    {
                        var d = t.Debtor;
                        ContactName = d.Name;
                        // The phone number falls back from Phone to CellPhone to PrivatePhone
                        // through the GetValueOrDefault chain.
                        Phone = d.Phone.GetValueOrDefault(d.CellPhone).GetValueOrDefault(d.PrivatePhone);
                        Email = d.Email;
                        OrganisationNumber = d.OrganisationNumber;
                        ContactGroup = d.CustomerGroup;
                        // Address fields are set only when the debtor has an address. The
                        // CountryCode setter throws for any non-null value that is not two
                        // characters, so a debtor country of 'NOR' aborts the whole record while
                        // 'NO' passes.
                        if (d.Address != null)
                        {
                            var a = d.Address;
                            Address1 = a.Address1;
                            Address2 = a.Address2;
                            ZipCode = a.ZipCode;
                            City = a.City;
                            CountryCode = a.CountryCode;
                        }
                    }
                    break;
                default:
                    // Any other LedgerType value ends construction with NotSupportedException.
                    throw new NotSupportedException($"LedgerType {t.LedgerType} is not yet supported");
            }
        }

        #region General fields

        /// <summary>
        /// Each property reads and writes a base column, and several column names differ from the
        /// property name: Kid uses 'CID', Text uses 'Description', Bic uses 'Swift' and
        /// OrganisationNumber uses 'OrganizationNo'.
        /// </summary>
        public string VoucherNumber { get => this["VoucherNo"]; set => this["VoucherNo"] = value; }
        public DateTime DocumentDate { get => GetDate("DocumentDate"); set => Set("DocumentDate", value); }
        public DateTime PostingDate { get => GetDate("PostingDate"); set => Set("PostingDate", value); }
        public PowerOfficeVoucherType VoucherType
        {
            get
            {
                // If the stored value does not convert through Get, the column is reread as a
                // nullable integer and cast; a null integer gives the enum value 0.
                try { return Get<PowerOfficeVoucherType>("VoucherType"); }
                catch (Exception) { return (PowerOfficeVoucherType)GetInt32Nullable("VoucherType").GetValueOrDefault(); }
            }
            set => Set("VoucherType", value);
        }
        public string Account { get => this["Account"]; set => this["Account"] = value; }
        public string AccountName { get => this["AccountName"]; set => this["AccountName"] = value; }
        /// <summary>
        /// VatCode has no such fallback, so an unreadable VAT column surfaces the exception from
        /// Get.
        /// </summary>
        public PowerOfficeVatCode VatCode { get => Get<PowerOfficeVatCode>("VAT"); set => Set("VAT", value); }
        public decimal Amount { get => GetDecimal("Amount"); set => Set("Amount", value); }
        public string Currency { get => this["Currency"]; set => this["Currency"] = value; }
        public decimal CurrencyAmount { get => GetDecimal("CurrencyAmount"); set => Set("CurrencyAmount", value); }
        public decimal DiscountPercentage { get => GetDecimal("DiscountPercentage"); set => Set("DiscountPercentage", value); }
        public long Quantity { get => GetInt64("Quantity"); set => Set("Quantity", value); }
        public long? InvoiceNumber { get => GetInt64Nullable("InvoiceNo"); set => Set("InvoiceNo", value); }
        public string Kid { get => this["CID"]; set => this["CID"] = value; }
        public DateTime? DueDate { get => GetDateTimeNullable("DueDate"); set => Set("DueDate", value); }
        public string Text { get => this["Description"]; set => this["Description"] = value; }
        public string Reference { get => this["Reference"]; set => this["Reference"] = value; }
        public int? SalesPersonNumber { get => GetInt32Nullable("SalesPersonEmployeeNo"); set => Set("SalesPersonEmployeeNo", value); }
        public string SalesPersonName { get => this["SalesPersonName"]; set => this["SalesPersonName"] = value; }
        public int Accrual { get => GetInt32("Accrual"); set => Set("Accrual", value); }

        #endregion

        #region Contact fields

        public string CustomerNumber { get => this["CustomerNo"]; set => this["CustomerNo"] = value; }
        public string SupplierNumber { get => this["SupplierNo"]; set => this["SupplierNo"] = value; }
        public string EmployeeNumber { get => this["EmployeeNo"]; set => this["EmployeeNo"] = value; }
        public string ContactName { get => this["ContactName"]; set => this["ContactName"] = value; }
        public string ContactGroup { get => this["ContactGroup"]; set => this["ContactGroup"] = value; }
        public DateTime? CustomerSince { get => GetDateTimeNullable("CustomerSince"); set => Set("CustomerSince", value); }
        public DateTime? EmployeeSince { get => GetDateTimeNullable("EmployeeSince"); set => Set("EmployeeSince", value); }
        public bool IsVatFree { get => GetBoolean("IsVatFree"); set => Set("IsVatFree", value); }
        public string Phone { get => this["Phone"]; set => this["Phone"] = value; }
        public string Email { get => this["Email"]; set => this["Email"] = value; }
        public string Web { get => this["Web"]; set => this["Web"] = value; }
        public string OrganisationNumber { get => this["OrganizationNo"]; set => this["OrganizationNo"] = value; }
        public string Address1 { get => this["MailAddress1"]; set => this["MailAddress1"] = value; }
        public string Address2 { get => this["MailAddress2"]; set => this["MailAddress2"] = value; }
        public string ZipCode { get => this["MailPostcode"]; set => this["MailPostcode"] = value; }
        public string City { get => this["MailCity"]; set => this["MailCity"] = value; }

        public string CountryCode
        {
            get => this["MailCountry"];
            set
            {
                // Null clears the column. Any other value must have exactly two characters, so
                // 'NO' is stored and 'NOR' throws.
                if (value != null && value.Length != 2)
                    throw new Exception("Invalid country code " + value);
                this["MailCountry"] = value;
            }
        }

        public string DeliveryAddress1 { get => this["DeliveryAddress1"]; set => this["DeliveryAddress1"] = value; }
        public string DeliveryAddress2 { get => this["DeliveryAddress2"]; set => this["DeliveryAddress2"] = value; }
        public string DeliveryZipCode { get => this["DeliveryPostcode"]; set => this["DeliveryPostcode"] = value; }
        public string DeliveryCity { get => this["DeliveryCity"]; set => this["DeliveryCity"] = value; }

        public string DeliveryCountryCode
        {
            get => this["DeliveryCountry"];
            set
            {
                // Follows the same two-character rule as CountryCode.
                if (value != null && value.Length != 2)
                    throw new Exception("Invalid country code " + value);
                this["DeliveryCountry"] = value;
            }
        }

        public string BankAccount { get => this["BankAccount"]; set => this["BankAccount"] = value; }
        public string Iban { get => this["Iban"]; set => this["Iban"] = value; }
        public string Bic { get => this["Swift"]; set => this["Swift"] = value; }
        public string ContactPersonFirstName { get => this["ContactPersonFirstName"]; set => this["ContactPersonFirstName"] = value; }
        public string ContactPersonLastName { get => this["ContactPersonLastName"]; set => this["ContactPersonLastName"] = value; }
        public string ContactPersonPhone { get => this["ContactPersonPhone"]; set => this["ContactPersonPhone"] = value; }
        public string ContactPersonEmail { get => this["ContactPersonEmail"]; set => this["ContactPersonEmail"] = value; }

        #endregion

        #region Additional properties

        public string ProjectCode { get => this["ProjectCode"]; set => this["ProjectCode"] = value; }
        public string ProjectName { get => this["ProjectName"]; set => this["ProjectName"] = value; }
        public string DepartmentCode { get => this["DepartmentCode"]; set => this["DepartmentCode"] = value; }
        public string DepartmentName { get => this["DepartmentName"]; set => this["DepartmentName"] = value; }
        public PowerOfficeInvoiceDelivery InvoiceDelivery
        {
            get
            {
                // Uses the same fallback as VoucherType: an unconvertible value is reread as an
                // integer, giving 0 when there is none.
                try { return Get<PowerOfficeInvoiceDelivery>("InvoiceDelivery"); }
                catch (Exception) { return (PowerOfficeInvoiceDelivery)GetInt32Nullable("InvoiceDelivery").GetValueOrDefault(); }
            }
            set => Set("InvoiceDelivery", value);
        }

        #endregion


        /// <summary>
        /// Union keeps first occurrences and compares case-insensitively. The fixed list therefore
        /// comes first in its own order, and a base column such as 'amount' is dropped as a
        /// duplicate of 'Amount'. Other base columns follow in their own order.
        /// </summary>
        public override string[] GetColumns() => _knownColumns.Union(base.GetColumns(), StringComparer.InvariantCultureIgnoreCase).ToArray();

        /// <summary>
        /// Columns missing from this list, such as Quantity, Reference or SupplierNo, appear in
        /// GetColumns only when the base record reports them.
        /// </summary>
        private readonly static string[] _knownColumns = new[] 
        {        
            "VoucherNo",
            "DocumentDate",
            "PostingDate",
            "VoucherType",
            "Account",
            "AccountName",
            "VAT",
            "Amount",
            "Currency",
            "CurrencyAmount",
            "InvoiceNo",
            "CID",
            "DueDate",
            "Description",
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
            "MailCountry",
            "ProjectCode",
            "ProjectName",
            "DepartmentCode",
            "DepartmentName"
        };
    }
}
