using System;
using System.Configuration;
using System.IO;
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Unity;
using Unity.Lifetime;

namespace Galsarix.Ics.Client.Service
{
    internal static class SqlRegistrations
    {
        /// <summary>
        /// Registers every Sql connector for its settings type, and the currency rates that some of
        /// them and their extenders take. Their other constructor arguments are concrete classes
        /// (AddressExtractor, LanguageCodes, PaymentLedgerTransactionsGenerator) or registered by
        /// IcsService (ICommandProcessor, IErrorHandling); extenders are concrete and need no
        /// registration. MaritechSettings and VismaScenarioSettings have no connector that builds.
        /// </summary>
        internal static void Register(UnityContainer container)
        {
            // The rates file is named by the appSetting CurrencyRatesFile, else CurrencyRates.txt
            // beside the program.
            var ratesFile = ConfigurationManager.AppSettings["CurrencyRatesFile"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CurrencyRates.txt");
            container.RegisterFactory<ICurrencyRateProvider>(c => new FileCurrencyRateProvider(ratesFile), new ContainerControlledLifetimeManager());

            container.RegisterSqlImpl<Admin123Settings, Admin123Implementation>();
            container.RegisterSqlImpl<Admin123OleDbSettings, Admin123OleDbImplementation>();
            container.RegisterSqlImpl<AgroSettings, AgroImplementation>();
            container.RegisterSqlImpl<AjourOfficeSettings, AjourOfficeImplementation>();
            container.RegisterSqlImpl<AlfacSettings, AlfacImplementation>();
            container.RegisterSqlImpl<AposSettings, AposImplementation>();
            container.RegisterSqlImpl<AssistentFakturaSettings, AssistentFakturaImplementation>();
            container.RegisterSqlImpl<Bas2000Settings, Bas2000Implementation>();
            container.RegisterSqlImpl<BestValueHipSettings, BestValueHipImplementation>();
            container.RegisterSqlImpl<BlAdministrationSettings, BlAdministrationImplementation>();
            container.RegisterSqlImpl<BravoSettings, BravoImplementation>();
            container.RegisterSqlImpl<CalmeTroSettings, CalmeTroImplementation>();
            container.RegisterSqlImpl<DaTaxSettings, DaTaxImplementation>();
            container.RegisterSqlImpl<DaTaxFaktura2000Settings, DaTaxFaktura2000Implementation>();
            container.RegisterSqlImpl<DiOfficeSettings, DiOfficeImplementation>();
            container.RegisterSqlImpl<DracarSettings, DracarImplementation>();
            container.RegisterSqlImpl<DuettSettings, DuettImplementation>();
            container.RegisterSqlImpl<DynamicsAxSqlSettings, DynamicsAxSqlImplementation>();
            container.RegisterSqlImpl<DynamicsNavNativeSettings, DynamicsNavNativeImplementation>();
            container.RegisterSqlImpl<DynamicsNavSqlSettings, DynamicsNavSqlImplementation>();
            container.RegisterSqlImpl<EasyJobSettings, EasyJobImplementation>();
            container.RegisterSqlImpl<EasynetbookingSettings, EasynetbookingImplementation>();
            container.RegisterSqlImpl<EcsRetailSettings, EcsRetailImplementation>();
            container.RegisterSqlImpl<ElseSettings, ElseImplementation>();
            container.RegisterSqlImpl<ExtensorSettings, ExtensorImplementation>();
            container.RegisterSqlImpl<FutureSettings, FutureImplementation>();
            container.RegisterSqlImpl<GalsarixFaktura4Settings, GalsarixFaktura4Implementation>();
            container.RegisterSqlImpl<GalsarixFaktura5Settings, GalsarixFaktura5Implementation>();
            container.RegisterSqlImpl<HandymanSettings, HandymanImplementation>();
            container.RegisterSqlImpl<IToolsCrmSettings, IToolsCrmImplementation>();
            container.RegisterSqlImpl<IfsSettings, IfsImplementation>();
            container.RegisterSqlImpl<InfoEasySettings, InfoEasyImplementation>();
            container.RegisterSqlImpl<InfoFlexSqlSettings, InfoFlexImplementation>();
            container.RegisterSqlImpl<InsoftSettings, InsoftImplementation>();
            container.RegisterSqlImpl<IsPremiumSettings, IsPremiumImplementation>();
            container.RegisterSqlImpl<JobOfficeSettings, JobOfficeImplementation>();
            container.RegisterSqlImpl<MamutSqlSettings, MamutSqlImplementation>();
            container.RegisterSqlImpl<MidasSettings, MidasImplementation>();
            container.RegisterSqlImpl<MultiCaseSettings, MultiCaseImplementation>();
            container.RegisterSqlImpl<NextsysFlexiSettings, NextsysFlexiImplementation>();
            container.RegisterSqlImpl<NorrwinSettings, NorrwinImplementation>();
            container.RegisterSqlImpl<NtfTakstnokkelenSettings, NtfTakstnokkelenImplementation>();
            container.RegisterSqlImpl<PcKasseSettings, PcKasseImplementation>();
            container.RegisterSqlImpl<PdsSettings, PdsImplementation>();
            container.RegisterSqlImpl<PowerOfficeSettings, PowerOfficeImplementation>();
            container.RegisterSqlImpl<PredatorSettings, PredatorSqlImplementation>();
            container.RegisterSqlImpl<ProfvetSettings, SanimalisImplementation>();
            container.RegisterSqlImpl<ProtagoSettings, ProtagoImplementation>();
            container.RegisterSqlImpl<SapBusinessOneSettings, SapBusinessOneImplementation>();
            container.RegisterSqlImpl<SapSettings, SapImplementation>();
            container.RegisterSqlImpl<SyteVoSettings, SyteVoImplementation>();
            container.RegisterSqlImpl<TimpexSettings, TimpexImplementation>();
            container.RegisterSqlImpl<TouchSoftSettings, TouchSoftImplementation>();
            container.RegisterSqlImpl<UniMicroSettings, UniMicroImplementation>();
            container.RegisterSqlImpl<UniTransSettings, UniTransImplementation>();
            container.RegisterSqlImpl<VismaBusinessSettings, VismaBusinessImplementation>();
            container.RegisterSqlImpl<VismaEnterpriseSettings, VismaEnterpriseImplementation>();
            container.RegisterSqlImpl<VismaGlobalSettings, VismaGlobalImplementation>();
            container.RegisterSqlImpl<VismaSuperSettings, VismaSuperImplementation>();
            container.RegisterSqlImpl<WinHyraSettings, WinHyraImplementation>();
            container.RegisterSqlImpl<WinassistSettings, WinassistImplementation>();
            container.RegisterSqlImpl<WinvaskSettings, WinvaskImplementation>();
            container.RegisterSqlImpl<ZiriusSettings, ZiriusImplementation>();
        }
    }
}
