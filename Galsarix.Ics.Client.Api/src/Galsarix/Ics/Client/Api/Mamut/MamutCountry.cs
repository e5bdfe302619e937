/*
 * Describes a country as a numeric id, a local name, an English name and a code, each assigned
 * once by the constructor and readable afterwards.
 */
namespace Galsarix.Ics.Client.Api.Mamut
{
    public class MamutCountry
    {
        /// <summary>
        /// Arguments are stored as given, with no null, empty or range checks.
        /// </summary>
        public MamutCountry(int id, string localName, string englishName, string code)
        {
            this.Id = id;
            this.LocalName = localName;
            this.EnglishName = englishName;
            this.Code = code;
        }

        public int Id { get; private set; }
        public string LocalName { get; private set; }
        public string EnglishName { get; private set; }
        public string Code { get; private set; }
    }
}
