/*
 * Maps a fixed-width debtor line onto five text properties, each backed by a start and end
 * position passed to RecordBase. The fields run back to back from 1 to 143, and the line is padded
 * to 143 characters to match.
 */
using System;

namespace Galsarix.Ics.FileFormats.Welvaren
{
    [Obsolete("Not used")]
    public class WelvarenMverkMnettDebtorRecord : RecordBase
    {
        /// <summary>
        /// Padding lets shorter lines still yield all fields, with trailing spaces in the missing
        /// positions.
        /// </summary>
        public WelvarenMverkMnettDebtorRecord(string record)
            : base(record.PadRight(143,' '))
        {
        }

        public string Name
        {
            get => GetField(1, 49);
            set => SetField(1, 49, value);
        }

        public string Address
        {
            get => GetField(50, 100);
            set => SetField(50, 100, value);
        }

        public string ZipCode
        {
            get => GetField(101, 104);
            set => SetField(101, 104, value);
        }

        public string City
        {
            get => GetField(105, 130);
            set => SetField(105, 130, value);
        }

        public string OrganisationNumber
        {
            get => GetField(131,143);
            set => SetField(131, 143, value);
        }
    }
}
