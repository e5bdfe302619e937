/*
 * Turns strings and enum values into display text by looking them up as resources, with PascalCase
 * spacing as the fallback and some enum members mapped to their own resources.
 */
namespace Galsarix.Ics.Library.Translation
{
	public static class TranslationExtensions
	{
		public static string Translate(this string name)
		{
			if (name.TryTranslate(out var translated))
			{
				return translated;
			}
			else
			{
				return name.AddPascalSpaces();
			}
		}


		public static bool TryTranslate(this string name, out string translated)
		{
			// Null means there is no resource for this name, which makes Translate fall back to
			// AddPascalSpaces.
			var localized = Translations.ResourceManager.GetString(name);
			if (localized != null)
			{
				translated = localized;
				return true;
			}

			translated = null;
			return false;
		}



		/// <summary>
		/// A null ledger type is treated as Unspecified, and Sales shows the general ledger text.
		/// </summary>
		public static string Translate(this LedgerType? ledgerType) => ledgerType.GetValueOrDefault(LedgerType.Unspecified) switch
		{
			LedgerType.Sales => Translations.GeneralLedger,
			var other => other.ToString().Translate(),
		};

		public static string Translate(this LedgerType ledgerType) => ((LedgerType?)ledgerType).Translate();

		public static string Translate(this VoucherType voucherType) => voucherType switch
		{
			VoucherType.LedgerTransaction => Translations.Voucher,
			var other => other.ToString().Translate(),
		};

		/// <summary>
		/// Null stays null instead of becoming Unspecified.
		/// </summary>
		public static string Translate(this VoucherType? voucherType) => voucherType?.Translate();
	}
}
