using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Contains the date of when the accounting file was generated, and an optional signature of the program or user that generated the file.
    /// </summary>
    public class SieGenItem : SieValuesItem
    {
        public SieGenItem(DateTime date, string signature)
        {
            Date = date;
            Signature = signature;
        }

        public override string Label => "GEN";

        public DateTime Date { get; set; }
        public string Signature { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // Date is required; DateTime.MinValue throws in WriteDate.
                yield return WriteDate(Date);

                // The signature is optional and left off entirely when empty, instead of being
                // written as "".
                if (!string.IsNullOrEmpty(Signature))
                {
                    yield return Signature;
                }
            }
        }
    }
}
