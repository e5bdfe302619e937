/*
 * Builds KID payment references for invoices read from a Dynamics NAV SQL source.
 * GetFetchInvoiceCommand adds the external customer number column to the invoice query.
 * OnConnected loads the source translation table into per-system maps, and GetInvoice uses them,
 * keyed by invoice number range, to choose a prefix and a customer number. OnConnected must run
 * before GetInvoice whenever a map lookup is needed, because _customerNumberMappings stays null
 * until then.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
	public class PelretiaExtender : IGetInvoiceExtender, IDbConnectedExtender, IFetchInvoiceCommandExtender
	{
		public PelretiaExtender([NotNull]DynamicsNavSqlSettings settings)
		{
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));

			if (!Settings.UseTransactions) // Needs transaction to fetch the reader
			{
				throw new Exception("UseTransactions must be activated");
			}
		}

		public DynamicsNavSqlSettings Settings { get; }

		public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
		{
			if (invoice != null)
			{
				var invoiceNumber = invoice.Number;
				var customerNumber = invoice.Debtor.Number;
				string externalCustomerNumber = reader.ReadString("ExternalCustomerNumber");

				int customerNumberSize = 7;
				int bankGiroNumberSize = 7; // Always 7

				// For example, 3,500,000 gives prefix 6 with mapping "3", 350,000 gives prefix 3
				// with mapping "0", 2,100,000 gives 4 with "2", and 500,000 gives 5 with "1".
				// Numbers outside every range, such as 100, get no KID.
				bool isOverheadAccount = invoiceNumber >= 3000000 && invoiceNumber < 4000000;
				bool isExternalAccount = invoiceNumber >= 300000 && invoiceNumber < 400000;
				bool isPostAccount = invoiceNumber >= 2000000 && invoiceNumber < 3000000;
				bool isKarCustomer = invoiceNumber >= 400000 && invoiceNumber < 1000000;

				string prefix = "";
				if (isOverheadAccount)
				{
					prefix = "6";
					customerNumber = ResolveCustomerNumber(externalCustomerNumber, customerNumber, "3");
				}
				else if (isExternalAccount)
				{
					prefix = "3";
					customerNumber = ResolveCustomerNumber(externalCustomerNumber, customerNumber, "0");
				}
				else if (isPostAccount)
				{
					prefix = "4";
					customerNumber = ResolveCustomerNumber(externalCustomerNumber, customerNumber, "2");
				}
				else if (isKarCustomer)
				{
					prefix = "5";
					customerNumber = ResolveCustomerNumber(externalCustomerNumber, customerNumber, "1");
				}
				else if (invoiceNumber >= 1000000 && invoiceNumber <= 1999999)
				{
					// This range has no prefix, and the length passed for the customer part is 0.
					// The customer number is not cleared here, so the KID is null only when
					// Debtor.Number is null.
					customerNumberSize = 0;
					bankGiroNumberSize = 7; // Always 7
				}
				else
				{
					customerNumber = null;
				}

				if (customerNumber == null)
				{
					invoice.Kid = null;
				}
				else
				{
					// The customer part is zero-padded to customerNumberSize, put through
					// MaxLength and prefixed. The second argument is the length of that part, for
					// example prefix 6 and customer 1234 give 60001234 with length 8.
					invoice.Kid = Kid.GenerateStandardKid(prefix + StringExtensions.MaxLength(customerNumber.PadLeft(customerNumberSize, '0'), customerNumberSize, true, ""), (customerNumberSize + prefix.Length), invoice.Number.ToString(), bankGiroNumberSize);
				}

				// The external number is stored even when no KID was generated.
				invoice.Properties = invoice.Properties.AddOrCreate("Pelretia.ExternalCustomerNumber", externalCustomerNumber);
			}

			return invoice;
		}

		/// <summary>
		/// The external number wins. Otherwise the customer number is looked up in the map for the
		/// given system, and null, which means no KID, is returned when neither applies.
		/// </summary>
		private string ResolveCustomerNumber(string externalCustomerNumber, string customerNumber, string systemMappingName)
		{
			if (!string.IsNullOrEmpty(externalCustomerNumber))
			{
				return externalCustomerNumber;
			}
			if (customerNumber != null
				&& _customerNumberMappings.TryGetValue(systemMappingName, out Dictionary<string, string> mappings)
				&& mappings.TryGetValue(customerNumber, out string mapped))
			{
				return mapped;
			}
			return null;
		}

		#region OnConnected

		/// <summary>
		/// The outer key is ExtType, and each inner map goes from SorceNo to ExtNo.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _customerNumberMappings;

		public void OnConnected(IDbConnection connection, IDbTransaction transaction)
		{
			// The maps are rebuilt on each connect and replace any earlier ones.
			_customerNumberMappings = new Dictionary<string, Dictionary<string, string>>();

			var srcMapQuery = $"SELECT * FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$ExtSource Translate] WHERE Sourcetype = 0";
			var srcMapCmd = connection.CreateCommand();
			srcMapCmd.Transaction = transaction;
			srcMapCmd.CommandText = srcMapQuery;
			using (var reader = srcMapCmd.ExecuteReader())
			{
				while (reader.Read())
				{
					var extType = reader.ReadString("ExtType");
					if (!_customerNumberMappings.TryGetValue(extType, out Dictionary<string, string> mappings))
					{
						_customerNumberMappings.Add(extType, mappings = new Dictionary<string, string>());
					}
					var dest = reader.ReadString("ExtNo");
					// Rows with an empty ExtNo are skipped, and for a duplicate SorceNo the last
					// row read wins.
					if (dest.IsNotNullOrEmpty())
					{
						mappings[reader.ReadString("SorceNo")] = dest;
					}
				}
			}
		}

		#endregion

		public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
		{
			// The column is inserted before the first " FROM", so it reads from alias i. The
			// second replacement only changes a select list that begins exactly with "SELECT
			// [No_], ".
			original.CommandText = original.CommandText.ReplaceFirst(" FROM", ", i.[Forsystem Kundenr] ExternalCustomerNumber FROM", StringComparison.InvariantCulture);
			original.CommandText = original.CommandText.Replace("SELECT [No_], ", "SELECT [No_], [Forsystem Kundenr], ");

			return original;
		}
	}
}
