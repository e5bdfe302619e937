/*
 * Maps L&P XML files onto .NET types and holds the helpers shared by the L&P readers.
 * LnPFileReader supplies a lenient date parser, a plant filter driven by the PlantId setting, and
 * two-decimal rounding. The two attribute-mapped classes describe a root Import element that holds
 * a Header and a Customers list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.LnP
{
	public abstract class LnPFileReader
	{

		[Description("Filter on location/branch")]
		public string PlantId { get; set; } = null!;

		/// <summary>
		/// Tries the dotted-time exact format, then the colon-time exact format, then a general
		/// invariant parse, and keeps the first that succeeds; a null or whitespace input gives
		/// null without any parse.
		/// </summary>
		[return: MaybeNull]
		protected static DateTime? ToDateTime(string? dateTimeString)
		{
			if(dateTimeString.IsNullOrWhiteSpace()) return default;

			var result = dateTimeString.TryParseDateExact("dd.MM.yyyy HH.mm.ss", CultureInfo.InvariantCulture, DateTimeStyles.None);
			if(!result.HasValue)
			{
				var result2 = dateTimeString.TryParseDateExact("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None);
				if(!result2.HasValue)
				{
					return dateTimeString.TryParseDate(CultureInfo.InvariantCulture, DateTimeStyles.None);
				}
				return result2;
			}
			return result;
		}

		/// <summary>
		/// An empty PlantId lets everything through; otherwise the object's plant id, or the
		/// header's PlantID in its place, must be non-blank (else this throws) and must match
		/// PlantId.
		/// </summary>
		protected bool PlantIdMatches(string? objectPlantId, FL1xx_Header header) => PlantId.IsNullOrEmpty() || PlantId.EqualText(objectPlantId.GetValueOrDefault(header.PlantID).ThrowIfNullOrWhiteSpace($"{nameof(PlantId)} was not specified"));
		/// <summary>
		/// Rounds to two decimals with midpoint away from zero, so 2.345 gives 2.35 and -2.345
		/// gives -2.35.
		/// </summary>
		protected decimal Round(decimal amount) => decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
	}

	[XmlRoot(ElementName = "Header")]
	public class LnPXmlHeader
	{
		[XmlElement(ElementName = "Date")]
		public string Date { get; set; } = null!;
		[XmlElement(ElementName = "MsgID")]
		public string MsgID { get; set; } = null!;
		[XmlElement(ElementName = "IntfCode")]
		public string IntfCode { get; set; } = null!;
		[XmlElement(ElementName = "CompanyID")]
		public string CompanyID { get; set; } = null!;
	}

	[XmlRoot(ElementName = "Import")]
	public class LnPImportFileRoot
	{
		[XmlElement(ElementName = "Header")]
		public LnPXmlHeader Header { get; set; } = null!;
		[XmlArray(ElementName = "Customers")]
		[XmlArrayItem(ElementName = "Customer")]
		public LnPDebtor[] Debtors { get; set; } = null!;
		[XmlAttribute(AttributeName = "Type")]
		public string Type { get; set; } = null!;
	}
}
