/*
 * Turns an FL120 production-unit-released file into line-less status vouchers. Read repairs number
 * formatting, deserializes into FL120_Root and, if the header's plant passes the filter, builds
 * one voucher for each sales order in each production unit. ToVoucher records the production unit
 * ids and derives two status flags from the unit's Flag. The interface code is checked last, and
 * any failure is rethrown with the XML text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.LnP
{
	[Description("L&P Interface 2: Production Unit Released (FL120)")]
	[FileFormatType(FileFormatType.Xml)]
	public class LnPProductionUnitReleasedFileReader : LnPFileReader, IOrderFileReader, IInvoiceFileReader
	{

		private static Regex FindCommaRegEx { get; } = new Regex(@"(<[\d\w]+?>\s{0,10}[0-9]+?),([0-9]+?\s{0,10}<\/[\d\w]+>)");
		private static Regex TrimNumbersRegEx { get; } = new Regex(@"(<[\d\w]+?>)\s{0,10}([0-9\.]+?)\s{0,10}(<\/[\d\w]+>)");

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			if(stream == null) throw new ArgumentNullException(nameof(stream));
			var serializer = new XmlSerializer(typeof(FL120_Root));

			var result = new List<Voucher>();

			var xmlContents = "";
			try
			{
				using(var reader = new StreamReader(stream))
				{
					xmlContents = reader.ReadToEnd();

					// Fix several formatting issues
					xmlContents = FindCommaRegEx.Replace(xmlContents, @"$1.$2");
					xmlContents = TrimNumbersRegEx.Replace(xmlContents, @"$1$2$3");

					using(var stringReader = new StringReader(xmlContents))
					using(var innerReader = XmlReader.Create(stringReader, new XmlReaderSettings { ValidationType = ValidationType.None }))
					{
						var orderLines = serializer.Deserialize(innerReader) as FL120_Root ?? throw new Exception($"Could not read file with contents: {innerReader}"); 

						// Null is passed as the object's plant, so only the header's PlantID is
						// compared; either every production unit is kept or none is.
						foreach(var productionUnit in from pu in orderLines.ProductionUnits
													  where PlantIdMatches(null, orderLines.Header)
													  select pu)
						{
							foreach(var salesOrder in productionUnit.SalesOrders)
							{
								var order = ToVoucher(orderLines, productionUnit, salesOrder);
								result.Add(order);
							}
						}
						// This check runs after the vouchers are built; a mismatch throws, and the
						// catch below rethrows it.
						if(!orderLines.Header.IntfCode.EqualText("FL120")) throw new Exception("Wrong file interface (file format). Should have been FL120 but was " + orderLines.Header.IntfCode);
						return result;
					}
				}
			}
			catch(Exception exc)
			{
				throw new Exception(exc.Message + Environment.NewLine + Environment.NewLine + "Failed to parse XML: " + xmlContents, exc);
			}
		}

		private Voucher ToVoucher(FL120_Root ol, FL120_ProductionUnitData pu, FL120_SalesOrderData order)
		{
			var result = new Voucher
			{
				NumberFormatted = order.SalesOrderNo,
				VoucherType = VoucherType.Invoice,
				Date = ToDateTime(ol.Header.Date) ?? DateTime.Now,
				SourceEntryId = ol.Header.MsgID
			};
			result.Properties = result.Properties
				.AddOrCreate("ProductionNumber", pu.ProductionUnitId)
				.AddOrCreate("LnP.ProductionUnitNo", pu.ProductionUnitNo)
				.AddOrCreate("LnP.CompanyID", ol.Header.CompanyID)
				.AddOrCreate("LnP.PlantID", ol.Header.PlantID)
				.AddOrCreate("LnP.SourceInterfaceCode", ol.Header.IntfCode)
				.AddOrCreate("OrderIsConfirmed", (pu.Flag == 3).ToString(CultureInfo.InvariantCulture))
				.AddOrCreate("OrderInProgress", (pu.Flag == 1).ToString(CultureInfo.InvariantCulture))
				.AddOrCreate("24SevenOffice.ExternalOrderId", order.SalesOrderId);
			return result;
		}
	}
}
