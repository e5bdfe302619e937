/*
 * Carries the outcome of a debtor creation call: a debtor number that may be null, whether the
 * debtor already existed, and whether it was created, all fixed by the constructor.
 */
namespace Galsarix.Ics.Client.Api.Mamut;

public class CreateDebtorResult
{
    public CreateDebtorResult(string? debtorNumber, bool created, bool exists)
    {
        DebtorNumber = debtorNumber;
        Created = created;
        Exists = exists;
    }
    
    public string? DebtorNumber { get; private set; }
    public bool    Created     { get; private set; }
    public bool    Exists      { get; private set; }

    public override string ToString()
    {
        // Concatenation turns a null number into empty text, giving "Debtor  did not exist".
        return "Debtor " + DebtorNumber + " " + (Exists ? "exists" : "did not exist") + (Created ? ", was created" : "");
    }
}
