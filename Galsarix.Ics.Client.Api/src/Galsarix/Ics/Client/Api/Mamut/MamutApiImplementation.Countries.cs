/*
 * Finds a country by code, or by its local or English name, in the _countries list, which
 * EnsureCountries prepares first using the passed connection object. Failed lookups are rewrapped
 * with the searched value. One overload opens and closes its own connection; CreateInstance builds
 * a COM object from a program id.
 */
using System;
using System.Linq;

using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

using Microsoft.Win32;

namespace Galsarix.Ics.Client.Api.Mamut
{
  public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings>
  {
    public MamutCountry GetCountry(dynamic gba, string countryCode)
    {
      if (string.IsNullOrEmpty(countryCode))
        throw new ArgumentNullException("countryCode");

      EnsureCountries(gba);

      try
      {
        // Single throws when no country or more than one country matches, so a duplicated code
        // fails like a missing one.
        return _countries.Single(c => c.Code.EqualText(countryCode));
      }
      catch (Exception e)
      {
        throw new Exception("Failed to find country with code " + countryCode, e);
      }
    }

    public MamutCountry GetCountryByName(dynamic gba, string name)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      EnsureCountries(gba);

      try
      {
        // A name may match either the local or the English name, and a name matching two countries
        // counts as a failure.
        return _countries.Single(c => c.LocalName.EqualText(name) || c.EnglishName.EqualText(name));
      }
      catch (Exception e)
      {
        throw new Exception("Failed to find country with name " + name, e);
      }
    }

    public MamutCountry GetCountry(string countryCode)
    {
      // This connection is used for just one lookup and is disconnected before returning.
      dynamic gba = CreateConnection();

      dynamic activeCountry = GetCountry(gba, countryCode);

      gba.Disconnect();

      return (MamutCountry)activeCountry;
    }

    private static dynamic CreateInstance (string programId)
    {
      try
      {
        if (string.IsNullOrEmpty(programId))
          throw new ArgumentNullException("programId");

        // Passing true makes GetTypeFromProgID throw for an unregistered id, and the catch below
        // wraps that error with the id.
        dynamic gba = Activator.CreateInstance(Type.GetTypeFromProgID(programId, true));

        if (gba == null)
          throw new Exception("Created instance was null");

        return gba;
      }
      catch (Exception e)
      {
        throw new Exception("Failed to create instance of " + programId, e);
      }
    }
  }
}
