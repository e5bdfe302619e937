/*
 * Writes the debtors of a set of vouchers as an XML list wrapped in XmlData, the shape the debtor
 * reader parses.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.ServiceContracts.Serialization
{
    public class iizyXmlDebtorFileWriter : IVoucherFileWriter
    {
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        public void Write(Stream stream, [NotNull]IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // Vouchers without a debtor are skipped. Distinct uses the default equality of the
            // converted objects, so two vouchers sharing a debtor yield one entry only if that
            // equality matches them.
            var result = new XmlData<Debtor>
            {
                Data =
                    vouchers.Where(v => v.Debtor != null)
                        .Select(v => v.Debtor.AsWcfDebtor())
                        .Distinct()
                        .ToList()
            };
            stream.SerializeXml(result, false);
        }

    }

    /// <summary>
    /// Generic wrapper giving XmlSerializer one root element around a list of class instances.
    /// </summary>
    [Serializable]
    public class XmlData<T> where T : class
    {
        public List<T> Data { get; set; }
    }
}
