/*
 * Maps one order line of the import file to numbered fields, with setters that trim, pad, default
 * and range-check values as they are stored. One constructor starts an empty order line record of
 * twelve fields, and the other parses an existing text line with a given separator. The class also
 * serves as an IInvoiceLine: Amount reads Price, Text reads ProductText, and many other members
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro
{
	public class UniMicroOrderLineFileRecord : UniMicroFileRecord, IInvoiceLine 
	{
		private const int FIELDS = 12;

		public IReadOnlyDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

		public UniMicroOrderLineFileRecord(int lineNumber)
			: base(lineNumber, FIELDS, UniMicroAccountingFileRecordType.OrderLine)
		{
			// These go through the setters so that their length and default rules apply from the
			// start.
			ProductNumber = "";
			ProductText = "";
		}

		public UniMicroOrderLineFileRecord(int lineNumber, string line, char separator)
			: base(lineNumber, line, separator)
		{
		}

		public string CustomerNumber
		{
			get => this[1];
			// The value is cut by MaxLength(10) and zero padded on the left, so customer 4711 is
			// stored as 0000004711.
			set => this[1] = value.MaxLength(10).PadLeft(10, '0');
		}

		public string ProductNumber
		{
			get => this[2];
			set => this[2] = value.GetValueOrDefault("1");
		}

		string IInvoiceLine.ProductCategoryNumber => null;
		string IInvoiceLine.ProductCategoryName => null;
		public string SupplierProductNumber => null;

		public decimal? Quantity
		{
			get => GetDecimalNullable(3);
			set => Set(3, value);
		}

		public decimal? Price
		{
			get => GetDecimalNullable(4);
			set => Set(4, value);
		}

		public decimal Discount
		{
			get => this[5].ToDecimal();
			set
			{
				// The range check runs on the rounded value. So 100.004 rounds to 100 and passes,
				// 100.005 rounds to 100.01 and throws, and -0.004 rounds to 0 and passes.
				decimal rounded = Math.Round(value, 2, MidpointRounding.AwayFromZero);
				if (rounded > 100 || rounded < 0) throw new ArgumentOutOfRangeException(nameof(value));
				Set(5, rounded);
			}
		}

		public UniMicroInvoiceLineVatCode VatCode
		{
			get => this[6].ToUniMicroInvoiceLineVatCode();
			set => this[6] = value.ToFileCode();
		}

		public string ProductText
		{
			get => this[7];
			// Cut to 40 characters, with "-" as the GetValueOrDefault fallback.
			set => this[7] = value.MaxLength(40).GetValueOrDefault("-");
		}

		public int? NumberFourField
		{
			get => this[8].ToInt32Nullable();
			set => this[8] = value.ToInvariantCultureString();
		}

		public string UnitCode
		{
			get => this[9];
			set => this[9] = value;
		}

		public int? ProjectNumber
		{
			get => this[10].ToInt32Nullable(CultureInfo.InvariantCulture);
			set => this[10] = value.ToInvariantCultureString();
		}

		public int? DepartmentNumber
		{
			get => this[11].ToInt32Nullable(CultureInfo.InvariantCulture);
			set => Set(11, (long?)value);
		}

		public decimal? DefaultUnitPrice => null;
		decimal? IInvoiceLine.NetUnitPrice => null;
		decimal? IInvoiceLine.DiscountPercentage => null;
		decimal? IInvoiceLine.TotalCostPrice => null;
		string IInvoiceLine.SourceEntryId => null;

		decimal? IInvoiceLine.NetAmount => null;
		decimal? IInvoiceLine.VatAmount => null;
		decimal? IInvoiceLine.VatPercentage => null;
		decimal? IInvoiceLine.Amount => Price;
		string IInvoiceLine.Text => ProductText;
		string IInvoiceLine.ProductNumber => ProductNumber;
		string IInvoiceLine.UnitCode => null;
		DateTime? IInvoiceLine.Date => null;
		public DateTime? EndDate => null;
		public string SalesAccount => null;
		string IInvoiceLine.SalesAccountName => null;
		/// <summary>
		/// Every record reports this same fixed line type, whatever its fields hold.
		/// </summary>
		public InvoiceLineType InvoiceLineType => InvoiceLineType.FromRegistration;
		string IInvoiceLine.ProjectCode => ProjectNumber.ToInvariantCultureString();
		string IInvoiceLine.Project => null;
		public string DepartmentCode => DepartmentNumber.ToInvariantCultureString();
		public string Department => null;
		string IInvoiceLine.TaxCode => null;
    }
}
