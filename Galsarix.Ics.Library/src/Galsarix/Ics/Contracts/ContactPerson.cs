namespace Galsarix.Ics.Contracts
{
    /// <summary>
    /// A debtor's contact person, kept as JSON in the debtor's properties.
    /// </summary>
    public class ContactPerson
    {
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
