using System;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Xunit;

public class LibraryVatTests
{
    [Theory]
    [InlineData(VatClass.High, "2024-01-01", "NO", 0.25)]
    [InlineData(VatClass.Medium, "2011-12-31", "NO", 0.14)]
    [InlineData(VatClass.MediumVat, "2012-01-01", "NO", 0.15)]
    [InlineData(VatClass.Low, "2017-06-01", "NO", 0.10)]
    [InlineData(VatClass.LowVat, "2021-01-01", "NO", 0.06)]
    [InlineData(VatClass.Low, "2021-10-01", "NO", 0.12)]
    [InlineData(VatClass.Low, "2024-01-01", "SE", 0.06)]
    [InlineData(VatClass.High, "2024-08-31", "FI", 0.24)]
    [InlineData(VatClass.Outgoing, "2024-09-01", "fi", 0.255)]
    [InlineData(VatClass.Exempt, "2024-01-01", "DK", 0)]
    public void VatClassGivesTheRateInForce(VatClass vatClass, string date, string country, double rate) =>
        Assert.Equal((decimal)rate, VatRateMapping.GetVatRate(vatClass, DateTime.Parse(date, CultureInfo.InvariantCulture), country));

    [Theory]
    [InlineData(100, 25, "NO", VatClass.High)]
    [InlineData(33.33, 8.33, "NO", VatClass.High)]
    [InlineData(100, 15, "NO", VatClass.Medium)]
    [InlineData(100, 12, "SE", VatClass.Medium)]
    [InlineData(80, 0, "NO", VatClass.Exempt)]
    public void AmountsGiveTheVatClass(double net, double vat, string country, VatClass vatClass) =>
        Assert.Equal(vatClass, VatRateMapping.TryGetVatClass((decimal)net, (decimal)vat, new DateTime(2024, 1, 1), country));

    [Fact]
    public void UnknownRateThrows()
    {
        var date = new DateTime(2024, 1, 1);
        Assert.Throws<UnknownVatRateException>(() => VatRateMapping.GetVatRate(100m, 20m, date, "NO"));
        Assert.Throws<UnknownVatRateException>(() => VatRateMapping.GetVatRate(VatRate.Mid, date, "DK"));
        Assert.Throws<UnknownVatRateException>(() => VatRateMapping.GetVatRate(VatClass.Unknown, date, "NO"));
        Assert.Null(VatRateMapping.TryGetVatClass(100m, 20m, date, "NO"));
    }

    [Fact]
    public void PaymentIsPostedAgainstTheLedgerAccount()
    {
        var payment = new Voucher { VoucherType = VoucherType.Payment, NumberFormatted = "77", Date = new DateTime(2024, 3, 1), Amount = -500m, Currency = "NOK", Debtor = new Debtor { Number = "10001" } };

        var transactions = new PaymentLedgerTransactionsGenerator().Generate(payment, "1920").ToList();

        Assert.Equal(0m, transactions.Sum(t => t.Debit - t.Credit));
        var customer = transactions.Single(t => t.LedgerType == LedgerType.Debtor);
        Assert.Equal(("10001", 500m, "10001"), (customer.AccountNumber, customer.Credit, customer.Debtor.Number));
        var bank = transactions.Single(t => t.LedgerType == LedgerType.GeneralLedger);
        Assert.Equal(("1920", 500m, "77", "NOK"), (bank.AccountNumber, bank.Debit, bank.VoucherNumber, bank.Currency));
        Assert.All(transactions, t => Assert.Equal(payment.Date, t.Date));
    }
}
