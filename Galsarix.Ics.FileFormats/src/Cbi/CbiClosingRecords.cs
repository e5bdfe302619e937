namespace Galsarix.Ics.FileFormats.Cbi
{
    /// <summary>
    /// The closing balance record that follows the movements.
    /// </summary>
    public class FinalPayment : CbiFileRecord
    {
        public FinalPayment(string record) : base(record) { }
        public FinalPayment(string record, int lineNumber) : base(record, lineNumber) { }
        public FinalPayment(int length) : base(length) { }
    }

    /// <summary>
    /// The future liquid balances record that follows the closing balance.
    /// </summary>
    public class LiquidFutures : CbiFileRecord
    {
        public LiquidFutures(string record) : base(record) { }
        public LiquidFutures(string record, int lineNumber) : base(record, lineNumber) { }
        public LiquidFutures(int length) : base(length) { }
    }
}
