/*
 * Exposes salary data through IInvoiceLine by implementing its members explicitly, so an invoice
 * consumer can read a salary entry without knowing its type. All price, VAT, tax and category
 * members return null. ProductNumber maps to SalaryCode, and Date and EndDate map to FromDate and
 * ToDate. IsAbsence and IsApproved keep no fields of their own; they read and write string entries
 * in Properties, so they travel with the other properties.
 */
using System;
using System.Collections.Generic;

using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
  /// <summary>
  /// A single salary line, exposed as an invoice line.
  /// </summary>
  public record SalaryLine : IInvoiceLine
  {
    public string SourceEntryId { get; set; }

    decimal? IInvoiceLine.DefaultUnitPrice => null;

    decimal? IInvoiceLine.NetUnitPrice => null;

    decimal? IInvoiceLine.DiscountPercentage => null;

    decimal? IInvoiceLine.NetAmount => null;

    decimal? IInvoiceLine.VatAmount => null;

    decimal? IInvoiceLine.VatPercentage => null;

    public decimal? Amount { get; set; }

    decimal? IInvoiceLine.TotalCostPrice => null;

    public string Text { get; set; }

    public string SalaryCode { get; set; }

    /// <summary>
    /// Salary codes fill the product number slot, so consumers keyed on product numbers group lines
    /// by salary code.
    /// </summary>
    string IInvoiceLine.ProductNumber => SalaryCode;

    string IInvoiceLine.ProductCategoryNumber => null;

    string IInvoiceLine.ProductCategoryName => null;

    string IInvoiceLine.SupplierProductNumber => null;

    public SalaryLineUnit Unit { get; set; }

    /// <summary>
    /// Unit code is derived from the Unit enum member's value, not from its name.
    /// </summary>
    string IInvoiceLine.UnitCode => EnumExtensions.GetEnumMemberValue(Unit, false);

    public decimal? Quantity { get; set; }

    public bool? IsAbsence
    {
      get => BooleanExtensions.TryParseBoolean(Properties.TryGet("Line.Salary.IsAbsence"));
      // Clearing to null stores a null value under the key rather than removing it, so the key
      // stays present in Properties.
      set => Properties["Line.Salary.IsAbsence"] = value.HasValue ? BooleanExtensions.ToInvariantCultureString(value.Value, false) : null;
    }

    public bool? IsApproved
    {
      get => BooleanExtensions.TryParseBoolean(Properties.TryGet("Line.Salary.IsApproved"));
      set => Properties["Line.Salary.IsApproved"] = value.HasValue ? BooleanExtensions.ToInvariantCultureString(value.Value, false) : null;
    }

    public DateTime? FromDate { get; set; }

    DateTime? IInvoiceLine.Date => FromDate;

    DateTime? IInvoiceLine.EndDate => ToDate;

    public DateTime? ToDate { get; set; }

    string IInvoiceLine.TaxCode => null;

    public string SalesAccount { get; set; }

    public string SalesAccountName { get; set; }

    InvoiceLineType IInvoiceLine.InvoiceLineType => InvoiceLineType.Salary;

    public string ProjectCode { get; set; }

    public string Project { get; set; }

    public string DepartmentCode { get; set; }

    public string Department { get; set; }

    public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

    /// <summary>
    /// The cast always succeeds because the backing Dictionary implements IReadOnlyDictionary, and
    /// readers see the same live instance.
    /// </summary>
    IReadOnlyDictionary<string, string> IInvoiceLine.Properties => Properties as IReadOnlyDictionary<string, string>;
  }
}
