using System;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;
using Xunit;

public class LibraryExtensionsTests
{
    [Theory]
    [InlineData("00501-00600", "00501-00600")]
    [InlineData("INV-501", "INV-501")]
    [InlineData("700-?", "700-?")]
    [InlineData("3000-3999; 4000", "3000-3999, 4000")]
    public void RangesAreParsedAndFormatted(string text, string formatted) => Assert.Equal(formatted, text.ParseRanges().ToRangesString());

    [Theory]
    [InlineData("3000", true)]
    [InlineData("3999", true)]
    [InlineData("4000", false)]
    [InlineData("5000", true)]
    [InlineData("30A0", false)]
    public void AccountIsInRange(string account, bool inRange) => Assert.Equal(inRange, "3000-3999,5000-?".ParseRanges().InRange(account));

    [Fact]
    public void OpenRangeHoldsFirstOnlyWhenAsked()
    {
        var range = "700-?".ParseRanges().Single();
        Assert.True(range.InRange(800L));
        Assert.False(range.InRange(800L, RangeLastNumberMode.FallbackToFirstNumber));
        Assert.Equal("0501", "0501-0600".ParseRanges().Single().GetFormattedFrom());
        Assert.Equal("501", "0501-0600".ParseRanges().Single().GetFormattedFrom(false));
    }

    [Theory]
    [InlineData("1234.50", "", 1234.50)]
    [InlineData("1234,50", "nb-NO", 1234.50)]
    [InlineData("1.234,50", "de-DE", 1234.50)]
    public void DecimalsFollowTheCulture(string text, string culture, double expected) =>
        Assert.Equal((decimal)expected, text.ToDecimal(CultureInfo.GetCultureInfo(culture)));

    [Fact]
    public void NumbersAndDatesParse()
    {
        Assert.Null("  ".ToDecimalNullable(CultureInfo.InvariantCulture));
        Assert.Throws<FormatException>(() => "abc".ToDecimal(CultureInfo.InvariantCulture, "Amount"));
        Assert.Equal(new DateTime(2024, 3, 1), "010324".ParseDateExact("ddMMyy"));
        Assert.Null("2024-13-01".TryParseDateExact("yyyy-MM-dd"));
        Assert.Null(" ".ParseDateExactNullable("yyyyMMdd"));
        Assert.Equal(123, "INV-00123".GetNumber());
    }
}
