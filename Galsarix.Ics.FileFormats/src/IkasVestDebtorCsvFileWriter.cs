/*
 * Writes debtors as semicolon-separated, quoted CSV lines. Each line holds the creditor number,
 * the debtor number, the name and the address parts. Debtors without a name or zip code are
 * skipped, and CreditorNumber must be set before writing.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Contracts;

    using Library;

    
    [Obsolete("AB 04.01.2016: No longer used")]
    public class IkasVestDebtorCsvFileWriter : IDebtorFileWriter
    {
        public string CreditorNumber { get; set; }

        /// <summary>
        /// This counter is never reset, so a second WriteDebtors call on the same instance goes on
        /// numbering from where the first one stopped.
        /// </summary>
        private int _lineNumber = 0;

        public void WriteDebtors(Stream stream, IEnumerable<IDebtor> debtors)
        {
            if (string.IsNullOrEmpty(CreditorNumber)) throw new Exception("CreditorNumber must be specified");

            var file = new GenericCsvFile();
            // Skipped debtors do not advance _lineNumber, so line numbers stay consecutive over
            // the debtors that are written.
            foreach (var debtor in debtors.Where(d => !string.IsNullOrEmpty(d.Name) && !string.IsNullOrEmpty(d.Address.ZipCode)))
            {
                _lineNumber++;
                file.Add(new CsvLine(_lineNumber, new[]
                    {
                        CreditorNumber.MaxLength(6).PadLeft(6, '0'), 
                        debtor.Number.MaxLength(6).PadLeft(6, '0'),
                        debtor.Name.MaxLength(30), 
                        debtor.Address.Address1.MaxLength(30), 
                        debtor.Address.Address2.MaxLength(30), 
                        debtor.Address.ZipCode.MaxLength(30), 
                        debtor.Address.City.MaxLength(30)
                    }, ';', "\""));
            }

            file.WriteTo(stream);
        }
    }
}
