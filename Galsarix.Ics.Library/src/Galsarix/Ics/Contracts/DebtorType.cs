namespace Galsarix.Ics.Contracts
{
    public enum DebtorType
    {
        Customer,
        Supplier
    }
}
