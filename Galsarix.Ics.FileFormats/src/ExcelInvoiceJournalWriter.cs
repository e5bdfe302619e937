/*
 * Builds a one-sheet Excel invoice journal from a set of vouchers and saves it to the given
 * stream. Write reads the vouchers once into a collection. It then fills a fixed layout: a title,
 * an optional creditor line, the period widened to whole months, a header row, one row per voucher
 * and one bold totals row per currency. Rows 0 to 5 hold the header block and also repeat on every
 * printed page. The data and totals row numbers are computed from the end of that range, so the
 * layout and the range must change together.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats {
	public class ExcelInvoiceJournalWriter : IVoucherFileWriter {
		/// <summary>
		/// When this is null or empty, the creditor label and value are not written and row 2 stays
		/// blank.
		/// </summary>
		[Description("Can be null if writing vouchers for multiple creditors")]
		public string CreditorName { get; set; }

		public void Write( Stream stream, IEnumerable<IVoucher> vouchers ) {
			if( vouchers is null ) throw new ArgumentNullException( nameof( vouchers ) );

			// The vouchers are read into a collection once because they are scanned several times:
			// for the period, the rows and the per-currency totals.
			var source = vouchers.ToReadOnlyCollection();

			var workbook = new Workbook( WorkbookFormat.Excel2007 );
			var worksheet = workbook.Worksheets.Add( Translations.Invoices );

			// Font heights are in twentieths of a point, so 9 * 20 = 180 gives a 9 pt body font.
			// Rows are 2 * 20 = 40 twips taller, 220 in all.
			workbook.Styles.NormalStyle.StyleFormat.Font.Height = 9 * 20 * 1;
			worksheet.DefaultRowHeight = ( workbook.Styles.NormalStyle.StyleFormat.Font.Height ) + ( 2 * 20 );

			var printOptions = worksheet.PrintOptions;

			printOptions.LeftMargin = printOptions.RightMargin = printOptions.TopMargin = printOptions.BottomMargin = 0.7;
			printOptions.HeaderMargin = printOptions.FooterMargin = 0;
			// Rows 0 to 5 (title through header) print at the top of each page. The range's
			// EndIndex of 5 also places the data and totals rows below.
			printOptions.RowsToRepeatAtTop = new RepeatTitleRange( 0, 5 );

			// Widths are in 1/256ths of a character, so 256 * 32 makes the name column about 32
			// characters wide.
			worksheet.Columns[0].Width = 256 * 9;
			worksheet.Columns[1].Width = 256 * 32;
			worksheet.Columns[2].Width = 256 * 9;
			worksheet.Columns[3].Width = 256 * 10;
			worksheet.Columns[4].Width = 256 * 10;
			worksheet.Columns[5].Width = 256 * 10;
			worksheet.Columns[6].Width = 256 * 10;
			worksheet.Columns[7].Width = 256 * 10;

			{
				var cell = worksheet.Rows[0].Cells[0];
				cell.Value = Translations.InvoiceJournal;

				cell.CellFormat.Font.Height = 8 * 20 * 2;
				cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
			}
			worksheet.Rows[0].Height = 9 * 20 * 2;

			if( CreditorName.IsNotNullOrEmpty() ) {
				worksheet.Rows[2].Cells[0].Value = Translations.Creditor + ":";
				worksheet.Rows[2].Cells[1].Value = CreditorName;
			}

			worksheet.Rows[3].Cells[0].Value = Translations.Period + ":";
			{
				// The period is widened to whole months. The earliest date moves back to the first
				// of its month, and the latest moves to the day before the first of the next
				// month, which is right for any month length. An empty input makes Min throw here.
				var dateFrom = source.Min( v => v.Date );
				var beginningOfMonth = new DateTime( dateFrom.Year, dateFrom.Month, 1 );

				var dateTo = source.Max( v => v.Date );
				var beginningOfNextMonth = new DateTime( dateTo.Year, dateTo.Month, 1 )
					.AddMonths( 1 );

				var endOfMonth = beginningOfNextMonth.AddDays( -1 );

				worksheet.Rows[3].Cells[1].Value = beginningOfMonth.ToShortDateString() + " – " + endOfMonth.ToShortDateString();
			}

			{
				var row = worksheet.Rows[5].Cells;

				var headerIndex = -1;

				row[ ++headerIndex ].Value = Translations.Customer;
				row[ ++headerIndex ].Value = Translations.Name;
				row[ ++headerIndex ].Value = Translations.Invoice;
				row[ ++headerIndex ].Value = Translations.Date;
				row[ ++headerIndex ].Value = Translations.Due;
				{
					var cell = row[ ++headerIndex ];
					cell.Value = Translations.Net;
					cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
				}
				{
					var cell = row[ ++headerIndex ];
					cell.Value = Translations.Vat;
					cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
				}
				{
					var cell = row[ ++headerIndex ];
					cell.Value = Translations.Gross;
					cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
				}

				var lastHeaderIndex = headerIndex;
				for( var index = 0; index <= lastHeaderIndex; index++ ) {
					var cell = row[ index ];

					cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
					cell.CellFormat.BottomBorderColorInfo = Color.Black;
					cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Default;
					cell.CellFormat.TopBorderColorInfo = Color.Black;
					cell.CellFormat.TopBorderStyle = CellBorderLineStyle.Default;
				}
			}

			// Voucher n goes to row n + 5 + 1, so the first voucher sits in row 6, right under the
			// header.
			var data = source.Select( ( p, index ) => new {
				Index = index + printOptions.RowsToRepeatAtTop.EndIndex + 1,
				Data = p
			} );

			foreach( var i in data ) {
				var voucher = i.Data;
				var row = worksheet.Rows[ i.Index ].Cells;
				var column = -1;

				row[ ++column ].Value = voucher.Debtor?.Number;
				row[ ++column ].Value = voucher.Debtor?.Name;
				row[ ++column ].Value = voucher.NumberFormatted;
				row[ ++column ].Value = voucher.Date;
				row[ ++column ].Value = voucher.DateDue;
				{
					var cell = row[ ++column ];
					cell.Value = voucher.NetAmount;
					cell.CellFormat.FormatString = "### ##0.00";
				}
				{
					var cell = row[ ++column ];
					cell.Value = voucher.VatAmount;
					cell.CellFormat.FormatString = "### ##0.00";
				}
				{
					var cell = row[ ++column ];
					cell.Value = voucher.Amount;
					cell.CellFormat.FormatString = "### ##0.00";
				}
			}

			var groups = source.GroupBy( v => v.Currency );
			var groupOffset = 0;
			foreach( var group in groups ) {
				// With N vouchers the data ends at row 5 + N and totals start at 5 + N + 2,
				// leaving one blank row. For example, 3 vouchers fill rows 6 to 8 and the first
				// total is in row 10. Each currency gets one row, in the order it first appears.
				var row = worksheet.Rows[ printOptions.RowsToRepeatAtTop.EndIndex + source.Count + 2 + groupOffset++ ].Cells;

				row[ 0 ].Value = Translations.Sum + " " + group.Key;
				row[ 0 ].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

				// Columns 5, 6 and 7 are the Net, VAT and Gross header columns, so each sum lines
				// up under its amounts.
				row[ 5 ].Value = group.Sum( v => v.NetAmount );
				row[ 5 ].CellFormat.FormatString = "### ##0.00";
				row[ 5 ].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

				row[ 6 ].Value = group.Sum( v => v.VatAmount );
				row[ 6 ].CellFormat.FormatString = "### ##0.00";
				row[ 6 ].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

				row[ 7 ].Value = group.Sum( v => v.Amount );
				row[ 7 ].CellFormat.FormatString = "### ##0.00";
				row[ 7 ].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
			}

			workbook.Save( stream );
		}
	}
}
