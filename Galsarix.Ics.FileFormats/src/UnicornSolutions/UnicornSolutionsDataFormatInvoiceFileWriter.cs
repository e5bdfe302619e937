/*
 * Builds one collection XML document from invoice vouchers. The transfer condition picks the root
 * type and file type, and the vouchers are grouped by debtor number. Each voucher becomes one case
 * holding its lines, one debtor with one address, and one transaction. The whole transfer is
 * validated before it is serialized, so a failure leaves the stream untouched. The name, birth
 * date, organisation number and debtor type rules live in the helper methods, which all read the
 * writer's settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    [DisplayName("Unicorn Solutions Data Format (UnicornBOX import format) - File type 4 USDF-Debt Collecting (DC)")]
    [FileFormatType(FileFormatType.Xml)]
    public class UnicornSolutionsDataFormatInvoiceFileWriter : UnicornBaseWriter
    {
        /// <summary>
        /// Chooses the root type in Write. A value outside the three handled cases makes Write
        /// throw.
        /// </summary>
        [Description("When to send invoices to collection")]
        public InvoiceTransferCondition TransferCondition { get; set; }

        /// <summary>
        /// Passed to the organisation number parser with the debtor's own country code.
        /// </summary>
        public string CreditorCountryCode { get; set; }

        /// <summary>
        /// Only used when IsPrivatePerson gives no answer. In that case a debtor without a first
        /// name becomes "N" and one with a first name becomes "P".
        /// </summary>
        [Description("Set to true if a debtor should be set to company instead of private person by default")]
        public bool SetDebtorsToCompanyAsDefault { get; set; }

        /// <summary>
        /// Forces "N" for every debtor. It cannot be combined with SetDebtorsToCompanyAsDefault,
        /// because GetDebtorType throws when both are on.
        /// </summary>
        [Description("Set to true if all debtors should be set to company instead of private person")]
        public bool AlwaysSetDebtorsToCompany { get; set; }

        public override void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable)
        {
            IReadOnlyCollection<IVoucher> vouchers = Filter(vouchersEnumerable).ToReadOnlyCollection();

            // An empty set after filtering writes nothing.
            if (!vouchers.Any()) return;

            if (vouchers.Any(v => v.VoucherType != VoucherType.Invoice)) throw new Exception(string.Format("All invoices must be of voucher type '{0}'", VoucherType.Invoice));

            InvoiceInfoBase transfer;

            // SendAll maps to file type IN, ReadyForCollectionWarning to DW and
            // CreditorSendsCollectionWarningFirst to DC, through the constructors of the chosen
            // types.
            switch (TransferCondition)
            {
                case InvoiceTransferCondition.SendAll:
                    {
                        transfer = new InvoiceTransfer();
                        break;
                    }

                case InvoiceTransferCondition.ReadyForCollectionWarning:
                    {
                        transfer = new InvoiceForCollection();
                        break;
                    }

                case InvoiceTransferCondition.CreditorSendsCollectionWarningFirst:
                    {
                        transfer = new InvoiceTransferCaseFollowUp();
                        break;
                    }

                default:
                    {
                        throw new Exception("You must specify the conditions for sending invoices to collection.");
                    }
            }

            // A single transfer object collects the cases of every debtor, and one XML document
            // is serialized to the stream after all of them are gathered.
            List<Case<InvoiceTransaction>> cases = new List<Case<InvoiceTransaction>>();

            // The grouping key is the debtor number as an int. Each voucher in a group still
            // becomes its own case, so two invoices for debtor 7 give two cases, both with debtor
            // number 7.
            foreach (IGrouping<int, IVoucher> grouping in vouchers.GroupBy(v => v.Debtor.Number.ToInt32()))
            {
                int debtorNumber = grouping.Key;

                // The header values are the same on every pass.
                transfer.HeaderInfo.PrincipalId = PrincipalId;
                transfer.HeaderInfo.FileVersion = "1.0";
                transfer.HeaderInfo.FileCreator = "melvilio";

                // The warning date is only filled for CreditorSendsCollectionWarningFirst. It is
                // read from the voucher's CollectionWarningDate property in the invariant culture,
                // and today is used when that property is missing or cannot be read. For the other
                // conditions it stays null.
                cases.AddRange(grouping.Select(v => new Case<InvoiceTransaction>
                                                              {
                                                                  PrincipalId = PrincipalId,
                                                                  DebtorNumber = debtorNumber,
                                                                  CaseNumber = v.NumberFormatted,
                                                                  InvoiceItems = AsUnicornLines(v.NumberFormatted, v.Lines).ToList(),
                                                                  DebtorList = AsUnicornDebtorList(debtorNumber, v),
                                                                  CaseDebtWarning = TransferCondition == InvoiceTransferCondition.CreditorSendsCollectionWarningFirst ? (v.Properties.TryGet("CollectionWarningDate").ParseDateNullable(CultureInfo.InvariantCulture) ?? DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture): null,
                                                                  TransactionList = AsUnicornInvoiceTransactions(debtorNumber, v)
                                                              }));
            }

            ((IInvoiceTransferCase) transfer).Cases = cases;

            // Validates every nested object. A failure throws with the results and the whole
            // transfer as indented JSON, before anything has been written.
            ValidationContext context = new ValidationContext(transfer, null, null);
            List<ValidationResult> validationResults = new List<ValidationResult>();

            if (!Validator.TryValidateObject(transfer, context, validationResults, true))
            {
                throw new Exception("Validation failed because of: " + Environment.NewLine + Newtonsoft.Json.JsonConvert.SerializeObject(validationResults, Newtonsoft.Json.Formatting.Indented) + Environment.NewLine + "Validated object: " + Environment.NewLine + Newtonsoft.Json.JsonConvert.SerializeObject(transfer, Newtonsoft.Json.Formatting.Indented));
            }

            // The serializer is built from the runtime type, so the root element and the members
            // written come from the subclass chosen above.
            XmlSerializer xmlSerializer = new XmlSerializer(transfer.GetType());
            xmlSerializer.Serialize(stream, transfer);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until it is enumerated; the caller's ToList forces
        /// it. A null line list yields nothing before the case number is checked, and an empty case
        /// number throws on first enumeration.
        /// </summary>
        protected IEnumerable<InvoiceItem> AsUnicornLines(string caseNumber, IEnumerable<IInvoiceLine> lines)
        {
            if (lines == null) yield break;
            if (string.IsNullOrEmpty(caseNumber)) throw new ArgumentException("Value cannot be null or empty.", nameof(caseNumber));

            IReadOnlyCollection<IInvoiceLine> invoiceLines = lines.ToReadOnlyCollection();

            foreach (IInvoiceLine line in invoiceLines)
            {
                // Missing values get defaults: a null text becomes "-", a null price or amount
                // becomes "0.00", and a quantity of 2.7 becomes 2. A null discount rate or
                // discount amount stays null.
                InvoiceItem item = new InvoiceItem
                                   {
                                       CreditorReference = caseNumber,
                                       ProductNumber = line.ProductNumber,
                                       Text = line.Text ?? "-",
                                       VatRate = line.GetVatPercentage().ToString("0.00", CurrencyFormat),
                                       NetUnitPrice = (line.NetUnitPrice ?? 0).ToString("0.00", CurrencyFormat),
                                       NetAmount = (line.NetAmount ?? 0).ToString("0.00", CurrencyFormat),
                                       DiscountRate = line.DiscountPercentage?.ToString("0.00", CurrencyFormat),
                                       DiscountAmount = line.GetNetDiscountAmount(true)?.ToString("0.00", CurrencyFormat),
                                       ItemsSoldNumber = Math.Floor(line.Quantity ?? 0).ToInt32()
                                    };
                yield return item;
            }
        }

        /// <summary>
        /// Each voucher gets exactly one transaction. The due date falls back to the voucher date,
        /// a null text becomes an empty string, and the amount follows GetRemainder.
        /// </summary>
        protected List<InvoiceTransaction> AsUnicornInvoiceTransactions(int debtorNumber, IVoucher v)
        {
            return new List<InvoiceTransaction>
            {
                new InvoiceTransaction
                {
                    PrincipalId = PrincipalId, 
                    DebtorNumber = debtorNumber, 
                    Date = v.Date.ToString(DateTimeFormat, CultureInfo.InvariantCulture), 
                    DueDate = (v.DateDue ?? v.Date).ToString(DateTimeFormat, CultureInfo.InvariantCulture), 
                    Amount = GetRemainder(v).ToString("0.00", CurrencyFormat), Info = v.Text ?? String.Empty, 
                    Kid = v.Kid, 
                    Number = v.NumberFormatted
                }
            };
        }

        /// <summary>
        /// Returns a single debtor with a single address for the voucher. Its fields are derived as
        /// described in the steps below.
        /// </summary>
        protected List<UnicornDebtor> AsUnicornDebtorList(int debtorNumber, IVoucher v)
        {
            string orgNumber;

            try
            {
                // A NotSupportedException from the parser keeps the raw organisation number. Any
                // other exception propagates out of Write.
                orgNumber = OrganisationNumber.Parse(v.Debtor.Address.CountryCode.GetValueOrDefault(CreditorCountryCode), v.Debtor.OrganisationNumber, false);
            }
            catch (NotSupportedException)
            {
                orgNumber = v.Debtor.OrganisationNumber;
            }

            
            string firstName;
            string lastName; 

            // When either name part is present, both are used as they are. Otherwise the full Name
            // goes into the last name and the first name stays null.
            if (!v.Debtor.FirstName.IsNullOrEmpty() || !v.Debtor.LastName.IsNullOrEmpty())
            {
                firstName = v.Debtor.FirstName;
                lastName = v.Debtor.LastName;

            }
            else
            {
                firstName = null;
                lastName = v.Debtor.Name;
            }

            // Only a trimmed person number of exactly 11 characters gives a birth date. Its first
            // six characters are read as ddMMyy, so "01028512345" gives "010285", which is day 01,
            // month 02, year 85. Any other length gives null.
            DateTime? birthDate =
                v.Debtor.PersonNumber?.Trim()
                    .IfLengthEquals(11)
                    ?.Substring(0, 6)
                    .TryParseDateExact("ddMMyy");

            return new List<UnicornDebtor>
            {
                new UnicornDebtor
                {
                    PrincipalId = PrincipalId,
                    DebtorNumber = debtorNumber,
                    BirthDate = birthDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    PersonNumber = v.Debtor.PersonNumber,
                    OrganizationNumber = orgNumber,
                    DebtorLastName = lastName,
                    DebtorFirstName = firstName,
                    DebtorMail = v.Debtor.Email,
                    DebtorHome = v.Debtor.PrivatePhone,
                    DebtorMobile = v.Debtor.CellPhone,
                    DebtorWork = v.Debtor.Phone,
                    AddressList = new List<DebtorAddress>
                    {
                        new DebtorAddress
                        {
                            PrincipalId = PrincipalId,
                            DebtorNumber = debtorNumber,
                            DebtorAdress1 = (v.Debtor.Address.Address1.IfNotNullOrWhiteSpace() ?? "⠀").MaxLength(40),
                            DebtorAdress2 = v.Debtor.Address.Address2,
                            DebtorCity = v.Debtor.Address.City,
                            DebtorZip = v.Debtor.Address.ZipCode,
                            DebtorCountryCode = v.Debtor.Address.CountryCode,
                        }
                    },
                    DebtorDebtype = GetDebtorType(v.Debtor)
                }
            };
        }

        /// <summary>
        /// Returns "P" or "N". The checks run in order: the conflicting flags throw, then
        /// AlwaysSetDebtorsToCompany gives "N", then a known IsPrivatePerson answer decides. After
        /// that SetDebtorsToCompanyAsDefault decides by first name. Without any of these, a debtor
        /// with an organisation number gets "N" and one without gets "P".
        /// </summary>
        private string GetDebtorType(IDebtor debtor)
        {
            // Because this runs for each debtor while the cases are built, the conflict throws
            // before anything is serialized.
            if (AlwaysSetDebtorsToCompany && SetDebtorsToCompanyAsDefault) throw new Exception("AlwaysSetDebtorsToCompany and not be activated when SetDebtorsToCompanyAsDefault is activated");
            if (AlwaysSetDebtorsToCompany) return "N";

            bool? isPrivatePerson = debtor.IsPrivatePerson();
            if (isPrivatePerson != null)
            {
                return isPrivatePerson.Value ? "P" : "N";
            }

            if (SetDebtorsToCompanyAsDefault)
            {
                return debtor.FirstName.IsNullOrEmpty() ? "N" : "P";
            }
            
            return debtor.OrganisationNumber.IsNullOrEmpty() ? "P" : "N";
        }
    }
}
