using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions {
    /// <summary>
    /// Register code for external accounting systems using DiExternalTransactions.
    /// </summary>
    public enum DiRegisterCode {

        /// <summary>
        /// Unknown code
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Kontoregister; hovedbok og reskontro
        /// </summary>
        KontoregisterHovedbokOgReskontro = 10,

        /// <summary>
        /// Kontoregister; bevegelse eller omsetning i år
        /// </summary>
        KontoregisterBevegelseEllerOmsetningIÅr = 11,

        /// <summary>
        /// Kontoregister; begevelse eller omsetning iFjor
        /// </summary>
        KontoregisterBegevelseEllerOmsetningIFjor = 12,

        /// <summary>
        /// Kontoregister; bevegelse eller omsetning i forfjor
        /// </summary>
        KontoregisterBevegelseEllerOmsetningIForfjor = 13,

        /// <summary>
        /// Kontoregister; budsjett tall i år
        /// </summary>
        KontoRegisterBudsjettTallIÅr = 14,

        /// <summary>
        /// Kontoregister; budsjett tall i fjor
        /// </summary>
        KontoregisterBudsjettTallIFjor = 15,

        /// <summary>
        /// Kontoregister; budsjett tall neste år
        /// </summary>
        KontoregisterBudsjettTallNesteÅr = 16,

        /// <summary>
        /// Vareregister; faste vareopplysninger
        /// </summary>
        VareregisterFasteVareopplysninger = 20,

        /// <summary>
        /// Vareregister; pris eller lager opplysninger
        /// </summary>
        VareregisterPrisEllerLageropplysninger = 21,

        /// <summary>
        /// Ordreregister: nye ordre
        /// </summary>
        OrdreregisterNyeOrdre = 22,

        /// <summary>
        /// Personregister; opprettelse eller endring av faste personopplysninger
        /// </summary>
        /// <remarks>
        /// Lønn only
        /// </remarks>
        PersonregisterOpprettingEllerEndringAvFastePersonopplysninger = 30,

        /// <summary>
        /// Personregister; justering av faste lønnsdata
        /// </summary>
        /// <remarks>
        /// Lønn only
        /// </remarks>
        PersonRegisterJusteringAvFasteLønnsdata = 31,

        /// <summary>
        /// Variabelregister; variable lønnsopplysninger
        /// </summary>
        /// <remarks>
        /// Lønn only
        /// </remarks>
        VariabelRegisterVariableLønnsopplysninger = 32,

        /// <summary>
        /// Transaksjonsregister; bilagsføringer
        /// </summary>
        TransaksjonsregisterBilagsføringer = 99
    }
}
