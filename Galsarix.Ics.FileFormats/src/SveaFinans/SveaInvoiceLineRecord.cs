/*
 * Lays out the shared fields of invoice line records, which are 143 characters long and use the
 * InvoiceLine record type: invoice number at 10–19, row number at 20–22 and customer number at
 * 23–32.
 */
namespace Galsarix.Ics.FileFormats.SveaFinans
{
	public abstract class SveaInvoiceLineRecord : SveaFileRecord
	{
		/// <summary>
		/// The row type character at position 33 is set once here from the subclass's argument.
		/// </summary>
		protected SveaInvoiceLineRecord(int creditorNumber, char rowType) : base(143, SveaRecordType.InvoiceLine, creditorNumber) { RowType = rowType; }
		
		public long InvoiceNumber
		{
			get { return GetInt64(10, 19); }
			set { SetInt64(10, 19, value); }
		}
		
		public int? RowNumber
		{
			get { return GetInt32(20, 22); }
			set { SetInt32(20, 22, value); }
		}
		
		public long CustomerNumber
		{
			get { return GetInt64(23, 32); }
			set { SetInt64(23, 32, value); }
		}
		
		public char? RowType
		{
			get { return GetChar(33); }
			protected set { SetChar(33, value); }
		}
	}
	
	public static class SveaInvoiceLineType
	{
		public static char Product			= 'A';
		public static char Text				= 'T';
	}
}
