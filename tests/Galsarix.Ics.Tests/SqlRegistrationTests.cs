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

    static readonly Dictionary<Type, Type[]> Extenders = new Dictionary<Type, Type[]>
    {
        [typeof(DaTaxSettings)] = new[] { typeof(DaTaxDebtorInfoExtender) },
        [typeof(DaTaxFaktura2000Settings)] = new[] { typeof(DaTaxFaktura2000DebtorInfoExtender) },
        [typeof(DynamicsAxSqlSettings)] = new[] { typeof(MelnoTroDynamicsAxExtender), typeof(DynamicsAxSql2012UsePurchaseOrderAsProjectNumberExtender) },
        [typeof(DynamicsNavSqlSettings)] = new[] { typeof(EGNexstepKidConversionExtender), typeof(Incadea2NorwegianExtender), typeof(PelretiaExtender), typeof(ZenviLixExtender), typeof(ZalraVioExtender) },
        [typeof(InfoEasySettings)] = new[] { typeof(MekoEasySqlExtender), typeof(ObriZoInfoEasyExtender) },
        [typeof(MultiCaseSettings)] = new[] { typeof(LandatraMulticaseExtender) },
        [typeof(SapSettings)] = new[] { typeof(RalviliaSapExtender) },
        [typeof(SapBusinessOneSettings)] = new[] { typeof(SapBusinessOneFilterEmailAddressesExtender) },
        [typeof(UniMicroSettings)] = new[] { typeof(TrailerOgMaskinserviceExtender) },
        [typeof(VismaBusinessSettings)] = new[] { typeof(VismaBusinessFetchOrdersExtender), typeof(DralarelVismaBusinessFetchOrdersExtender), typeof(VismaBusinessFetchArticlesExtender), typeof(VismaBusinessFetchArticleStructureExtender), typeof(TeltetorExtender), typeof(MinozaExtender), typeof(DravodorExtender) },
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
        var extenders = new[] { typeof(AlwaysFetchInvoiceLinesExtender) }.Concat(Extenders.TryGetValue(settingsType, out var own) ? own : new Type[0]).ToArray();
        var settings = (SystemSettings)Activator.CreateInstance(settingsType);
        settings.Extenders = extenders.Select(t => t.FullName + ", " + t.Assembly.GetName().Name).ToArray();
        if (settings is DynamicsNavSqlSettings nav) nav.UseTransactions = true; // PelretiaExtender takes no other

        var fetcher = ImplementationResolver.GetImplementation(settings, typeof(IInvoiceRangeFetcher<>), Container.Value, out _, new DependencyOverride<List<Range>>(new List<Range>()));

        var connectorBase = fetcher.GetType();
        while (!connectorBase.IsGenericType || connectorBase.GetGenericTypeDefinition() != typeof(SqlImplementationBase<>)) connectorBase = connectorBase.BaseType;
        Assert.Equal(settingsType, connectorBase.GetGenericArguments()[0]);
        Assert.Same(settings, connectorBase.GetProperty("Settings").GetValue(fetcher));
        Assert.Equal(extenders, ((IExtendable)fetcher).Extenders.Select(e => e.GetType()));
        foreach (var other in new[] { typeof(IPaymentRangeFetcher<>), typeof(IDebtorRangeFetcher<>), typeof(IExecuteSqlCommands<>), typeof(IBookTransactions<>), typeof(IDeliverVouchers<>) })
        {
            Assert.IsType(fetcher.GetType(), ImplementationResolver.GetImplementation(settings, other, Container.Value, out _));
        }
    }
}
