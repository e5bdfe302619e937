// Every settings type of the server's that names a Sql connector resolves, through the service's own container and
// ImplementationResolver as the commands call it, to its connector with the extenders made for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Service;
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.ServiceContracts;
using Unity;
using Unity.Resolution;
using Xunit;
using Range = Galsarix.Ics.ServiceContracts.Range;

public class SqlRegistrationTests
{
    // The service started on a client with no server to reach: its keep-alive only logs that it fails.
    static readonly Lazy<IUnityContainer> Container = new Lazy<IUnityContainer>(() =>
    {
        var service = new IcsService();
        service.Start(new Client(new Configuration(), () => throw new InvalidOperationException("no server in this test")));
        return service.Container;
    });

    // The extenders made for each connector, by the type names that the settings carry.
    static readonly Dictionary<Type, string> Extenders = new Dictionary<Type, string>
    {
        [typeof(DaTaxSettings)] = "DaTaxDebtorInfoExtender",
        [typeof(DaTaxFaktura2000Settings)] = "DaTaxFaktura2000DebtorInfoExtender",
        [typeof(DynamicsAxSqlSettings)] = "MelnoTroDynamicsAxExtender DynamicsAxSql2012UsePurchaseOrderAsProjectNumberExtender",
        [typeof(DynamicsNavSqlSettings)] = "EGNexstepKidConversionExtender Incadea2NorwegianExtender PelretiaExtender ZenviLixExtender ZalraVioExtender",
        [typeof(InfoEasySettings)] = "MekoEasySqlExtender ObriZoInfoEasyExtender",
        [typeof(MultiCaseSettings)] = "LandatraMulticaseExtender",
        [typeof(SapSettings)] = "RalviliaSapExtender",
        [typeof(SapBusinessOneSettings)] = "SapBusinessOneFilterEmailAddressesExtender",
        [typeof(UniMicroSettings)] = "TrailerOgMaskinserviceExtender",
        [typeof(VismaBusinessSettings)] = "VismaBusinessFetchOrdersExtender DralarelVismaBusinessFetchOrdersExtender VismaBusinessFetchArticlesExtender VismaBusinessFetchArticleStructureExtender TeltetorExtender MinozaExtender DravodorExtender",
    };

    // Maritech and VismaScenario have no connector that builds (README).
    public static IEnumerable<object[]> SqlSettingsTypes() => typeof(SystemSettings).GetCustomAttributes<KnownTypeAttribute>()
        .Select(k => k.Type)
        .Where(t => typeof(SqlSettings).IsAssignableFrom(t) && t != typeof(MaritechSettings) && t != typeof(VismaScenarioSettings))
        .Select(t => new object[] { t });

    [Theory]
    [MemberData(nameof(SqlSettingsTypes))]
    public void ResolvesTheConnectorWithItsExtenders(Type settingsType)
    {
        var extenders = ("AlwaysFetchInvoiceLinesExtender " + (Extenders.TryGetValue(settingsType, out var own) ? own : "")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var settings = (SystemSettings)Activator.CreateInstance(settingsType);
        settings.Extenders = extenders.Select(e => "Galsarix.Ics.Client.Sql." + e + ", Galsarix.Ics.Client.Sql").ToArray();
        if (settings is DynamicsNavSqlSettings nav) nav.UseTransactions = true; // PelretiaExtender takes no other

        var fetcher = ImplementationResolver.GetImplementation(settings, typeof(IInvoiceRangeFetcher<>), Container.Value, out _, new DependencyOverride<List<Range>>(new List<Range>()));

        var connectorBase = fetcher.GetType();
        while (!connectorBase.IsGenericType || connectorBase.GetGenericTypeDefinition() != typeof(SqlImplementationBase<>)) connectorBase = connectorBase.BaseType;
        Assert.Equal(settingsType, connectorBase.GetGenericArguments()[0]);
        Assert.Same(settings, connectorBase.GetProperty("Settings").GetValue(fetcher));
        Assert.Equal(extenders, ((IExtendable)fetcher).Extenders.Select(e => e.GetType().Name));
        foreach (var other in new[] { typeof(IPaymentRangeFetcher<>), typeof(IDebtorRangeFetcher<>), typeof(IExecuteSqlCommands<>), typeof(IBookTransactions<>), typeof(IDeliverVouchers<>) })
        {
            Assert.IsType(fetcher.GetType(), ImplementationResolver.GetImplementation(settings, other, Container.Value, out _));
        }
    }
}
