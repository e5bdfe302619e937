/*
 * Maps each DatevDataCategory value to two facts: its German format name and its current format
 * version number. Both methods switch over the same eleven categories and throw a plain Exception
 * for any other value, so a new category has to be added to both switches.
 */
using System;

namespace Galsarix.Ics.FileFormats.Datev
{
	internal static class DatevDataCategoryExtensions
	{
		/// <summary>
		/// Some names contain non-ASCII characters such as ü and an en dash, so any code that
		/// writes them must use an encoding that keeps those characters.
		/// </summary>
		public static string GetFormatName(this DatevDataCategory dataCategory)
		{
			switch (dataCategory)
			{
				case DatevDataCategory.EntryBatch: return "Buchungsstapel";
				case DatevDataCategory.RecurringEntries: return "Wiederkehrende Buchungen";
				case DatevDataCategory.EntryTextConstants: return "Buchungstextkonstanten";
				case DatevDataCategory.LedgerAccountLabels: return "Kontenbeschriftungen";
				case DatevDataCategory.AccountNotes: return "Kontonotizen";
				case DatevDataCategory.CustomersAndVendors: return "Debitoren/Kreditoren";
				case DatevDataCategory.TextCodes: return "Textschlüssel";
				case DatevDataCategory.PaymentConditions: return "Zahlungsbedingungen";
				case DatevDataCategory.MiscellaneousAddresses: return "Diverse Adressen";
				case DatevDataCategory.AssetAccountingEntryRecords: return "Anlagenbuchführung – Buchungssatzvorlagen";
				case DatevDataCategory.AssetAccountingBranches: return "Anlagenbuchführung – Filialen";
				// Reached by values outside the eleven listed categories, for example an integer
				// cast to the enum.
				default: throw new Exception("Unknown data category " + dataCategory.ToString());
			}
		}

		/// <summary>
		/// For example, CustomersAndVendors returns 4 and EntryBatch returns 7.
		/// </summary>
		public static int GetCurrentFormatVersion(this DatevDataCategory dataCategory)
		{
			switch (dataCategory)
			{
				case DatevDataCategory.EntryBatch: return 7;
				case DatevDataCategory.RecurringEntries: return 2;
				case DatevDataCategory.EntryTextConstants: return 1;
				case DatevDataCategory.LedgerAccountLabels: return 2;
				case DatevDataCategory.AccountNotes: return 1;
				case DatevDataCategory.CustomersAndVendors: return 4;
				case DatevDataCategory.TextCodes: return 2;
				case DatevDataCategory.PaymentConditions: return 2;
				case DatevDataCategory.MiscellaneousAddresses: return 2;
				case DatevDataCategory.AssetAccountingEntryRecords: return 1;
				case DatevDataCategory.AssetAccountingBranches: return 1;
				default: throw new Exception("Unknown data category " + dataCategory.ToString());
			}
		}
	}
}
