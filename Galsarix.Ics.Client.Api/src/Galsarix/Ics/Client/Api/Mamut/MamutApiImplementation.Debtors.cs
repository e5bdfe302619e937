/*
 * Creates contacts in the accounting system for each incoming debtor whose number is not already
 * in _existingDebtors. Each contact gets the debtor's name, address, country, phones, e-mail and
 * identity numbers, is marked as a client, and is verified and saved one at a time over a single
 * company connection. The shared _errorLog and the local pos and saved values feed the error
 * message. On any failure the exception is wrapped with the step reached, the count already saved
 * and the captured log, and _errorLog is cleared.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Files;


namespace Galsarix.Ics.Client.Api.Mamut
{
    public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings>
    {
        /// <summary>
        /// Returns how many contacts were saved. Contacts saved before a failure stay saved, and
        /// their count is reported only in the wrapped exception.
        /// </summary>
        public int EnsureDebtors(ICollection<IDebtor> debtors)
        {
            // contact created counter
            int saved = 0;

            // Step marker reported on failure: 0 before connecting, 1 after connecting, and 2 to
            // 12 for the steps inside the loop.
            int pos = 0; // position ref track

            // The log watcher is created lazily and set back to null in the catch block, so the
            // next call after a failure starts a new one.
            if (_errorLog == null)
            {
                _errorLog = new LogWatcher(GetLogFilePath());
            }

            try
            {
                // Checked only when debtors is non-empty, so an empty collection returns 0 without
                // _existingDebtors being set.
                if (debtors.Any() && _existingDebtors == null)
                {
                    throw new Exception("_existingDebtors is not initialized");
                }

                var newDebtors = debtors.Where(d => !_existingDebtors.Exists(d.Number)).ToList();
                if (newDebtors.Any())
                {
                    // create company connection
                    var gba = CreateConnection();
                    pos = 1;

                    if (gba == null)
                    {
                        throw new Exception("gba is null");
                    }

                    // Create contact
                    foreach (var debtor in newDebtors)
                    {
                        pos = 2;
                        var custid = debtor.Number.ToInt32();
                        // Reaching this marker means the debtor number was converted; a conversion
                        // failure is reported at position 2.
                        pos = 3;

                        var contact = CreateInstance(MamutApi.Contact);
                        pos = 4;
                        contact.NewInit(gba);

                        // /Mamut/DataSetContact/DataSetContact/Zn_Contact_All
                        // Details: https://www.mamut.no/Support/Dokumentasjon/Dataset/?ID=Contactdataset
                        pos = 5;
                        pos = 6;
                        contact.CreateNewByCustid(custid);
                        contact.Contname = debtor.Name;
                        if (debtor.Address != null)
                        {
                            // Trim removes the newline when Address2 is empty or null, so "Main
                            // St" plus an empty second line gives "Main St".
                            contact.Street = (debtor.Address.Address1 + Environment.NewLine + debtor.Address.Address2).Trim();
                            contact.Zipcode = debtor.Address.ZipCode;
                            contact.City = debtor.Address.City;
                            // countryId (integer)
                            if (!string.IsNullOrEmpty(debtor.Address.CountryCode))
                            {
                                // The country code takes precedence, and the name lookup runs only
                                // when the code is empty. If the lookup finds nothing, Data56 is
                                // left unset.
                                var country = GetCountry(gba, debtor.Address.CountryCode);
                                if (country != null)
                                {
                                    contact.Data56 = country.Id;
                                }
                            }
                            else if (!string.IsNullOrEmpty(debtor.Address.Country))
                            {
                                var country = GetCountryByName(gba, debtor.Address.Country);
                                if (country != null)
                                {
                                    contact.Data56 = country.Id;
                                }
                            }
                        }

                        // Add orgnr
                        contact.Phone1 = debtor.CellPhone;
                        // Falls back to PrivatePhone only when Phone is null, not when it is an
                        // empty string.
                        contact.Phone2 = debtor.Phone ?? debtor.PrivatePhone;
                        contact.Email = debtor.Email;
                        contact.Orgid = !String.IsNullOrEmpty(debtor.OrganisationNumber) ? debtor.OrganisationNumber : debtor.PersonNumber;
                        contact.Vatno = debtor.OrganisationNumber;

                        // When both numbers are empty, Typecontact is left unset.
                        if (!String.IsNullOrEmpty(debtor.OrganisationNumber))
                        {
                            contact.Typecontact = (int)MamutContactType.Organization;
                        }
                        else if (!String.IsNullOrEmpty(debtor.PersonNumber))
                        {
                            contact.Typecontact = (int)MamutContactType.Individual;
                        }

                        // Set contact as client
                        contact.Cont = true;

                        pos = 10;
                        // A zero result from Verify or Save counts as failure, and markers 10 and
                        // 11 tell the two apart.
                        if (contact.Verify() == 0) throw new Exception("Contact verification failed");
                        pos = 11;
                        if (contact.Save() == 0) throw new Exception("Failed to create contact");

                        pos = 12;
                        // Incremented only after a successful Save.
                        saved++;
                    }
                    // close company connection
                    gba.Disconnect();
                }
                return saved;
            }
            catch (Exception ex)
            {
                // The log is read before the field is cleared. For example, a Save failure on the
                // third new debtor reports position 11 and 2 customers created.
                var log = _errorLog.GetLog();
                _errorLog = null;
                throw new Exception("Failed to ensure contacts at position " + pos + ", " + saved + " customers were created" + Environment.NewLine + log, ex);
            }
        }
    }
}
