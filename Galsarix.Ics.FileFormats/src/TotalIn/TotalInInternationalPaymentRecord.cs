/*
 * Wraps an international payment record, exposing the costs charged by other banks and the amount
 * from the sending bank, each with a three-column currency code, plus an exchange rate.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    /// <summary>
    /// International payment record, code "70".
    /// </summary>
    public class TotalInInternationalPaymentRecord : TotalInRecord
    {
        public TotalInInternationalPaymentRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "70")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInInternationalPaymentRecord()
        {
            TransactionCode = "70";
        }

        /// <summary>
        /// The amounts pass 2 as the last argument and the exchange rate passes 4, and each getter
        /// and setter pair uses the same value, so every field is read and written with the same
        /// setting.
        /// </summary>
        public decimal CostsOtherBanks { get => GetAmount(3, 17, 2); set => SetAmount(3, 17, value, 2); }
        /// <summary>
        /// This reads columns 18 to 20, directly after the CostsOtherBanks amount in columns 3 to
        /// 17.
        /// </summary>
        public string CostsOtherBanksCurrency { get => GetField(18, 20); set => SetField(18, 20, value); }
        public decimal AmountFromSendingBank { get => GetAmount(39, 53, 2); set => SetAmount(39, 53, value, 2); }
        public string AmountFromSendingBankCurrency { get => GetField(54, 56); set => SetField(54, 56, value); }
        public decimal NordeaExchangeRate { get => GetAmount(57, 68, 4); set => SetAmount(57, 68, value, 4); }
    }
}
