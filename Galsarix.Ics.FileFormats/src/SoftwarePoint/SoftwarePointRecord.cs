namespace Galsarix.Ics.FileFormats.SoftwarePoint
{
    using System;

    using Galsarix.Ics.Library;

    using JetBrains.Annotations;

    /// <inheritdoc />
    public abstract class SoftwarePointRecord : RecordBase
    {
        /// <inheritdoc />
        protected SoftwarePointRecord(string record) : base(record)
        {
        }

        /// <summary>
        /// Gets a date value.
        /// </summary>
        /// <param name="startPosition"></param>
        /// <returns></returns>
        [PublicAPI]
        protected DateTime GetDate(int startPosition)
        {
            // A 6-character yyMMdd date starting at startPosition, for example positions 17-22. A
            // value that does not parse throws instead of returning null.
            return this.GetField(startPosition, startPosition + 5).ParseDateExact("yyMMdd");
        }
    }

    /// <summary>
    /// Identification record for transaction groups.
    /// </summary>
    public class SoftwarePointTransactionRecord1 : SoftwarePointTransactionRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointTransactionRecord1"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointTransactionRecord1(Line line) : base(line.Text)
        {
        }
    }

    /// <summary>
    /// Parsing CSV lines from SoftwarePoint
    /// </summary>
    public abstract class SoftwarePointTransactionRecord : SoftwarePointRecord
    {
        /// <inheritdoc />
        protected SoftwarePointTransactionRecord(string record) : base(record)
        {
        }
    }

    /// <summary>
    /// Header record
    /// </summary>
    /// <remarks>
    /// Current value: 062
    ///
    /// <para>
    /// Explanations: Defines the beginning of a transaction.
    /// Generally means the beginning of an invoice or credit note,
    /// but a merchant may instead choose to send a summary of several transactions,
    /// as long as they keep the record structure.
    /// The merchant should use the field <see cref="VoucherNumber"/> to specify the transaction number.
    /// </para>
    /// </remarks>
    public class SoftwarePointTransactionRecord2 : SoftwarePointTransactionRecord
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointTransactionRecord2"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointTransactionRecord2(Line line) : base(line.Text)
        {
        }

        /// <summary>
        /// Gets VoucherNumber
        /// </summary>
        public string VoucherNumber => this.GetField(11, 16);

        /// <summary>
        /// Gets invoice Date
        /// </summary>
        public DateTime Date => this.GetDate(17);

        /// <summary>
        /// Gets DueDate
        /// </summary>
        public DateTime DueDate => this.GetDate(23);
    }

    /// <summary>
    /// Invoice line
    /// </summary>
    public class SoftwarePointTransactionRecord3 : SoftwarePointTransactionRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointTransactionRecord3"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointTransactionRecord3(Line line) : base(line.Text)
        {
        }

        /// <summary>
        /// Gets amount.
        /// </summary>
        public decimal Amount => this.GetField(30,40).ToDecimal()/100m;

        /// <summary>
        /// Gets account number.
        /// </summary>
        /// <remarks>Unknown, but can be empty</remarks>
        public string? ContraAccountNumber => this.GetField(26, 29);

        /// <summary>
        /// Gets DebtorNumber
        /// </summary>
        public string? DebtorNumber => this.GetField(9, 21).TrimStart('0');
    }
}
