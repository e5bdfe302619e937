/*
 * Wraps a single invoicing-mode code and compares instances by that code.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	// ReSharper disable once InconsistentNaming
	public class DiInvoicingMode
	{
		public DiInvoicingMode(string mode)
		{
			_mode = mode;
		}

		private readonly string _mode;

		public string StringValue
		{
			get { return _mode; }
		}

		public override bool Equals(object obj)
		{
			return ((DiInvoicingMode)obj).StringValue == _mode;
		}

		public override int GetHashCode()
		{
			return _mode.GetHashCode();
		}

		/// <summary>
		/// These constants are plain strings, not DiInvoicingMode instances, so compare them with
		/// StringValue rather than with Equals.
		/// </summary>
		public static string Normal = "0";
		public static string AutoGiro = "1";
		public static string Ocr = "2";
		public static string AvtaleGiro = "3";
		public static string DoNotUpdateOnExistingCustomers = "X";
		public static string StandardAutoGiroKode = "S";
	}
}
