/*
 * Deserializes a Cordel 2.0 XML stream into vouchers, trying a full export document first and a
 * bare invoice list second. Invoices become vouchers with optional lines, with extra lines for
 * summed environmental fees and the invoice fee, a small rounding amount and an optional PDF copy.
 * Payments become vouchers with the paid amount negated. GetOnlyPayments chooses invoices,
 * payments or both, while GetInvoiceLines and GetPrintedInvoices count as true when null. Vouchers
 * are gathered into a list before returning, so one failing record aborts the whole read.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.Cordel
{
    [DisplayName("Cordel 2.0 XML")]
    [FileFormatType(FileFormatType.Xml)]
    public class Cordel20XmlReader : IInvoiceFileReader
    {
        /// <summary>
        /// Sales account for the extra line built from the invoice's Gebyr amount.
        /// </summary>
        public string FeeAccountNumber { get; set; }

        [Description("Account number for \"Miljøgebyr\"")]
        public string EnvironmentalFeeAccountNumber { get; set; }

        /// <summary>
        /// If not set, get both payments and invoices/credit notes (e.g. when getting open entries).
        /// If set to false, get only invoices/credit notes.
        /// If set to true, get only payments.
        /// Will be set automatically based on the selection.
        /// </summary>
        [Editable(false)]
        [Description("If not set, get both payments and invoices/credit notes (e.g. when getting open entries). If set to false, get only invoices/credit notes. If set to true, get only payments. Will be set automatically based on the selection.")]
        public bool? GetOnlyPayments { get; set; }

        /// <summary>
        /// Invoice conversion applies ?? true, so only an explicit false leaves the copy out.
        /// </summary>
        [Description("Default: True. Will be set automatically based on the selection.")]
        public bool? GetPrintedInvoices { get; set; }

        /// <summary>
        /// When false, no lines, fee lines or rounding are produced and the voucher's Lines stays
        /// null.
        /// </summary>
        [Description("Default: True Will be set automatically based on the selection.")]
        public bool? GetInvoiceLines { get; set; }
        [return: NotNull]
        public IEnumerable<IVoucher> Read([NotNull] Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Filled by whichever of the two deserialization attempts succeeds.
            Cordel20Eksport cordel20Export;
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { ValidationType = ValidationType.None }))
            {
                try
                {
                    // First attempt: the document root is the export wrapper, which can hold both
                    // an invoice list and a payment list.
                    XmlSerializer serializer = new XmlSerializer(typeof(Cordel20Eksport));
                    if (!(serializer.Deserialize(reader) is Cordel20Eksport cordel20ExportTmp))
                    {
                        throw new Exception($"[CORDEL 2.0 SERIALIZER] Could not read file with contents: {reader}");
                    }

                    cordel20Export = cordel20ExportTmp;
                }
                catch (Exception ex)
                {
                    // Second attempt: a document whose root is FakturaListe, wrapped into an
                    // export object that has no payments.
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Cordel20FakturaListe));
                        if (!(serializer.Deserialize(reader) is Cordel20FakturaListe cordelFakturaListe))
                        {
                            throw new Exception($"[CORDEL 2.0 LEGACY SERIALIZER] Could not read file with contents: {reader}");
                        }

                        cordel20Export = new Cordel20Eksport {FakturaListe = cordelFakturaListe};
                    }
                    catch (Exception legacyEx)
                    {
                        // Both exceptions are kept, the legacy failure first, so the caller can
                        // see why each format was rejected.
                        throw new AggregateException("[CORDEL 2.0 SERLIALIZER] Could not deserialize XML.", legacyEx, ex);
                    }
                }
            }

            var vouchers = new List<IVoucher>();

            // Invoices are read when GetOnlyPayments is null or false.
            if (GetOnlyPayments != true)
            {
                if (cordel20Export.FakturaListe?.Fakturaer != null)
                {
                    // Null entries and invoices without a number are skipped, because the
                    // null-conditional makes the test null rather than true.
                    foreach (var f in cordel20Export!.FakturaListe.Fakturaer.Where(f => f?.FakturaNummer.IsNotNullOrEmpty() == true))
                    {
                        try
                        {
                            vouchers.Add(ToVoucher(f));
                        }
                        catch (Exception e)
                        {
                            // The message uses the invoice's ToString, which gives its voucher
                            // type and number.
                            throw new Exception($"Failed to get voucher for invoice {f}", e);
                        }
                    }
                }
            }

            // Payments are read when GetOnlyPayments is null or true.
            if (GetOnlyPayments != false)
            {
                if (cordel20Export.BetalingsListe?.Betalinger != null)
                {
                    // If 'GetOnlyPayments' is null (get everything), we need to get open entries balance as well.
                    bool setRemainder = GetOnlyPayments is null;
                    // Payments without a Bilagsnummer are skipped the same way as invoices without
                    // a number.
                    foreach (var b in cordel20Export.BetalingsListe.Betalinger.Where(b => b?.Bilagsnummer.IsNotNullOrEmpty() == true))
                    {
                        try
                        {
                            vouchers.Add(ToVoucher(b, setRemainder));
                        }
                        catch (Exception e)
                        {
                            throw new Exception($"Failed to get voucher for payment {b}", e);
                        }
                    }
                }
            }

            return vouchers;
        }

        /// <summary>
        /// Builds a payment voucher. The customer and its address are required, and a missing one
        /// throws.
        /// </summary>
        private static IVoucher ToVoucher(Cordel20Betaling b, bool setRemainder)
        {
            Cordel20Kunde k = b.Kunde ?? throw new Exception("Customer must be set on all payments");
            Cordel20Adresse a = k.Adresse ?? throw new Exception("Address must be set on all customers");

            // Amount is the negated paid amount, so BetaltBelop 500 gives -500. A null BetaltBelop
            // makes the negation null and throws. Remainder is copied only when everything is
            // being read.
            var voucher = new Voucher
            {
                NumberFormatted = b.Bilagsnummer,
                InvoiceNumber = b.FakturaNummer,
                Date = b.BetaltDato,
                DateDue = b.ForfallsDato.IfNotNullOrDefaultOrMinValue(),
                Amount = -b.BetaltBelop ?? throw new NullReferenceException(nameof(b.BetaltBelop)),
                Remainder = setRemainder ? b.Restanse : null,
                Debtor = new Debtor
                {
                    Number = k.KundeNummer,
                    Name = k.Navn,
                    Email = k.Epost?.Trim(),
                    Phone = k.Telefon?.Trim(),
                    CellPhone = k.MobilTelefon?.Trim(),
                    Address = new Address
                    {
                        Address1 = a.AdresseLinje1?.Trim(),
                        Address2 = a.AdresseLinje2?.Trim(),
                        ZipCode = a.PostNummer?.Trim(),
                        City = a.PostSted?.Trim(),
                        CountryCode = a.Landskode
                    }
                }.AddToProperties("Debtor.Cordel.Factoring", k.Factoring)
            };
            // The type comes from the payment record itself, not from the sign of the amount.
            voucher.VoucherType = b.VoucherType;
            return voucher;
        }

        /// <summary>
        /// Builds an invoice or credit note voucher. It is reached only when GetOnlyPayments is
        /// null or false, so Remainder below is filled for the combined read and left null for an
        /// invoices-only read.
        /// </summary>
        private IVoucher ToVoucher(Cordel20Faktura f)
        {
            Cordel20Kunde k = f.Kunde ?? throw new Exception("Customer must be set on all invoices");
            Cordel20Adresse a = k.Adresse ?? throw new Exception("Address must be set on all customers");

            List<InvoiceLine> invoiceLines = null;
            decimal? rounding = null;
            // Each source line maps one to one, with Amount set to net plus VAT and with the order
            // number and Cordel line type kept as extra properties.
            if (GetInvoiceLines ?? true)
            {
                invoiceLines = f.Fakturalinjer
                    .Select(l => new InvoiceLine
                    {
                        Quantity = l.Antall,
                        UnitCode = l.Enhet,
                        NetUnitPrice = l.NettoEnhetsPris,
                        DiscountPercentage = l.RabattProsent,
                        NetAmount = l.NettoBelop,
                        VatAmount = l.MvaBelop,
                        Amount = l.NettoBelop + l.MvaBelop,
                        Text = l.Beskrivelse,
                        ProductNumber = l.ProduktNummer.IfNotNullOrWhiteSpace(),
                        SalesAccount = l.SalgsKonto
                    }.AddToProperties("OrderNumber", l.OrdreNummer)
                     .AddToProperties("Line.Cordel.LineType", l.LinjeType))
                    .ToList();

                // A single Norwegian VAT rate for the invoice date is used for both synthetic
                // lines below.
                decimal vatRate = VatRateMapping.GetVatRate(VatClass.Norway, f.FakturaDato, "NO");
                // Environmental fees spread across the lines are merged into one line, and missing
                // values count as zero.
                decimal environmentalFee = f.Fakturalinjer.Sum(l => l.Miljogebyr ?? 0);
                if (environmentalFee != 0)
                {
                    // The sign sits in the quantity while the unit price stays positive. With fees
                    // summing to -40 and a rate of 0.25, the line has quantity -1, unit price 40,
                    // net -40, VAT -10 and amount -50.
                    int quantity = environmentalFee < 0 ? -1 : 1;
                    decimal netAmount = environmentalFee;
                    decimal vatAmount = vatRate * environmentalFee;
                    invoiceLines.Add(new InvoiceLine
                    {
                        Quantity = quantity,
                        NetUnitPrice = Math.Abs(environmentalFee),
                        NetAmount = netAmount,
                        VatAmount = vatAmount,
                        Amount = netAmount + vatAmount,
                        Text = "Miljøgebyr",
                        SalesAccount = EnvironmentalFeeAccountNumber
                    });
                }

                // The invoice-level fee gets the same treatment and is posted to FeeAccountNumber.
                decimal fee = f.Gebyr ?? 0;
                if (fee != 0)
                {
                    int feeQuantity = fee < 0 ? -1 : 1;
                    decimal feeVatAmount = vatRate * fee;
                    invoiceLines.Add(new InvoiceLine()
                    {
                        Quantity = feeQuantity,
                        NetUnitPrice = Math.Abs(fee),
                        NetAmount = fee,
                        VatAmount = feeVatAmount,
                        Amount = fee + feeVatAmount,
                        Text = Translations.Fee,
                        SalesAccount = FeeAccountNumber
                    });
                }

                // Rounding is the gap between the invoice total and all built lines, kept only
                // when its absolute size is below 1. A total of 1250 against lines summing to
                // 1249.60 gives 0.40, while a gap of 3 gives null.
                var invoiceLinesTotal = invoiceLines.Sum(l => l.Amount ?? 0m);
                var roundingTmp = f.FakturaBelop - invoiceLinesTotal;
                rounding = Math.Abs(roundingTmp) < 1 ? roundingTmp : null;
            }

            // A negative total marks a credit note, and only a credit note carries the credited
            // invoice number.
            bool creditNote = f.FakturaBelop < 0;

            // Remainder falls back to the full invoice amount when Restanse is missing.
            // OrderNumber joins the distinct line order numbers with a comma and a space. The
            // printed copy comes from GetPrintedInvoice, which returns null when there is no copy
            // and throws for any type but PDF. The delivery address uses the customer's country
            // code when its own is missing, and the notes and our reference go into extra
            // properties.
            var voucher = new Voucher
            {
                NumberFormatted = f.FakturaNummer,
                Date = f.FakturaDato,
                DateDue = f.ForfallsDato.IfNotNullOrDefaultOrMinValue(),
                DeliveryDate = f.LevertDato.IfNotNullOrDefaultOrMinValue(),
                NetAmount = f.NettoBelop,
                VatAmount = f.MvaBelop,
                Amount = f.FakturaBelop,
                Rounding = rounding,
                Remainder = GetOnlyPayments == false ? (decimal?)null : f.Restanse ?? f.FakturaBelop,

                Currency = f.ValutaKode,
                DebtorReference = f.DeresRef,
                Kid = f.Kid,

                DepartmentCode = f.AvdelingsNummer,
                Department = f.AvdelingsNavn,
                ProjectCode = f.ProsjektKode,
                ProjectName = f.ProsjektNavn,
                CreditInvoiceNumber = creditNote ? f.KreditertFaktura : null,
                VoucherType = creditNote ? VoucherType.CreditNote : VoucherType.Invoice,

                Debtor = new Debtor
                {
                    Number = k.KundeNummer,
                    Name = k.Navn?.Trim(),
                    Email = k.Epost?.Trim(),
                    Phone = k.Telefon?.Trim(),
                    CellPhone = k.MobilTelefon?.Trim(),
                    Address = new Address
                    {
                        Address1 = a.AdresseLinje1?.Trim(),
                        Address2 = a.AdresseLinje2?.Trim(),
                        ZipCode = a.PostNummer?.Trim(),
                        City = a.PostSted?.Trim(),
                        CountryCode = a.Landskode?.Trim()
                    }
                }.AddToProperties("Debtor.Cordel.Factoring", k.Factoring),
                Lines = invoiceLines?.ToArray(),
                OrderNumber = string.Join(", ", f.Fakturalinjer.Select(l => l.OrdreNummer).Distinct()),
                PrintedInvoice = GetPrintedInvoices ?? true ? f.GetPrintedInvoice() : null,
                DeliveryAddress = f.Adresse != null ? new Address
                {
                    Address1 = f.Adresse.Addresse1?.Trim(),
                    Address2 = f.Adresse.Addresse2?.Trim(),
                    ZipCode = f.Adresse.PostNummer?.Trim(),
                    City = f.Adresse.PostSted?.Trim(),
                    CountryCode = (f.Adresse.Landskode ?? a.Landskode)?.Trim()
                } : null
            }
            .AddToProperties("InternalNotes", f.Notat?.NotatPlaintekst)
            .AddToProperties("OurReference", f.VårRef);
            return voucher;
        }
    }
}
