/*
 * Writes vouchers to a one-sheet Excel workbook with one row per invoice line, repeating the
 * voucher's fields on each of its lines. Write first scans all vouchers to decide which optional
 * columns to include: such a column appears only if at least one voucher or line has a value for
 * it. The header row and each data row then fill cells left to right with a pre-incremented
 * counter. Both use the same flags in the same order, so a column added, removed or moved in one
 * block must be mirrored in the other, or values shift under the wrong headers.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats {
	public class ExcelInvoiceLinesFileWriter : IVoucherFileWriter {
		/// <summary>
		/// A semicolon-separated list of extra column names. Each name becomes a header after the
		/// voucher fields and is looked up per voucher when rows are written. Null means no extra
		/// columns.
		/// </summary>
		public string Properties { get; set; }

		public void Write( Stream stream, IEnumerable<IVoucher> vouchers ) {
			if( vouchers is null ) throw new ArgumentNullException( nameof( vouchers ) );

			// The vouchers are read into a collection once because the many Any scans and the row
			// loop all walk them.
			var vouchersToWiteInFile = vouchers.ToReadOnlyCollection();

			var propertyNames = Properties?.SplitCsv( ";" ) ?? Array.Empty<string>();
			var hasDueDate = vouchersToWiteInFile.Any( v => v.DateDue != null );
			var hasVoucherType = vouchersToWiteInFile.Any( v => v.VoucherType != default );
			// An invoice number counts only when it differs from the formatted voucher number, so
			// one equal to it adds no column.
			var hasInvoiceNumber = vouchersToWiteInFile.Any( p => !string.IsNullOrEmpty( p.InvoiceNumber ) && p.InvoiceNumber != p.NumberFormatted );
			// When no invoice number column is needed, the voucher number column is always shown,
			// so at least one of the two numbers appears.
			var hasVoucherNumber = !hasInvoiceNumber || vouchersToWiteInFile.Any( v => !v.NumberFormatted.IsNullOrDefault( "0" ) );
			var hasKid = vouchersToWiteInFile.Any( p => !string.IsNullOrEmpty( p.Kid ) );
			var hasDescription = vouchersToWiteInFile.Any( p => !string.IsNullOrEmpty( p.Text ) );
			var hasDebtor = vouchersToWiteInFile.Any( p => !string.IsNullOrEmpty( p.Debtor?.Number ) || !string.IsNullOrEmpty( p.Debtor?.Name ) );
			var hasLanguageCode = vouchersToWiteInFile.Any( v => !v.LanguageCode.IsNullOrEmpty() );
			var hasDebtorReference = vouchersToWiteInFile.Any( v => !v.DebtorReference.IsNullOrEmpty() );
			var hasOrganisationNumber = vouchersToWiteInFile.Any( v => !string.IsNullOrEmpty( v.Debtor?.OrganisationNumber ) );
			var hasEmail = vouchersToWiteInFile.Any( v => !string.IsNullOrEmpty( v.Debtor?.Email ) );
			var hasDepartmentCode = vouchersToWiteInFile.Any( v => !v.DepartmentCode.IsNullOrEmpty() );
			var hasDepartment = vouchersToWiteInFile.Any( v => !v.Department.IsNullOrEmpty() );
			var hasProjectCode = vouchersToWiteInFile.Any( v => !v.ProjectCode.IsNullOrEmpty() );
			var hasProjectName = vouchersToWiteInFile.Any( v => !v.ProjectName.IsNullOrEmpty() );
			var hasSalesPerson = vouchersToWiteInFile.Any( v => !v.SalesPerson.IsNullOrEmpty() );
			// The line-level flags treat a voucher with null Lines as having no lines.
			var hasSalesAccount = vouchersToWiteInFile.Any( v => v.Lines != null && v.Lines.Any( l => !l.SalesAccount.IsNullOrEmpty() ) );
			var hasFromToDates = vouchersToWiteInFile.Any( v => v.Lines != null && v.Lines.Any( l => l.EndDate != null ) );
			var hasPaymentMethod = vouchersToWiteInFile.Any( v => !v.PaymentMethod.IsNullOrEmpty() );
			var hasSupplierProductNumber = vouchersToWiteInFile.Any( v => v.Lines != null && v.Lines.Any( l => !l.SupplierProductNumber.IsNullOrEmpty() ) );

			var workbook = new Workbook( WorkbookFormat.Excel2007 );
			var worksheet = workbook.Worksheets.Add( Translations.Invoices );

			{
				var row = worksheet.Rows[ 0 ].Cells;
				var header = -1;

				if( hasVoucherType ) {
					row[ ++header ].Value = Translations.VoucherType;
				}
				row[ ++header ].Value = Translations.VoucherDate;
				if( hasDueDate ) {
					row[ ++header ].Value = Translations.DueDate;
				}
				if( hasVoucherNumber ) {
					row[ ++header ].Value = Translations.VoucherNumber;
				}
				if( hasInvoiceNumber ) {
					row[ ++header ].Value = Translations.InvoiceNumber;
				}
				row[ ++header ].Value = Translations.Currency;
				if( hasKid ) {
					row[ ++header ].Value = Translations.KID;
				}
				if( hasDescription ) {
					row[ ++header ].Value = Translations.Description;
				}

				// The organisation number and email columns are nested in the debtor block. They
				// appear only when some debtor also has a number or a name.
				if( hasDebtor ) {
					row[ ++header ].Value = Translations.CustomerNumber;
					row[ ++header ].Value = Translations.Name;
					if( hasOrganisationNumber ) {
						row[ ++header ].Value = Translations.OrganisationNumber;
					}
					if( hasEmail ) {
						row[ ++header ].Value = Translations.Email;
					}
				}

				if( hasLanguageCode ) row[ ++header ].Value = Translations.LanguageCode;
				if( hasDebtorReference ) row[ ++header ].Value = Translations.DebtorReference;
				if( hasProjectCode ) row[ ++header ].Value = Translations.ProjectCode;
				if( hasProjectName ) row[ ++header ].Value = Translations.Project;
				if( hasDepartmentCode ) row[ ++header ].Value = Translations.DepartmentCode;
				if( hasDepartment ) row[ ++header ].Value = Translations.Department;
				if( hasSalesPerson ) row[ ++header ].Value = Translations.SalesPerson;

				if( hasPaymentMethod ) {
					row[ ++header ].Value = Translations.PaymentType;
				}

				// Extra property columns sit between the voucher fields and the line fields, in
				// the order listed.
				foreach( var name in propertyNames )
					row[ ++header ].Value = name;

				row[ ++header ].Value = Translations.Quantity;
				row[ ++header ].Value = Translations.Unit;
				row[ ++header ].Value = Translations.Product;
				row[ ++header ].Value = Translations.ProductCategory;
				if( hasSupplierProductNumber ) {
					row[ ++header ].Value = Translations.SupplierProductNumber;
				}

				if( hasSalesAccount ) {
					row[ ++header ].Value = Translations.SalesAccount;
				}

				// If any line has an end date, the line date splits into From and To columns;
				// otherwise a single Date column holds it.
				if( hasFromToDates ) {
					row[ ++header ].Value = Translations.FromDate;
					row[ ++header ].Value = Translations.ToDate;
				} else {
					row[ ++header ].Value = Translations.Date;
				}

				row[ ++header ].Value = Translations.Text;
				row[ ++header ].Value = Translations.NetUnitPrice;
				row[ ++header ].Value = Translations.Discount + " (%)";
				row[ ++header ].Value = Translations.Net;
				row[ ++header ].Value = Translations.Vat;
				row[ ++header ].Value = Translations.Amount;

				// Every header cell from 0 to the last one written gets bold text and a thick
				// bottom border, whichever optional columns were left out.
				var lastHeader = header;
				for( var i = 0; i <= lastHeader; i++ ) {
					var cell = row[ i ];
					cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
					cell.CellFormat.BottomBorderColorInfo = Color.Black;
					cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Thick;
				}
			}

			// Row 0 holds the headers. The index is incremented before each line, so the first
			// line lands in row 1 and rows run on without gaps across vouchers.
			var index = 0;
			foreach( var voucher in vouchersToWiteInFile ) {
				try {
					// A voucher without lines produces no rows at all.
					var lines = voucher.Lines ?? Array.Empty<IInvoiceLine>();

					foreach( var invoiceLine in lines ) {
						index++;

						var row = worksheet.Rows[ index ].Cells;
						var column = -1;

						if( hasVoucherType ) {
							row[ ++column ].Value = voucher.VoucherType.Translate();
						}
						// Only the date part is written, dropping any time of day.
						row[ ++column ].Value = voucher.Date.Date;

						if( hasDueDate ) {
							// The column is still advanced when the due date is missing, which
							// keeps the later cells aligned.
							if( voucher.DateDue != null )
								row[ ++column ].Value = voucher.DateDue.Value.Date;
							else
								row[ ++column ].Value = null;
						}

						if( hasVoucherNumber ) {
							row[ ++column ].Value = voucher.NumberFormatted;
						}
						if( hasInvoiceNumber ) {
							row[ ++column ].Value = voucher.InvoiceNumber;
						}
						row[ ++column ].Value = voucher.Currency;
						if( hasKid ) {
							row[ ++column ].Value = voucher.Kid;
						}
						if( hasDescription ) {
							row[ ++column ].Value = voucher.Text;
						}
						if( hasDebtor ) {
							row[ ++column ].Value = voucher.Debtor?.Number;
							row[ ++column ].Value = voucher.Debtor?.Name;
							if( hasOrganisationNumber ) {
								row[ ++column ].Value = voucher.Debtor?.OrganisationNumber;
							}
							if( hasEmail ) {
								row[ ++column ].Value = voucher.Debtor?.Email;
							}
						}
						if( hasLanguageCode ) {
							row[ ++column ].Value = voucher.LanguageCode;
						}
						if( hasDebtorReference ) {
							row[ ++column ].Value = voucher.DebtorReference;
						}
						if( hasProjectCode ) {
							row[ ++column ].Value = voucher.ProjectCode;
						}
						if( hasProjectName ) {
							row[ ++column ].Value = voucher.ProjectName;
						}
						if( hasDepartmentCode ) {
							row[ ++column ].Value = voucher.DepartmentCode;
						}
						if( hasDepartment ) {
							row[ ++column ].Value = voucher.Department;
						}
						if( hasSalesPerson ) {
							row[ ++column ].Value = voucher.SalesPerson;
						}
						if( hasPaymentMethod ) {
							row[ ++column ].Value = voucher.PaymentMethod;
						}

						// A name matching SourceEntryId by EqualText reads the voucher's own
						// property. Other names are looked up with TryGet and are left null when
						// Properties is null.
						foreach( var name in propertyNames )
							if( name.EqualText( "SourceEntryId" ) ) {
								row[ ++column ].Value = voucher.SourceEntryId;
							} else {
								row[ ++column ].Value = voucher.Properties?.TryGet( name );
							}

						row[ ++column ].Value = invoiceLine.Quantity;
						row[ ++column ].Value = invoiceLine.UnitCode;
						row[ ++column ].Value = invoiceLine.ProductNumber;
						// The category number and name are joined by a space and trimmed, so a
						// missing part leaves no stray space. For example, a null number with the
						// name Food gives "Food".
						row[ ++column ].Value = ( invoiceLine.ProductCategoryNumber + " " + invoiceLine.ProductCategoryName ).Trim();
						if( hasSupplierProductNumber ) {
							row[ ++column ].Value = invoiceLine.SupplierProductNumber;
						}
						if( hasSalesAccount ) {
							row[ ++column ].Value = invoiceLine.SalesAccount;
						}
						// Under From/To headers this is the From date; otherwise it fills the
						// single Date column.
						row[ ++column ].Value = invoiceLine.Date;
						if( hasFromToDates ) {
							row[ ++column ].Value = invoiceLine.EndDate;
						}
						row[ ++column ].Value = invoiceLine.Text;
						// The unit price is null only when both the unit price and the net amount
						// are missing; otherwise GetNetUnitPrice supplies it.
						row[ ++column ].Value = invoiceLine.NetUnitPrice == null && invoiceLine.NetAmount == null ? (decimal?)null : invoiceLine.GetNetUnitPrice();
						row[ ++column ].Value = invoiceLine.DiscountPercentage;
						row[ ++column ].Value = invoiceLine.NetAmount;
						row[ ++column ].Value = invoiceLine.VatAmount;
						row[ ++column ].Value = invoiceLine.Amount;
					}
				} catch( Exception ex ) {
					throw new Exception( "Failed to write " + voucher.GetName(), ex );
				}
			}

			// The workbook reaches the stream only after every voucher has been written.
			workbook.Save( stream );
		}
	}
}
