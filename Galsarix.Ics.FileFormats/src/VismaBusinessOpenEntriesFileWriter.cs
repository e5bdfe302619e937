/*
 * Writes open entries for sales and purchase invoices and credit notes. The vouchers are checked
 * against the supported types, wrapped in a VismaBusinessOpenEntriesFile and written as
 * Windows-1252 text, and the stream is closed when the writer is disposed.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.VismaBusiness;
using System.Collections.Generic;
namespace Galsarix.Ics.FileFormats
{
	public class VismaBusinessOpenEntriesFileWriter : IVoucherFileWriter
	{
		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			var voucherCollection = vouchers.ToCollection();
			if (voucherCollection.Any(v => !_supportedVoucherTypes.Contains(v.VoucherType)))
			{
				throw new NotSupportedException("Only the following voucher types are supported: " + String.Join(", ", _supportedVoucherTypes));
			}

			var file = new VismaBusinessOpenEntriesFile(voucherCollection);

			using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				file.WriteTo(writer);
			}
		}

		/// <summary>
		/// Unlike the ledger file writer, this list does not include Payment.
		/// </summary>
		private readonly VoucherType[] _supportedVoucherTypes = new VoucherType[] { VoucherType.SalesInvoice,
			VoucherType.SalesCreditnote,
			VoucherType.PurchaseCreditnote,
			VoucherType.PurchaseInvoice,
		};
	}
}
