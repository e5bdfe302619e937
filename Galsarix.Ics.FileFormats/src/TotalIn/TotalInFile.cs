/*
 * Holds a whole file as a tree and flattens it back into record order. A required start record
 * comes first, followed by account-currency sections that each hold their payment records, and
 * then an end record that may be set after construction. GetRecords walks the tree depth first and
 * yields each record in the sequence it takes in the file.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInFile
    {
        public TotalInFile(TotalInStartRecord startRecord, TotalInEndRecord endRecord = null)
        {
            StartRecord = startRecord ?? throw new ArgumentNullException(nameof(startRecord));
            EndRecord = endRecord;
            AccountCurrencies = new List<TotalInAccountCurrency>();
        }
        public TotalInStartRecord StartRecord { get; }
        public List<TotalInAccountCurrency> AccountCurrencies { get; }
        public TotalInEndRecord EndRecord { get; set; }

        /// <summary>
        /// GetRecords is an iterator, so the null checks below run only when enumeration starts,
        /// not when the method is called. EndRecord must therefore be set before the results are
        /// consumed.
        /// </summary>
        public IEnumerable<TotalInRecord> GetRecords()
        {
            if(StartRecord == null)
                throw new Exception("StartRecord was null");

            if (AccountCurrencies == null)
                throw new Exception("AccountCurrencies was null");

            if (EndRecord == null)
                throw new Exception("EndRecord was null");

            yield return StartRecord;

            // Each section yields its start record, then every payment with the records attached
            // to it, then its own end record. With no sections, only the file's start and end
            // records are produced.
            foreach (var acc in AccountCurrencies)
            {
                yield return acc.StartRecord;

                foreach (var transaction in acc.PaymentRecords)
                {
                    yield return transaction;

                    foreach (var extra in transaction.ExtraReferenceNumberRecords)
                        yield return extra;

                    foreach (var message in transaction.MessageRecords)
                        yield return message;

                    // Address and zip-city-country records are emitted only inside this name
                    // check, so a payment that has an address but no name record loses the address
                    // in the output. Each sender record that follows is checked on its own.
                    if (transaction.NameRecord != null)
                    {
                        yield return transaction.NameRecord;
                        if (transaction.AddressRecord != null)
                            yield return transaction.AddressRecord;
                        if (transaction.ZipCityCountryRecord != null)
                            yield return transaction.ZipCityCountryRecord;
                    }
                    if (transaction.SenderRecord != null)
                    {
                        yield return transaction.SenderRecord;
                    }
                    if (transaction.SenderNameRecord != null)
                    {
                        yield return transaction.SenderNameRecord;
                    }
                    if (transaction.SenderAddressRecord != null)
                    {
                        yield return transaction.SenderAddressRecord;
                    }
                    if (transaction.SenderZipCityCountryRecord != null)
                    {
                        yield return transaction.SenderZipCityCountryRecord;
                    }
                    if (transaction.InternationalPaymentRecord != null)
                    {
                        yield return transaction.InternationalPaymentRecord;
                    }
                }

                yield return acc.EndRecord;
            }

            yield return EndRecord;
        }
    }
}
