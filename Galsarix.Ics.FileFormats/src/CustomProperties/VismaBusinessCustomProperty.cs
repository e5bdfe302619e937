using System;

namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class VismaBusinessCustomProperty
{
    /// <summary>
    /// Keys R1 to R6 are numbered slots with no further structure.
    /// </summary>
    public const string R1 = "VismaBusiness" + "." + "R1";
    public const string R2 = "VismaBusiness" + "." + "R2";
    public const string R3 = "VismaBusiness" + "." + "R3";
    public const string R4 = "VismaBusiness" + "." + "R4";
    public const string R5 = "VismaBusiness" + "." + "R5";
    public const string R6 = "VismaBusiness" + "." + "R6";

    /// <summary>
    /// Keys TrInf1 to TrInf3 are likewise numbered slots.
    /// </summary>
    public const string TrInf1 = "VismaBusiness" + "." + "TrInf1";
    public const string TrInf2 = "VismaBusiness" + "." + "TrInf2";
    public const string TrInf3 = "VismaBusiness" + "." + "TrInf3";

    /// <summary>
    /// Source database for Visma Business.
    /// </summary>
    public const string SourceDatabase = "VismaBusiness" + "." + "SourceDatabase";

    /// <summary>
    /// Actor-level keys.
    /// </summary>
    public static class Actor
    {
        /// <summary>
        /// A sub-key under CustPref.
        /// </summary>
        public const string NoReminders = "VismaBusiness.Actor.CustPref.NoReminders";

        /// <summary>
        /// Result: "VismaBusiness.Actor.CustPref".
        /// </summary>
        public const string CustomerPreferencesFlags = "VismaBusiness" + "." + nameof(Actor) + "." + "CustPref";

        [Obsolete($"Use {nameof(CustomerPreferencesFlags)} instead.")]
        public const string CustomerPreference = "VismaBusiness" + "." + nameof(Actor) + "." + nameof(CustomerPreference);
        /// <summary>
        /// Result: "VismaBusiness.Actor.IntAd2".
        /// </summary>
        public const string IntAd2 = "VismaBusiness" + "." + nameof(Actor) + "." + "IntAd2";
    }

    /// <summary>
    /// Keys use the "CustTr" part.
    /// </summary>
    public static class CustomerTransaction
    {
        /// <summary>
        /// Used to add remarks to the user prompt when handling a payment.
        /// </summary>
        public const string ExcRem = "VismaBusiness" + "." + "CustTr" + "." + "ExcRem";

        /// <summary>
        /// Special case where external references such as Bank account no, swift etc. are passed to VismaBUsiness and populated for the Transaction created by the Import via XML. External reference
        /// </summary>
        public const string AgRef = "VismaBusiness" + "." + "CustTr" + "." + "AgRef";
    }

    /// <summary>
    /// Keys use the "Ord" part.
    /// </summary>
    public static class Order
    {
        /// <summary>
        /// Whether the line unit price is gross.
        /// </summary>
        public const string IsGrossAmountOrder = "VismaBusiness" + "." + "Ord" + "." + nameof(IsGrossAmountOrder);

        /// <summary>
        /// Ord.STARTDATUM
        /// </summary>
        public const string StartDate = "VismaBusiness" + "." + "Ord" + "." + "StartDate";

        /// <summary>
        /// Ord.SISTADATUM
        /// </summary>
        public const string EndDate = "VismaBusiness" + "." + "Ord" + "." + "EndDate";

        /// <summary>
        /// Factoring number on the order.
        /// </summary>
        public const string FactoringNo = "VismaBusiness" + "." + "Ord" + "." + "FactoringNo";
    }
    /// <summary>
    /// Order document keys.
    /// </summary>
    public static class OrderDocument
    {
        /// <summary>
        /// a freetext description field for the order
        /// </summary>
        public const string Inf1 = "VismaBusiness" + "." + "OrdDoc" + "." + "Inf";
        /// <summary>
        /// Kundreferens
        /// include "" at the end of string (only) if you only want it on the first order that is considered as a batch. It overwrites if it’s supposed to show up on more than one order.
        /// </summary>
        public const string Inf2 = "VismaBusiness" + "." + "OrdDoc" + "." + "Inf2";
        /// <summary>
        /// Inf3 to Inf6 follow the numbered pattern, while Inf1 is stored as "Inf" with no digit.
        /// </summary>
        public const string Inf3 = "VismaBusiness" + "." + "OrdDoc" + "." + "Inf3";
        public const string Inf4 = "VismaBusiness" + "." + "OrdDoc" + "." + "Inf4";
        public const string Inf5 = "VismaBusiness" + "." + "OrdDoc" + "." + "Inf5";
        public const string Inf6 = "VismaBusiness" + "." + "OrdDoc" + "." + "Inf6";
    }

    /// <summary>
    /// Order line keys.
    /// </summary>
    public static class OrderLine
    {
        /// <summary>
        /// If OwnFinancialCostAccountDistEnable (file setting) and (ProductCategory|RowGroup).Flags & 4
        /// </summary>
        public const string FinN = "VismaBusiness" + "." + "OrdLn" + "." + "FinN";
    }
}
