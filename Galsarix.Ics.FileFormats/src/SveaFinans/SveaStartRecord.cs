/*
 * Start record of 17 positions carrying the creditor number. From position 10 it holds an
 * eight-position date that ends at the record's last position.
 */
using System;

namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public class SveaStartRecord : SveaFileRecord
    {
        public SveaStartRecord(int creditorNumber)
            : base(17, SveaRecordType.StartRecord, creditorNumber)
        { }

        public DateTime Today
        {
            get => GetDate(10);
            set => SetDate(10, value);
        }
    }
}
