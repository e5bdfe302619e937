using System;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Xunit;

public class LibraryTypesTests
{
    [Theory]
    [InlineData("Norway", "NO")]
    [InlineData("sverige", "SE")]
    [InlineData("Tyskland", "DE")]
    [InlineData("Atlantis", null)]
    public void CountryNameGivesCode(string name, string code) => Assert.Equal(code, CountryCodes.TryGetCountryCode(name));

    [Fact]
    public void CountryCodesConvert()
    {
        Assert.Equal("Denmark", CountryCodes.TryGetCountryName("dk"));
        Assert.Null(CountryCodes.TryGetCountryName("XX"));
        Assert.Equal("SE", CountryCodes.ThreeLettersToTwoLetters("SWE"));
        Assert.Equal("578", CountryCodes.GetCountryNumber("NO"));
        Assert.Equal("NO", CountryCodes.OneLetterToTwoLetters("N"));
        Assert.Throws<ArgumentException>(() => CountryCodes.GetCountryCode("Atlantis"));
    }

    [Theory]
    [InlineData("Ola Nordmann <ola.nordmann@firma.no>", "ola.nordmann@firma.no", 1)]
    [InlineData("post@firma.no; faktura@firma.se", "post@firma.no", 2)]
    [InlineData("ola at firma dot no", null, 0)]
    [InlineData(null, null, 0)]
    public void EmailAddressesAreFound(string text, string first, int count)
    {
        Assert.Equal(first, EmailAddress.TryParse(text));
        Assert.Equal(count, EmailAddress.TryParseMultiple(text).Count());
    }

    [Theory]
    [InlineData("NOK", "NOK", "2024-03-01", 1)]
    [InlineData("EUR", "NOK", "2024-01-15", 11)]
    [InlineData("EUR", "NOK", "2024-02-10", 12)]
    [InlineData("EUR", "NOK", "2024-03-01", 2)]
    public void CurrencyRatesComeFromTheFile(string from, string to, string date, double rate)
    {
        var file = Path.GetTempFileName();
        File.WriteAllLines(file, new[] { "# DATE;FROM;TO;RATE", "2024-01-01;EUR;NOK;11", "2024-02-01;EUR;NOK;12", "2024-02-15;NOK;EUR;0.5" });
        var provider = new FileCurrencyRateProvider(file);
        Assert.Equal((decimal)rate, provider.GetCurrencyRate(DateTime.Parse(date), from, to));
        Assert.Equal(10m * (decimal)rate, provider.Convert(10m, from, to, DateTime.Parse(date)));
        Assert.ThrowsAny<Exception>(() => provider.GetCurrencyRate(new DateTime(2023, 12, 31), "EUR", "NOK"));
        File.Delete(file);
    }

    [Theory]
    [InlineData(nameof(Translations.PaymentInvoiceX), VoucherType.Payment)]
    [InlineData(nameof(Translations.FeeAndInterestInvoiceX), VoucherType.InterestNote)]
    public void BookedVoucherTextsReadBack(string key, VoucherType voucherType)
    {
        var text = string.Format(Translations.ResourceManager.GetString(key), "1234", "56");
        Assert.True(text.IsIcsBookedVoucher(out var invoiceNumber, out var reference, out var readType));
        Assert.Equal(("1234", "56", voucherType), (invoiceNumber, reference, readType));
    }
}
