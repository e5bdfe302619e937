/*
 * Regenerates the Kid of invoices read by DynamicsNavNativeImplementation, choosing the customer
 * number and digit lengths by invoice number range. OnConnected must run first, because it loads
 * the customer rows of "ExtSource Translate" into a lookup keyed by ExtType, then SorceNo.
 * GetFetchInvoiceCommand adds the ExternalCustomerNumber column that GetInvoice reads, so the
 * fetch command has to pass through it before rows are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library.Generics;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	public class PelretiaExtender : IGetInvoiceExtender, IDbConnectedExtender, IFetchInvoiceCommandExtender
	{
		/// <summary>
		/// Outer key is ExtType, inner maps SorceNo to ExtNo; null until OnConnected runs.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _customerNumberMappings;

		public DynamicsNavNativeImplementation Implementation { get; set; }

		public DynamicsNavNativeSettings Settings { get; set; }
		
		public PelretiaExtender(DynamicsNavNativeImplementation implementation)
		{
			Implementation = implementation;
			Settings = implementation.Settings;
		}
		public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
		{
			if (invoice != null)
			{
				var invoiceNumber = invoice.Number;
				var customerNumber = invoice.Debtor.Number;
				var externalCustomerNumber = SqlImplementationBase<DynamicsNavNativeSettings>.ReadString(reader, "ExternalCustomerNumber");

				int customerNumberLength, invoiceNumberLength;
				// The first two ranges go through ResolveCustomerNumber with different mapping
				// names. Numbers 1000000 to 1999999 keep the debtor number and use a 7-digit
				// invoice part with no customer digits. Any other number throws.
				var unitransInvoice = invoiceNumber >= 400000 && invoiceNumber <= 499999 || (invoiceNumber >= 70000 && invoiceNumber <= 99999);
				var sysPedInvoice = invoiceNumber >= 160000 && invoiceNumber <= 199999;
				if (unitransInvoice)
					customerNumber = ResolveCustomerNumber(externalCustomerNumber, customerNumber, out invoiceNumberLength, out customerNumberLength, "Unitrans", invoice);
				else if (sysPedInvoice)
					customerNumber = ResolveCustomerNumber(externalCustomerNumber, customerNumber, out invoiceNumberLength, out customerNumberLength, "Sysped", invoice);
				else if (invoiceNumber >= 1000000 && invoiceNumber <= 1999999)
				{

					customerNumberLength = 0;
					invoiceNumberLength = 7;
				}
				else
					throw new Exception("Invoice number " + invoiceNumber + " not expected");

				// ResolveCustomerNumber returns null when neither an external number nor a mapping
				// exists, and then the Kid is cleared instead of generated.
				if (customerNumber == null)
					invoice.Kid = null;
				else
				{
					invoice.Kid = Kid.GenerateStandardKid(customerNumber, customerNumberLength, invoice.Number.ToString(), invoiceNumberLength);
				}
			}
			return invoice;
		}

		private string ResolveCustomerNumber(string externalCustomerNumber, string customerNumber, out int invoiceLength, out int customerLength, string systemMappingName, Invoice invoice)
		{
			// Second digit of the two-digit year plus "000": an invoice dated in a year ending in
			// 7 gives "7000", so external number 123 becomes "7000123".
			var customerPrefix = invoice.Date.ToString("yy")[1] + "000";
			customerLength = 9;
			invoiceLength = 6;
			Dictionary<string, string> systemMapping;
			if (!string.IsNullOrEmpty(externalCustomerNumber))
			{
				customerNumber = customerPrefix + externalCustomerNumber;
			}
			else if ((_customerNumberMappings.TryGetValue(systemMappingName, out systemMapping) ? systemMapping : new Dictionary<string, string>()).TryGetValue(customerNumber, out customerNumber))
			{
				customerNumber = customerPrefix + customerNumber;
			}
			else
			{
				customerLength = 0;
				invoiceLength = 0;
			}

			return customerNumber;
		}

		public void OnConnected(IDbConnection connection, IDbTransaction transaction)
		{
			_customerNumberMappings = new Dictionary<string, Dictionary<string, string>>();
			var sqlCommand = connection.CreateCommand();
			sqlCommand.Transaction = transaction;
			sqlCommand.CommandText = @"Select * from ""ExtSource Translate"" where ""Sourcetype"" = 'Customer'";
			using (var resultReader = sqlCommand.ExecuteReader())
			{
				while (resultReader.Read())
				{
					Dictionary<string, string> dictionary;
					// The cast requires ExtType to be a non-null string.
					string key = (string)resultReader["ExtType"];
					if (!_customerNumberMappings.TryGetValue(key, out dictionary))
						_customerNumberMappings.Add(key, dictionary = new Dictionary<string, string>());
					string low = Convert.ToString(resultReader["SorceNo"]);
					object extNumberObject = resultReader["ExtNo"];
					// The first ExtNo seen for a SorceNo wins, and rows whose ExtNo is null are
					// skipped.
					if (!dictionary.ContainsKey(low) && extNumberObject != DBNull.Value)
						dictionary.Add(low, Convert.ToString(extNumberObject));
				}
			}
		}

		public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
		{
			// Every occurrence of KidInvoiceNumberLength in the command text gets the "Forsystem
			// Kundenr" column appended after it, aliased ExternalCustomerNumber.
			original.CommandText = original.CommandText.Replace("KidInvoiceNumberLength", "KidInvoiceNumberLength, \"Forsystem Kundenr\" ExternalCustomerNumber");
			return original;
		}
	}
}
