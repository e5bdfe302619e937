/*
 * Adjusts Landatra data for MultiCase: when GetBundleLines is set it adds a GLN column to the
 * ledger-transaction query, and it trims a debtor's GLN property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
namespace Galsarix.Ics.Client.Sql
{
    public class LandatraMulticaseExtender : IFetchLedgerTransactionsCommandExtender, IGetDebtorExtender
    {
        public MultiCaseSettings Settings { get; }

        public LandatraMulticaseExtender([NotNull] MultiCaseSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Every occurrence of "FROM " in the text gets the vk.Kategori_KAJO column inserted before
        /// it. The original command is changed in place and returned.
        /// </summary>
        public IDbCommand GetFetchLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, IEnumerable<Invoice> bulk)
        {
            if (!Settings.GetBundleLines) return original;
            original.CommandText = original.CommandText.Replace("FROM ", ", vk.Kategori_KAJO AS GLN " + Environment.NewLine + "FROM ");            
            return original;
        }

        #region IGetDebtorExtender Members

        public Debtor GetDebtor(Debtor debtor, IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            // A null debtor is returned as is, and SingleOrDefault throws if more than one
            // Debtor.GLN property exists. A non-numeric value containing a space keeps only its
            // first word, so "ABC DEF" becomes "ABC".
            var property = debtor?.Properties.SingleOrDefault(p => p.Key == "Debtor.GLN");
            if (property != null && property.Value.IsNotNullOrEmpty() && !property.Value.IsNumber() && property.Value.Contains(" "))
            {
                property.Value = property.Value.Split(" ").First();
            }

            return debtor;
        }

        #endregion
    }
}
