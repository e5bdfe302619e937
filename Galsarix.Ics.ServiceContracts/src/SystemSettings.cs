/*
 * Abstract serializable base for the settings of individual systems, holding extenders, a row
 * limit, a culture name and an agency name that every subclass shares. Its KnownType list tells
 * DataContractSerializer which concrete subclasses may appear wherever a SystemSettings is
 * expected. This lets a single contract member carry any of them.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	// A subclass missing from this list cannot be serialized or deserialized through a member
	// typed SystemSettings, so each new settings class needs an entry here. Classes that derive
	// through an intermediate type are listed directly as well, such as the SqlSettings subclasses
	// SapSettings and TimpexSettings.
	[DataContract]
	[KnownType(typeof(PcKasseSettings))]
	[KnownType(typeof(VismaBusinessSettings))]
	[KnownType(typeof(VismaBusinessFileImportSettings))]
	[KnownType(typeof(VismaGlobalSettings))]
	[KnownType(typeof(MamutSqlSettings))]
	[KnownType(typeof(AgroSettings))]
	[KnownType(typeof(DynamicsNavSqlSettings))]
	[KnownType(typeof(DynamicsNavNativeSettings))]
	[KnownType(typeof(MidasSettings))]
	[KnownType(typeof(CalmeTroSettings))]
	[KnownType(typeof(ElseSettings))]
	[KnownType(typeof(DynamicsAxSqlSettings))]
	[KnownType(typeof(FutureSettings))]
	[KnownType(typeof(IToolsCrmSettings))]
	[KnownType(typeof(DiOfficeSettings))]
	[KnownType(typeof(MultiCaseSettings))]
	[KnownType(typeof(EcsRetailSettings))]
	[KnownType(typeof(JobOfficeSettings))]
	[KnownType(typeof(NtfTakstnokkelenSettings))]
	[KnownType(typeof(BravoSettings))]
	[KnownType(typeof(UniMicroSettings))]
	[KnownType(typeof(GenericFileSettings))]
	[KnownType(typeof(GenericExecutionSettings))]
	[KnownType(typeof(SapBusinessOneSettings))]
	[KnownType(typeof(PowerOfficeSettings))]
	[KnownType(typeof(ZiriusSettings))]
	[KnownType(typeof(EasynetbookingSettings))]
	[KnownType(typeof(HandymanSettings))]
	[KnownType(typeof(Admin123Settings))]
	[KnownType(typeof(Admin123OleDbSettings))]
    [KnownType(typeof(DaTaxSettings))]
    [KnownType(typeof(DaTaxFaktura2000Settings))]
    [KnownType(typeof(DuettSettings))]
	[KnownType(typeof(TimpexSettings))]
	[KnownType(typeof(AssistentFakturaSettings))]
	[KnownType(typeof(UniTransSettings))]
	[KnownType(typeof(GenericPop3Settings))]
	[KnownType(typeof(GenericFtpSettings))]
	[KnownType(typeof(GenericSftpSettings))]
	[KnownType(typeof(PdsSettings))]
	[KnownType(typeof(GalsarixFaktura4Settings))]
	[KnownType(typeof(GalsarixFaktura5Settings))]
	[KnownType(typeof(NorrwinSettings))]
	[KnownType(typeof(WinvaskSettings))]
	[KnownType(typeof(WebtempSettings))]
	[KnownType(typeof(AjourOfficeSettings))]
	[KnownType(typeof(MaritechSettings))]
	[KnownType(typeof(ProtagoSettings))]
	[KnownType(typeof(ProfvetSettings))]
	[KnownType(typeof(VismaScenarioSettings))]
	[KnownType(typeof(SapSettings))]
	[KnownType(typeof(DracarSettings))]
	[KnownType(typeof(IsPremiumSettings))]
	[KnownType(typeof(ExtensorSettings))]
	[KnownType(typeof(EasyJobSettings))]
	[KnownType(typeof(NextsysFlexiSettings))]
	[KnownType(typeof(InfoEasySettings))]
	[KnownType(typeof(BestValueHipSettings))]
	[KnownType(typeof(TouchSoftSettings))]
	[KnownType(typeof(VismaSuperSettings))]
	[KnownType(typeof(AposSettings))]
	[KnownType(typeof(InforM3Settings))]
	[KnownType(typeof(WinHyraSettings))]
	[KnownType(typeof(WinassistSettings))]
	[KnownType(typeof(Bas2000Settings))]
	[KnownType(typeof(InsoftSettings))]
	[KnownType(typeof(IfsSettings))]
	[KnownType(typeof(PredatorSettings))]
	[KnownType(typeof(BlAdministrationSettings))]
	[KnownType(typeof(InfoFlexSqlSettings))]
	[KnownType(typeof(VismaEnterpriseSettings))]
	[KnownType(typeof(AlfacSettings))]
	[KnownType(typeof(SyteVoSettings))]
	[KnownType(typeof(ClientHttpCurlSettings))]
	[KnownType(typeof(MonitorG5Settings))]
	public abstract class SystemSettings
	{
		// May be null, and the entries are plain strings that nothing here resolves.
		[DataMember]
		public string[]? Extenders { get; set; }

		// Nullable so that an unset limit stays distinct from zero.
		[DataMember]
		public int? MaximumRows { get; set; }

		// Held as a culture name string, which nothing here parses or checks.
		[DataMember]
		public string? CultureName { get; set; }

		[DataMember]
		public string? AgencyName { get; set; }
	}
}
