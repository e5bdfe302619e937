/*
 * Reads a Handyman order export in XML and turns each order into a sales-order voucher. Read
 * decodes the whole stream as ISO-8859-15, deserializes it into the OrderList class tree declared
 * here, and maps every Order through ToVoucher. ToVoucher builds invoice lines from three sources
 * in a fixed order (order descriptions, then materials, then salary registrations) through the
 * GetInvoiceLines overloads. It sums the line amounts into the voucher totals and turns the
 * embedded documents into attachments. The reader's public properties act as options that must be
 * set before Read, because the line builders consult them during conversion.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.Handyman
{
	/// <summary>
	/// Root element OrderList. Orders uses XmlElement rather than an array wrapper, so each Order
	/// element sits directly under the root and all of them are collected into the array.
	/// </summary>
	[Serializable()]
	[XmlRoot("OrderList", Namespace = "", IsNullable = false)]
	public class OrderList {
    
		private OrderListOrder[] ordersField;
    
		[XmlElement("Order")]
		public OrderListOrder[] Orders
		{
			get
			{
				return this.ordersField;
			}
			set
			{
				this.ordersField = value;
			}
		}
	}
    
    /// <summary>
    /// One Order element. Each array property marked with XmlArrayItem is read from a wrapper
    /// element named after the property, such as ParticipantList containing Participant elements.
    /// Where IsNullable is true, items marked xsi:nil become null entries.
    /// </summary>
    public class OrderListOrder {
        
        private string orderNoField;
        
        private string hsOrderNumberField;

        private string excludeFromInvoiceField;

        private OrderListOrderOrderHead orderHeadField;
        
        private OrderListOrderCustomer customerField;
        
        private OrderListOrderParticipant[] participantListField;
        
        private OrderListOrderContact[] contactListField;
        
        private OrderListOrderOrderDescription[] orderDescriptionListField;

        private OrderListOrderMaterial[] materialListField;
        
        private DocumentListDocument[] documentListField;

        private OrderListOrderSalaryCodeRegistration[] salaryCodeRegistrationListField;

        /// <summary>
        /// ToVoucher trims this value for the project code. It also uses it, with HsOrderNumber as
        /// the default, for the voucher number.
        /// </summary>
        public string OrderNo {
            get {
                return this.orderNoField;
            }
            set {
                this.orderNoField = value;
            }
        }
        
        /// <summary>
        /// The XML element is spelled HSOrderNumber, so the attribute is needed for that element to
        /// bind to this property.
        /// </summary>
        [XmlElement("HSOrderNumber")]
        public string HsOrderNumber {
            get {
                return this.hsOrderNumberField;
            }
            set {
                this.hsOrderNumberField = value;
            }
        }

        public string ExcludeFromInvoice
        {
            get
            {
                return this.excludeFromInvoiceField;
            }
            set
            {
                this.excludeFromInvoiceField = value;
            }
        }

        /// <summary>
        /// ToVoucher reads Location, Department, the dates and the message from here without null
        /// checks, so every order needs an OrderHead with a Location and a Department.
        /// </summary>
        public OrderListOrderOrderHead OrderHead {
            get {
                return this.orderHeadField;
            }
            set {
                this.orderHeadField = value;
            }
        }
        
        /// <summary>
        /// ToVoucher requires this element: the debtor's number, name, VAT number, phone and email
        /// all come from here.
        /// </summary>
        public OrderListOrderCustomer Customer {
            get {
                return this.customerField;
            }
            set {
                this.customerField = value;
            }
        }
        
        [XmlArrayItem("Participant", IsNullable=true)]
        public OrderListOrderParticipant[] ParticipantList {
            get {
                return this.participantListField;
            }
            set {
                this.participantListField = value;
            }
        }
        
        [XmlArrayItem("Contact", IsNullable=true)]
        public OrderListOrderContact[] ContactList {
            get {
                return this.contactListField;
            }
            set {
                this.contactListField = value;
            }
        }
        
        [XmlArrayItem("OrderDescription", IsNullable=true)]
        public OrderListOrderOrderDescription[] OrderDescriptionList {
            get {
                return this.orderDescriptionListField;
            }
            set {
                this.orderDescriptionListField = value;
            }
        }

        [XmlArrayItem("Material", IsNullable = true)]
        public OrderListOrderMaterial[] MaterialList {
            get {
                return this.materialListField;
            }
            set {
                this.materialListField = value;
            }
        }
        
        /// <summary>
        /// Unlike the other lists, items here are not nullable. ToVoucher turns the first document
        /// into the printed invoice and the rest into attachments.
        /// </summary>
        [XmlArrayItem("Document")]
        public DocumentListDocument[] DocumentList {
            get {
                return this.documentListField;
            }
            set {
                this.documentListField = value;
            }
        }

        [XmlArrayItem("SalaryCodeRegistration", IsNullable = true)]
        public OrderListOrderSalaryCodeRegistration[] SalaryCodeRegistrationList
        {
            get
            {
                return this.salaryCodeRegistrationListField;
            }
            set
            {
                this.salaryCodeRegistrationListField = value;
            }
        }
    }
    
    /// <summary>
    /// One contact entry, used both by the order's ContactList and by the customer's ContactList.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class OrderListOrderContact {
        
        private int hsContactIdField;
        
        private string contactNameField;
        
        private string emailField;
        
        private string telephone1Field;
        
        private string telephone2Field;
        
        private string commentField;

        private string roleField;

        /// <summary>
        /// HSContactId binds to an int, so an empty or non-numeric element makes deserialization
        /// fail.
        /// </summary>
        [XmlElement("HSContactId")]
        public int HsContactId {
            get {
                return this.hsContactIdField;
            }
            set {
                this.hsContactIdField = value;
            }
        }
        
        public string ContactName {
            get {
                return this.contactNameField;
            }
            set {
                this.contactNameField = value;
            }
        }
        
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        public string Telephone1 {
            get {
                return this.telephone1Field;
            }
            set {
                this.telephone1Field = value;
            }
        }
        
        public string Telephone2 {
            get {
                return this.telephone2Field;
            }
            set {
                this.telephone2Field = value;
            }
        }
        
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        public string Role
        {
            get
            {
                return this.roleField;
            }
            set
            {
                this.roleField = value;
            }
        }
    }
    
    /// <summary>
    /// Customer data. ToVoucher uses VatNumber as the debtor's organisation number, but takes the
    /// debtor address from the order head's Location, not from AddressList.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class OrderListOrderCustomer {
        
        private string customerNoField;
        
        private string customerNameField;
        
        private string telephone1Field;
        
        private string telephone2Field;
        
        private string commentField;
        
        private string emailField;
        
        private string vatNumberField;
        
        private string companyField;
        
        private OrderListOrderCustomerAddress[] addressListField;
        
        private OrderListOrderContact[] contactListField;

        private OrderListOrderOrderHeadCategory[] categoryListField;

        public string CustomerNo {
            get {
                return this.customerNoField;
            }
            set {
                this.customerNoField = value;
            }
        }
        
        public string CustomerName {
            get {
                return this.customerNameField;
            }
            set {
                this.customerNameField = value;
            }
        }
        
        public string Telephone1 {
            get {
                return this.telephone1Field;
            }
            set {
                this.telephone1Field = value;
            }
        }
        
        public string Telephone2 {
            get {
                return this.telephone2Field;
            }
            set {
                this.telephone2Field = value;
            }
        }
        
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        public string VatNumber {
            get {
                return this.vatNumberField;
            }
            set {
                this.vatNumberField = value;
            }
        }
        
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        [XmlArrayItem("Address", IsNullable=true)]
        public OrderListOrderCustomerAddress[] AddressList {
            get {
                return this.addressListField;
            }
            set {
                this.addressListField = value;
            }
        }
        
        [XmlArrayItem("Contact", IsNullable=true)]
        public OrderListOrderContact[] ContactList {
            get {
                return this.contactListField;
            }
            set {
                this.contactListField = value;
            }
        }

        [XmlArrayItem("Category", IsNullable = true)]
        public OrderListOrderOrderHeadCategory[] CategoryList {
            get {
                return this.categoryListField;
            }
            set {
                this.categoryListField = value;
            }
        }
    }
    
    /// <summary>
    /// Customer address entry. Longitude and Latitude are kept as strings, so no numeric parsing or
    /// culture rules apply when reading them.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class OrderListOrderCustomerAddress {
        
        private string address1Field;
        
        private string streetNoField;
        
        private string address2Field;
        
        private string postalCodeField;
        
        private string postalAreaField;
        
        private string addressNameField;
        
        private string longitudeField;
        
        private string latitudeField;
        
        private string countryField;
        
        public string Address1 {
            get {
                return this.address1Field;
            }
            set {
                this.address1Field = value;
            }
        }
        
        public string StreetNo {
            get {
                return this.streetNoField;
            }
            set {
                this.streetNoField = value;
            }
        }
        
        public string Address2 {
            get {
                return this.address2Field;
            }
            set {
                this.address2Field = value;
            }
        }
        
        public string PostalCode {
            get {
                return this.postalCodeField;
            }
            set {
                this.postalCodeField = value;
            }
        }
        
        public string PostalArea {
            get {
                return this.postalAreaField;
            }
            set {
                this.postalAreaField = value;
            }
        }
        
        public string AddressName {
            get {
                return this.addressNameField;
            }
            set {
                this.addressNameField = value;
            }
        }
        
        public string Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
            }
        }
        
        public string Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
            }
        }
        
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
    }
    
    /// <summary>
    /// Embedded document. DocumentData holds the file content as Base64 text, which ToVoucher
    /// decodes with Convert.FromBase64String. Name plus FileExtension form the attachment's file
    /// name.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class DocumentListDocument {
        
        /// <summary>
        /// Ids are ints, so database ids above 255 are read; the flags stay bytes.
        /// </summary>
        private int hsDocumentIdField;
        
        private string documentIdField;
        
        /// <summary>
        /// Non-nullable, so a document without a Date element keeps default(DateTime), which equals
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime dateField;
        
        private int hsChecklistIdField;
        
        private string employeeNoField;
        
        private string nameField;
        
        private string commentField;
        
        /// <summary>
        /// The flags bind to bytes, so the XML must hold a number from 0 to 255; text such as true
        /// fails to deserialize.
        /// </summary>
        private byte sendToClientField;
        
        private string filePathField;
        
        private string documentDataField;
        
        private string fileExtensionField;
        
        private string kb1Field;
        
        private string kb2Field;
        
        private string phaseField;
        
        private string assetIdField;
        
        private string assetPropertyIdField;
        
        private byte deletedField;
        
        private int boligmappaIdField;
        
        private System.DateTime boligmappaUploadDateField;
        
        private string installationIdField;
        
        private byte documentTypeField;
        
        [XmlElement("HSDocumentId")]
        public int HsDocumentId {
            get {
                return this.hsDocumentIdField;
            }
            set {
                this.hsDocumentIdField = value;
            }
        }
        
        public string DocumentId {
            get {
                return this.documentIdField;
            }
            set {
                this.documentIdField = value;
            }
        }
        
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        public int HsChecklistId {
            get {
                return this.hsChecklistIdField;
            }
            set {
                this.hsChecklistIdField = value;
            }
        }
        
        public string EmployeeNo {
            get {
                return this.employeeNoField;
            }
            set {
                this.employeeNoField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        public byte SendToClient {
            get {
                return this.sendToClientField;
            }
            set {
                this.sendToClientField = value;
            }
        }
        
        public string FilePath {
            get {
                return this.filePathField;
            }
            set {
                this.filePathField = value;
            }
        }
        
        public string DocumentData {
            get {
                return this.documentDataField;
            }
            set {
                this.documentDataField = value;
            }
        }
        
        public string FileExtension {
            get {
                return this.fileExtensionField;
            }
            set {
                this.fileExtensionField = value;
            }
        }
        
        public string Kb1 {
            get {
                return this.kb1Field;
            }
            set {
                this.kb1Field = value;
            }
        }
        
        public string Kb2 {
            get {
                return this.kb2Field;
            }
            set {
                this.kb2Field = value;
            }
        }
        
        public string Phase {
            get {
                return this.phaseField;
            }
            set {
                this.phaseField = value;
            }
        }
        
        public string AssetId {
            get {
                return this.assetIdField;
            }
            set {
                this.assetIdField = value;
            }
        }
        
        public string AssetPropertyId {
            get {
                return this.assetPropertyIdField;
            }
            set {
                this.assetPropertyIdField = value;
            }
        }
        
        public byte Deleted {
            get {
                return this.deletedField;
            }
            set {
                this.deletedField = value;
            }
        }
        
        public int BoligmappaId {
            get {
                return this.boligmappaIdField;
            }
            set {
                this.boligmappaIdField = value;
            }
        }
        
        public System.DateTime BoligmappaUploadDate {
            get {
                return this.boligmappaUploadDateField;
            }
            set {
                this.boligmappaUploadDateField = value;
            }
        }
        
        public string InstallationId {
            get {
                return this.installationIdField;
            }
            set {
                this.installationIdField = value;
            }
        }
        
        public byte DocumentType {
            get {
                return this.documentTypeField;
            }
            set {
                this.documentTypeField = value;
            }
        }
    }

    /// <summary>
    /// Converts Handyman XML order files into vouchers, configured through the properties below
    /// before Read is called.
    /// </summary>
    [FileFormatType(FileFormatType.Xml)]
	public class HandymanOrderFileReader : IInvoiceFileReader
	{
		/// <summary>
		/// When true, order descriptions produce no text-only lines, and only material and salary
		/// lines remain.
		/// </summary>
		public bool SkipOrderDescriptionsList { get; set; }
		/// <summary>
		/// Passed as the default to ItemNo.GetValueOrDefault for material lines. It is used for
		/// every material line when ForceDefaultProductNumberForMaterials is true.
		/// </summary>
		public string DefaultProductNumber { get; set; }
		public bool ForceDefaultProductNumberForMaterials { get; set; }
		/// <summary>
		/// Passed as the default to SalaryCode.GetValueOrDefault for salary lines.
		/// </summary>
		public string DefaultSalaryProductNumber { get; set; }
		/// <summary>
		/// When true, every salary line gets DefaultSalaryProductNumber regardless of its
		/// SalaryCode.
		/// </summary>
		public bool ForceDefaultDefaultSalaryProductNumber { get; set; }

		/// <summary>
		/// Decodes the entire stream as ISO-8859-15 and returns one voucher per Order element, in
		/// file order. ToList materializes the result before the readers are disposed, so
		/// conversion errors surface inside this call and not during later enumeration. Disposing
		/// the StreamReader also closes the caller's stream.
		/// </summary>
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			// On .NET Core and later, this name resolves only after a code-pages encoding provider
			// has been registered; otherwise GetEncoding throws.
			var encoding = Encoding.GetEncoding("ISO-8859-15");

			// The third argument turns off byte-order-mark detection, so every file is decoded as
			// ISO-8859-15 even if it starts with a UTF-8 BOM.
			using (var reader = new StreamReader(stream, encoding, false))
			{
				// create the serializer
				var serializer = new XmlSerializer(typeof(OrderList));

				// read the file contents
				var fileContents = reader.ReadToEnd();

				// Convert to utf8
				var result = Encoding.UTF8.GetString(Encoding.Convert(encoding, Encoding.UTF8, encoding.GetBytes(fileContents)));

				// The XML is parsed from the decoded string, so an encoding named in the XML
				// declaration does not change how the bytes were decoded.
				using (var stringReader = new StringReader(result))
				using (var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
				{
					// Deserialize throws InvalidOperationException when the root element is not
					// OrderList or when a value fails to convert. A null result is reported as a
					// plain Exception.
					var orderList = serializer.Deserialize(xmlReader) as OrderList;
					if (orderList == null)
					{
						throw new Exception("Could not read file");
					}

					// A file with no Order elements leaves Orders null. It is replaced by an empty
					// array, so Read returns an empty list.
					return (orderList.Orders ?? new OrderListOrder[0]).Select(ToVoucher).ToList();
				}
			}
		}

		/// <summary>
		/// Maps one order to a SalesOrder voucher. Lines keep a fixed order: descriptions, then
		/// materials, then salary registrations. The voucher's NetAmount and VatAmount are sums
		/// over these lines, and Amount is their total. Customer, OrderHead, its Location and its
		/// Department are dereferenced directly and so must be present.
		/// </summary>
		private IVoucher ToVoucher(OrderListOrder order)
		{
			if (order == null)
			{
				throw new ArgumentNullException(nameof(order));
			}

			var customer = order.Customer;
			var orderHead = order.OrderHead;

			var invoiceLines = new List<InvoiceLine>();

			// Description lines are left out entirely when the option is set or when the list is
			// absent or empty.
			if (!SkipOrderDescriptionsList && !order.OrderDescriptionList.IsNullOrEmpty())
			{
				invoiceLines.AddRange(GetInvoiceLines(order.OrderDescriptionList));
			}

			if (order.MaterialList != null && order.MaterialList.Length > 0)
			{
				invoiceLines.AddRange(GetInvoiceLines(order.MaterialList));
			}

			if (order.SalaryCodeRegistrationList != null && order.SalaryCodeRegistrationList.Length > 0)
			{
				invoiceLines.AddRange(GetInvoiceLines(order.SalaryCodeRegistrationList));
			}

			var location = orderHead.Location;

			// Each document becomes an attachment named Name plus extension, with pdf given as the
			// default extension. The content type is derived from that name, so the extension also
			// decides the MIME type. A missing or malformed DocumentData makes FromBase64String
			// throw, which ends the whole Read.
			var attachments = order.DocumentList?.Select(doc =>
			{
				var name = doc.Name + "." + doc.FileExtension.GetValueOrDefault("pdf");
				return new Attachment
				{
					Name = name,
					ContentType = MimeContentType.GetContentType(name),
					File = Convert.FromBase64String(doc.DocumentData)
				};
			}).ToCollection();

			// Description lines set no amounts, so only material and salary lines contribute.
			// Salary lines set no VAT. For example, a material line with net 37.04 and VAT 9.26
			// plus a salary line with net 500 give NetAmount 537.04, VatAmount 9.26 and Amount
			// 546.30.
			var amount = (invoiceLines.Sum(l => l.NetAmount) ?? 0);
			var vat = (invoiceLines.Sum(l => l.VatAmount) ?? 0);

			// OrderNo is passed through GetValueOrDefault with HsOrderNumber as the default. The
			// result feeds both NumberFormatted and the FormattedNumber property.
			var number = order.OrderNo.GetValueOrDefault(order.HsOrderNumber);

			// The debtor address comes from the order head's Location: StreetNo is appended to
			// Address1 with a space, and PostalArea becomes City. The phone is Telephone1 with
			// Telephone2 as the default. The first attachment becomes PrintedInvoice and the rest
			// become Attachments, so one document leaves an empty Attachments array and a missing
			// DocumentList leaves both null. NumberFormatted is the number with every dash
			// removed, so 20-1005 becomes 201005.
			var voucher = new Voucher
			{
				VoucherType = VoucherType.SalesOrder,

				Debtor = new Debtor
				{
					OrganisationNumber = customer.VatNumber,
					Number = customer.CustomerNo,
					Name = customer.CustomerName,
					Address = new Address
					{
						Name = location.AddressName,
						Address1 = location.Address1.Append(location.StreetNo, " ", true),
						Address2 = location.Address2,
						ZipCode = location.PostalCode,
						City = location.PostalArea,
						CountryCode = location.Country,
					},
					Phone = customer.Telephone1.GetValueOrDefault(customer.Telephone2),
					Email = customer.Email
				},

				ProjectCode = order.OrderNo?.Trim(),
				ProjectName = order.OrderHead?.OrderName?.Trim(),

				DepartmentCode = orderHead.Department.DepartmentId,
				Department = orderHead.Department.DepartmentName,
				DebtorReference = orderHead.CustomerReference,
				NumberFormatted = number.Replace("-", ""),
				OrderNumber = order.HsOrderNumber,
				Text = orderHead.Message,
				Date = orderHead.OrderDate,
				Amount = amount + vat,
				VatAmount = vat,
				NetAmount = amount,
				DeliveryDate = orderHead.FinishDate,
				Lines = invoiceLines.ToArray(),
				PrintedInvoice = attachments?.Take(1)?.SingleOrDefault(),
				Attachments = attachments?.Skip(1)?.ToArray()
			};

			// InternalOrder is stored as the text True or False in invariant culture, and is False
			// when OrderHead or its flag is absent. FormattedNumber keeps the number with its
			// dashes.
			voucher.Properties = voucher.Properties
				.AddOrCreate("Handyman.InternalOrder", (order.OrderHead?.InternalOrder ?? false).ToString(CultureInfo.InvariantCulture))
				.AddOrCreate("FormattedNumber", number);

			return voucher;
		}

		/// <summary>
		/// Turns each description into a text-only line carrying its date and text, with no line
		/// type, product or amounts. Every entry is kept, in order.
		/// </summary>
		private static IEnumerable<InvoiceLine> GetInvoiceLines(OrderListOrderOrderDescription[] descriptions)
		{
			var list = new List<InvoiceLine>();
			foreach(var d in descriptions)
			{
				list.Add(new InvoiceLine
				{
					Date = d.DateTime,
					Text = d.Text,
				});
			}
			return list;
		}

		/// <summary>
		/// Builds one Item line per material not flagged ExcludeFromInvoice, in list order. The net
		/// amount is CustomerPrice times Quantity, rounded to two decimals away from zero, so
		/// 12.345 × 3 = 37.035 becomes 37.04. VAT is that rounded net times VatRate divided by 100,
		/// with no further rounding, and Amount adds the two. Cost is Price times Quantity,
		/// unrounded.
		/// </summary>
		private IEnumerable<InvoiceLine> GetInvoiceLines([NotNull]IEnumerable<OrderListOrderMaterial> materials)
		{
			// A null sequence throws ArgumentNullException. ToVoucher calls this only with a
			// non-empty array.
			if(materials == null)
			{
				throw new ArgumentNullException(nameof(materials));
			}

			var invoiceLines = new List<InvoiceLine>();
			foreach (var l in materials.Where(l => l.ExcludeFromInvoice == false))
			{
				var netAmount = Math.Round(l.CustomerPrice * l.Quantity, 2, MidpointRounding.AwayFromZero);
				var vat = netAmount * (l.VatRate / 100);
				var amount = netAmount + vat;
				// When the force flag is set, every line uses DefaultProductNumber; otherwise
				// ItemNo is used with that default. The trimmed employee number goes into
				// ProjectCode under the fixed Project label EmployeeNumber. ProductCategoryName is
				// ItemGroup with ItemNo2 as the default, and SerialNo is carried over as
				// SupplierProductNumber.
				invoiceLines.Add(new InvoiceLine
				{
					InvoiceLineType = InvoiceLineType.Item,
					Date = l.Date,
					ProductNumber = ForceDefaultProductNumberForMaterials ? DefaultProductNumber : l.ItemNo.GetValueOrDefault(DefaultProductNumber),
					ProjectCode = l.EmployeeNo?.Trim(),
					Project = "EmployeeNumber",
					Text = l.Description,
					ProductCategoryNumber = l.HsMaterialId,
					ProductCategoryName = l.ItemGroup.GetValueOrDefault(l.ItemNo2),
					UnitCode = l.Unit,
					Quantity = l.Quantity,
					TotalCostPrice = l.Price * l.Quantity,
					NetUnitPrice = l.CustomerPrice,
					Amount = amount,
					NetAmount = netAmount,
					VatAmount = vat,
					SupplierProductNumber = l.SerialNo
				});
			}
			return invoiceLines;
		}

		/// <summary>
		/// Builds one Service line per registration not flagged ExcludeFromInvoice, spanning
		/// StartTime to EndTime. The net amount is CustomerPrice times Quantity, rounded to two
		/// decimals away from zero. Amount equals the net because these lines carry no VAT; for
		/// example, 650 × 7.5 gives 4875.00.
		/// </summary>
		private IEnumerable<InvoiceLine> GetInvoiceLines(OrderListOrderSalaryCodeRegistration[] salary)
		{
			var invoiceLines = new List<InvoiceLine>();
			foreach (var l in salary.Where(sl => sl.ExcludeFromInvoice == false))
			{
				var netAmount = Math.Round(l.CustomerPrice * l.Quantity, 2, MidpointRounding.AwayFromZero);
				var amount = netAmount;
				// The unit is the literal Timer. Project is Info with Lønn as the default, while
				// Text is the raw Info. ProductNumber follows the same force-or-default rule as
				// materials, using DefaultSalaryProductNumber and SalaryCode. PriceBasis becomes
				// the default unit price, and cost is CostPrice times Quantity.
				invoiceLines.Add(new InvoiceLine
				{
					InvoiceLineType = InvoiceLineType.Service,
					Date = l.StartTime,
					EndDate = l.EndTime,
					ProjectCode = l.EmployeeNo?.Trim(),
					Project = l.Info.GetValueOrDefault("Lønn"),
					ProductNumber = ForceDefaultDefaultSalaryProductNumber ? DefaultSalaryProductNumber : l.SalaryCode.GetValueOrDefault(DefaultSalaryProductNumber),
					Text = l.Info,
					UnitCode = "Timer",
					Quantity = l.Quantity,
					DefaultUnitPrice = l.PriceBasis,
					NetUnitPrice = l.CustomerPrice,
					Amount = amount,
					NetAmount =  netAmount,
					TotalCostPrice = l.CostPrice * l.Quantity
				});
			}
			return invoiceLines;
		}
	}
}
