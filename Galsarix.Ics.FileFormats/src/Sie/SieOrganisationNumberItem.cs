using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Contains the organisation number of the client.In this version, the organisation number should be stated as a string of 10 digits, where all form of separators between the sextet and quartet in accordance with the following format "yymmdd-nnnn"is not allowed.
    /// </summary>
    public class SieOrganisationNumberItem : SieValuesItem
    {
        public SieOrganisationNumberItem(string organisationNumber)
        {
            this.OrganisationNumber = organisationNumber;
        }

        public override string Label => "ORGNR";

        public string OrganisationNumber { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // Spaces are removed and null becomes "", so a missing number is written as a
                // quoted empty string.
                yield return (this.OrganisationNumber ?? "").Replace(" ", "");
            }
        }
    }
}
