namespace Galsarix.Ics.Library
{
    /// <summary>
    /// What an amount in a ledger transaction stands for. Add new names at the end.
    /// </summary>
    public enum AmountClass
    {
        None,
        AcceptedVat,
        AccountingCost,
        Amount,
        Balance,
        CashSales,
        Credit,
        Excempt,
        Exempt,
        FromCustomerLedgerOnly,
        GrossWithVat,
        InterestsAndFee,
        MainTransaction,
        Metadata,
        Net,
        NetAmount,
        NetPrice,
        NotDefined,
        Nothing,
        NoVat,
        Ordinary,
        Outbound,
        Payment,
        PaymentAmount,
        Principal,
        Purchases,
        Rounding,
        Sale,
        SaleGrossSentAccountingPeriod,
        Sales,
        SalesBasis,
        Tax,
        TaxAmount,
        Undefined,
        Vat,
        VatAmount,
        VatBasis,
        VatCalculation,
        VatDistribution,
        VatLine,
        Zero
    }
}
