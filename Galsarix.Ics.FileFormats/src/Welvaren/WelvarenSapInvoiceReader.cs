/*
 * Turns a fixed-width text stream into vouchers. The whole stream is decoded with the injected
 * encoding and split into lines, and each line longer than 50 characters becomes a record. Only
 * records with line type "R" yield a voucher, with debtor details parsed from Filler7. Output is
 * lazy, so nothing is read until enumeration starts.
 */
using Galsarix.Ics.Library;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Welvaren {
    [Obsolete("Not used")]
    [DisplayName("Welvaren SAP (Files from M-Nett)")]
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class WelvarenSapInvoiceReader : IInvoiceFileReader {
        readonly Encoding _encoding;
        public WelvarenSapInvoiceReader(Encoding encoding) {
            _encoding = encoding;
        }

        /// <summary>
        /// The reader and its stream are disposed when enumeration ends or the enumerator is
        /// disposed, not when Read returns.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream) {
            // Trimming '\r' handles CRLF endings; the index i counts only lines that passed the
            // filters, not file lines.
            using (var sr = new StreamReader(stream, _encoding))            
                foreach (var r in (
                                sr.ReadToEnd()
                                .Split('\n')
                                .Select(l => l.Trim('\r'))
                                .WhereNotNullOrWhiteSpace()
                                .Where(l => l.Length > 50)
                                .Select((l, i) => new WelvarenMverkMnettRecord(l, i))  // Filter out invalid lines                       
                                .Where(l => l.LINJE_TYPE == "R"))) {
                        var debtor = new WelvarenMverkMnettDebtorRecord(r.Filler7);
                        // Numeric document and ledger numbers lose leading zeros ("000123" becomes
                        // "123"). A missing BLGDTO throws and stops the enumeration.
                        yield return
                            new Voucher {
                                NumberFormatted = r.SAP_BLGNR.IsNumber() ? r.SAP_BLGNR.TrimStart('0') : r.SAP_BLGNR,
                                Date = r.BLGDTO ?? throw new NotSupportedException("BLGDTO must be set. Was not set on: " + r.AsJson()),
                                DateDue = r.FORFDTO,
                                Debtor = new Debtor {
                                    Number = r.SAP_RESKNR.IsNumber() ? r.SAP_RESKNR.TrimStart('0') : r.SAP_RESKNR,
                                    Name = debtor.Name,
                                    Address = new Address { Address1 = debtor.Address, ZipCode = debtor.ZipCode, City = debtor.City },
                                    OrganisationNumber = debtor.OrganisationNumber
                                },
                                Amount = r.BLP,
                                DepartmentCode = r.SAP_AVD,
                                Currency = r.VALUTA,
                                SourceEntryId = r.BLG_LOPE_NR + "-" + r.BLG_LINJE_NR,
                                Text = r.BILAG_TEKST,
                                ProjectCode = r.SAP_PROSJEKT
                            };
                    
                }
            
        }
    }
}
