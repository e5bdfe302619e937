/*
 * Contract, typed by a settings class, for delivering vouchers and returning a BookPaymentsResult
 * that describes the outcome.
 */
namespace Galsarix.Ics.Client.Core
{
  using System.Collections.Generic;

  using Galsarix.Ics.FileFormats;
  using Galsarix.Ics.ServiceContracts;

public interface IDeliverVouchers<TSystemSettings>
    where TSystemSettings : SystemSettings
  {
    BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers);
  }
}
