namespace Galsarix.Ics.FileFormats.SoftwarePoint
{
    /// <summary>
    /// Record layout for <see cref="TypeOfRecord"/> 1
    /// </summary>
    public class SoftwarePointCustomerRecord1 : SoftwarePointRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointCustomerRecord1"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointCustomerRecord1(Line line) : base(line.Text)
        {
        }

        /// <summary>
        /// Customer number
        /// </summary>
        public string? Number
        {
            // Positions 9-16, 8 characters; positions are 1-based and inclusive, as RecordBase
            // uses elsewhere.
            get => this.GetField(9, 16);
            set => this.SetField(9, 16, value);
        }

        /// <summary>
        /// Customer name first row.
        /// </summary>
        public string? Name
        {
            get => this.GetField(22, 51);
            set => this.SetField(22, 51, value);
        }
    }

    /// <summary>
    /// Record layout for <see cref="TypeOfRecord"/> 10
    /// </summary>
    public class SoftwarePointCustomerRecord10 : SoftwarePointRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointCustomerRecord10"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointCustomerRecord10(Line line) : base(line.Text)
        {
        }

        /// <summary>
        /// Street address
        /// </summary>
        public string? Address1
        {
            get => this.GetField(42, 71);
            set => this.SetField(42, 71, value);
        }
    }

    /// <summary>
    /// Record layout for <see cref="TypeOfRecord"/> 11
    /// </summary>
    public class SoftwarePointCustomerRecord11 : SoftwarePointRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointCustomerRecord11"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointCustomerRecord11(Line line)
            : base(line.Text)
        {
        }

        /// <summary>
        /// Post address ie City.
        /// </summary>
        public string? Address2
        {
            // Reads from position 39 to the end of the actual line, because record lines may be
            // shorter or longer than 80. Writing always uses positions 39-80.
            get => this.GetField(39, this.Record.Length);
            set => this.SetField(39, 80, value);
        }
    }

    /// <summary>
    /// Record layout for <see cref="TypeOfRecord"/> 23
    /// </summary>
    public class SoftwarePointCustomerRecord23 : SoftwarePointRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwarePointCustomerRecord23"/> class.
        /// </summary>
        /// <param name="line"></param>
        public SoftwarePointCustomerRecord23(Line line)
            : base(line.Text)
        {
        }

        /// <summary>
        /// Gets or sets Phone
        /// </summary>
        public string? Phone
        {
            get => this.GetField(9, 19);
            set => this.SetField(9, 19, value);
        }
    }
}
