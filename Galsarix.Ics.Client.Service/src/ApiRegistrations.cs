using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Client.Api.InforM3;
using Galsarix.Ics.Client.Api.MonitorG5;
using Galsarix.Ics.Client.Api.VismaBusiness;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using Unity;

namespace Galsarix.Ics.Client.Service
{
    internal static class ApiRegistrations
    {
        /// <summary>
        /// Registers every Api connector under the interfaces it implements. MamutApi and VismaGlobalApi are not
        /// registered: their settings are no known types of the server, and the Sql connectors MamutSql and
        /// VismaGlobal create them with what their constructors need.
        /// </summary>
        internal static void Register(UnityContainer container)
        {
            container.RegisterType<IInvoiceRangeFetcher<ClientHttpCurlSettings>, ClientHttpCurlImplementation>();
            container.RegisterType<IInvoiceRangeFetcher<InforM3Settings>, InforM3Implementation>();
            container.RegisterType<IPaymentRangeFetcher<InforM3Settings>, InforM3Implementation>();
            container.RegisterType<IInvoiceRangeFetcher<MonitorG5Settings>, MonitorG5Implementation>();
            container.RegisterType<IInvoiceRangeFetcher<WebtempSettings>, WebtempImplementation>();
            container.RegisterType<IBookTransactions<VismaBusinessFileImportSettings>, VismaBusinessFileImportImplementation>();
        }
    }
}
