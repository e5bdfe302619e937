/*
 * Defines Xledger keys as "Xledger." joined with names. These include XGL variants for code, id
 * and key, and five numbered GL object groups, each with a name, value and value code key.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class XledgerCustomProperty
{
    public const string TaxRule = "Xledger" + "." + nameof(TaxRule);

    public const string MatchId = "Xledger" + "." + nameof(MatchId);

    public const string Subledger = "Xledger" + "." + nameof(Subledger);
    public const string SubledgerKey = "Xledger" + "." + nameof(SubledgerKey);

    public const string AccountLedger = "Xledger" + "." + nameof(AccountLedger);

    public const string ExternalSystemOrderNumber = "Xledger" + "." + nameof(ExternalSystemOrderNumber);

    public const string Owner = "Xledger" + "." + nameof(Owner);
    public const string OwnerCode = "Xledger" + "." + nameof(OwnerCode);
    public const string CollectionId = "Xledger" + "." + nameof(CollectionId);
    public const string CollectionKey = "Xledger" + "." + nameof(CollectionKey);
    public const string CollectionCode = "Xledger" + "." + nameof(CollectionCode);
    /// <summary>
    /// The text begins "XLedger.Project." with an upper-case L, unlike the "Xledger." used
    /// elsewhere in this class, so a case-sensitive match on "Xledger." does not include it.
    /// </summary>
    public const string ProjectManagerName = $"XLedger.Project.ProjectManager";

    /// <summary>
    /// Xgl is the bare "Xledger.XGL" key; the three below extend it with ".Code", ".Id" and ".Key".
    /// </summary>
    public const string Xgl = "Xledger" + "." + "XGL";
    public const string XglCode = "Xledger" + "." + "XGL" + "." + "Code";
    public const string XglId = "Xledger" + "." + "XGL" + "." + "Id";
    public const string XglKey = "Xledger" + "." + "XGL" + "." + "Key";

    /// <summary>
    /// Each group N, for N from 1 to 5, yields GLObjectNName, GLObjectNValue and
    /// GLObjectNValueCode; for example, group 3 gives "Xledger.GLObject3ValueCode".
    /// </summary>
    public const string GLObject1Name = "Xledger" + "." + "GLObject1Name";
    public const string GLObject1Value = "Xledger" + "." + "GLObject1Value";
    public const string GLObject1ValueCode = "Xledger" + "." + "GLObject1ValueCode";
    public const string GLObject2Name = "Xledger" + "." + "GLObject2Name";
    public const string GLObject2Value = "Xledger" + "." + "GLObject2Value";
    public const string GLObject2ValueCode = "Xledger" + "." + "GLObject2ValueCode";
    public const string GLObject3Name = "Xledger" + "." + "GLObject3Name";
    public const string GLObject3Value = "Xledger" + "." + "GLObject3Value";
    public const string GLObject3ValueCode = "Xledger" + "." + "GLObject3ValueCode";
    public const string GLObject4Name = "Xledger" + "." + "GLObject4Name";
    public const string GLObject4Value = "Xledger" + "." + "GLObject4Value";
    public const string GLObject4ValueCode = "Xledger" + "." + "GLObject4ValueCode";
    public const string GLObject5Name = "Xledger" + "." + "GLObject5Name";
    public const string GLObject5Value = "Xledger" + "." + "GLObject5Value";
    public const string GLObject5ValueCode = "Xledger" + "." + "GLObject5ValueCode";
}
