/*
 * Maps one implementation type onto all six settings-specific data interfaces in a Unity
 * container, so resolving any of them for a given TSettings yields TImpl.
 */
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using Unity;

namespace Galsarix.Ics.Client.Service
{
    internal static class RegisterExtensions
    {
        internal static void RegisterSqlImpl<TSettings, TImpl>(this UnityContainer container) where TSettings : SystemSettings
            where TImpl :
                IInvoiceRangeFetcher<TSettings>,
                IExecuteSqlCommands<TSettings>,
                IPaymentRangeFetcher<TSettings>,
                IBookTransactions<TSettings>,
                IDeliverVouchers<TSettings>,
                IDebtorRangeFetcher<TSettings>
        {
            // Unity's default transient lifetime applies, so each interface resolved gets its own
            // new TImpl instance rather than a shared one.
            container.RegisterType<IInvoiceRangeFetcher<TSettings>, TImpl>();
            container.RegisterType<IPaymentRangeFetcher<TSettings>, TImpl>();
            container.RegisterType<IExecuteSqlCommands<TSettings>, TImpl>();
            container.RegisterType<IBookTransactions<TSettings>, TImpl>();
            container.RegisterType<IDeliverVouchers<TSettings>, TImpl>();
            container.RegisterType<IDebtorRangeFetcher<TSettings>, TImpl>();
        }
    }
}
