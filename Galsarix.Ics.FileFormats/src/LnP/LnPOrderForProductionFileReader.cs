/*
 * Turns an FL110 order-for-production file into confirmed order vouchers with a delivery address
 * and lines. Read strips a control-character reference, repairs number formatting, deserializes
 * into FL110_Root and checks the interface code before doing any mapping. Each sales order whose
 * plant passes the filter becomes one voucher through ToVoucher and ToLines. Any failure is
 * rethrown together with the XML text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.LnP
{
	[Description("L&P Interface 2: Order for Production (FL110)")]
	[FileFormatType(FileFormatType.Xml)]
	public class LnPOrderForProductionFileReader : LnPFileReader, IOrderFileReader, IInvoiceFileReader
	{
		[Description("Set the default product category (defaults to 'service').")]
		public string? DefaultProductCategory { get; set; }

		private static Regex FindCommaRegEx { get; } = new Regex(@"(<[\d\w]+?>\s{0,10}[0-9]+?),([0-9]+?\s{0,10}<\/[\d\w]+>)");
		private static Regex TrimNumbersRegEx { get; } = new Regex(@"(<[\d\w]+?>)\s{0,10}([0-9\.]+?)\s{0,10}(<\/[\d\w]+>)");

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			if(stream == null) throw new ArgumentNullException(nameof(stream));
			var serializer = new XmlSerializer(typeof(FL110_Root));

			var result = new List<Voucher>();

			var xmlContents = "";
			try
			{
				using(var reader = new StreamReader(stream))
				{
					xmlContents = reader.ReadToEnd();

					// Remove invalid utf byte
					xmlContents = xmlContents.Replace("&#x1F;", "");


					// Fix several formatting issues
					xmlContents = FindCommaRegEx.Replace(xmlContents, @"$1.$2");
					xmlContents = TrimNumbersRegEx.Replace(xmlContents, @"$1$2$3");

					using(var stringReader = new StringReader(xmlContents))
					using(var innerReader = XmlReader.Create(stringReader, new XmlReaderSettings { ValidationType = ValidationType.None }))
					{
						var orderLines = serializer.Deserialize(innerReader) as FL110_Root ?? throw new Exception($"Could not read file with contents: {innerReader}"); ;
						// Unlike the FL120 and FL130 readers, this check runs before any vouchers
						// are built.
						if(!orderLines.Header.IntfCode.EqualText("FL110")) throw new Exception("Wrong file interface (file format). Should have been FL110 but was " + orderLines.Header.IntfCode);

						// Filtering is done per sales order, using the order's PlantId or, when it
						// has none, the header's PlantID.
						foreach(var order in from salesOrder in orderLines.SalesOrders
											 where PlantIdMatches(salesOrder.PlantId, orderLines.Header)
											 select salesOrder)
						{
							var voucher = ToVoucher(orderLines, order);
							result.Add(voucher);
						}
						return result;
					}
				}
			}
			catch(Exception exc)
			{
				throw new Exception(exc.Message + Environment.NewLine + Environment.NewLine + "Failed to parse XML: " + xmlContents, exc);
			}
		}

		private Voucher ToVoucher([NotNull] FL110_Root ol, [NotNull] FL110_SalesOrderData order)
		{
			if(ol is null) throw new ArgumentNullException(nameof(ol));
			if(order is null) throw new ArgumentNullException(nameof(order));
			// A missing delivery address stops the whole file, because the exception ends up in
			// Read's catch.
			if(order.DeliveryAdress is null) throw new Exception($"{nameof(order.DeliveryAdress)} can't be null");

			var da = order.DeliveryAdress;
			var result = new Voucher
			{
				NumberFormatted = order.SalesOrderNo,
				Debtor = new Debtor { Number = order.DebtorNumber },
				DeliveryAddress = new Address
				{
					Name = da.AddressLine1,
					Address1 = da.ContactPerson,
					Address2 = da.Street
						.Append(da.AddressLine1, null, true)
						.Append(da.AddressLine2, null, true)
						.Append(da.AddressLine3, null, true),
					City = da.City,
					CountryCode = da.Country,
					ZipCode = da.Zip
				},
				Lines = ToLines(order).ToArray(),
				Date = ToDateTime(order.OrderDate).GetValueOrDefault(ToDateTime(ol.Header.Date) ?? throw new Exception("Failed to read date from " + order.OrderDate + " / " + ol.Header.Date)),
				SourceEntryId = ol.Header.MsgID,
				VoucherType = VoucherType.Invoice,
				DeliveryDate = ToDateTime(order.DeliveryDate),
				Text = ("[L&P] " + Translations.OrderX.FormatString(order.SalesOrderNo)).Append(order.ScheduleNumber, null, true),
				DebtorReference = da.AddressLine1
			};
			// InvoiceText is set to null, and the order is marked confirmed and as an update to an
			// existing order.
			result.Properties = result.Properties
				.AddOrCreate("InvoiceText", null)
				.AddOrCreate("LnP.SalesOrderNo", order.SalesOrderNo)
				.AddOrCreate("LnP.CompanyID", ol.Header.CompanyID)
				.AddOrCreate("LnP.SourceInterfaceCode", ol.Header.IntfCode)
				.AddOrCreate("LnP.PlantID", order.PlantId.GetValueOrDefault(ol.Header.PlantID))
				.AddOrCreate("LnP.CreatorInitials", order.CreatorInitals)
				.AddOrCreate("OrderIsConfirmed", true.ToInvariantCultureString())
				.AddOrCreate("OurReference", order.DeliveryAdress.ContactPerson)
				.AddOrCreate("InternalNotes", "L&P " + Translations.OrderX.FormatString(order.SalesOrderNo))
				.AddOrCreate("UpdateExistingOrder", bool.TrueString)
				.AddOrCreate("24SevenOffice.ExternalOrderId", order.SalesOrderId.ToInvariantCultureString())
				.AddOrCreate("ReferenceNumber", da.LPONo);
			return result;
		}

		private IEnumerable<InvoiceLine> ToLines(FL110_SalesOrderData order)
		{
			// Lines are mapped lazily and evaluated by ToArray in ToVoucher; NetAmount is left
			// unset here, unlike in the FL130 reader.
			return order.LineItems.Select(line =>
			{
				var result = new InvoiceLine
				{
					ProductNumber = line.ProductID.ToString(CultureInfo.InvariantCulture),
					ProductCategoryName = DefaultProductCategory.GetValueOrDefault("Service"),
					Text = "[L&P]".AppendWord(line.Description),
					Quantity = Round(line.QuantityString.ToDecimalNullable(CultureInfo.InvariantCulture) ?? 0),
					NetUnitPrice = Round(line.UnitPrice),
					UnitCode = line.Unit
				};
				return result;
			});
		}
	}
}
