/*
 * Reads fixed-position text fields from CBI movement information lines. Each class wraps one line
 * through MovementInformationBase and exposes read-only strings cut out by GetField using a start
 * and an end position. All four classes read the span from position 17 to 120, each dividing it in
 * its own way, and none of them converts or validates the text it returns. Each class has the same
 * three constructors, passed straight to the base: a record string, a record plus its line number,
 * or a length.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    /// <summary>
    /// Splits positions 17 to 120 into ten adjacent fields, each starting one past the end of the
    /// previous one (17–34, 35–37, 38–55 and so on up to 118–120), so moving one boundary means
    /// shifting its neighbour too.
    /// </summary>
    public class MovementInformationZiZlPt1 : MovementInformationBase
    {
        public MovementInformationZiZlPt1(string record) : base(record) { }
        public MovementInformationZiZlPt1(string record, int lineNumber) : base(record, lineNumber) { }
        public MovementInformationZiZlPt1(int length) : base(length) { }

        public string OriginatingPaymentImport
        {
            get
            {
                // Amounts such as this one come back as raw text, and any parsing into numbers is
                // left to the caller.
                return GetField(17, 34);
            }
        }

        public string OriginatingImportDivisedCode
        {
            get
            {
                return GetField(35, 37);
            }
        }

        public string RegulatedImport
        {
            get
            {
                return GetField(38, 55);
            }
        }

        public string PreviousDevisedCode
        {
            get
            {
                return GetField(56, 58);
            }
        }
        public string NegotiatedImport
        {
            get
            {
                return GetField(59, 76);
            }
        }

        public string NegotiatedDivisedImportCode
        {
            get
            {
                return GetField(77, 79);
            }
        }

        public string AppliedChange
        {
            get
            {
                return GetField(80, 91);
            }
        }
        public string ImportedCommision
        {
            get
            {
                return GetField(92, 104);
            }
        }

        public string ImportedSpending
        {
            get
            {
                return GetField(105, 117);
            }
        }

        public string CountryCode
        {
            get
            {
                return GetField(118, 120);
            }
        }
    }

    public class MovementInformationZiZlPt2 : MovementInformationBase
    {
        public MovementInformationZiZlPt2(string record) : base(record) { }
        public MovementInformationZiZlPt2(string record, int lineNumber) : base(record, lineNumber) { }
        public MovementInformationZiZlPt2(int length) : base(length) { }

        public string OrderingAddressOfPayment
        {
            get
            {
                // Takes the whole 17–120 span as one field, the same span that Pt1 divides into
                // ten.
                return GetField(17, 120);
            }
        }
    }

    public class MovementInformationZiZlPt3 : MovementInformationBase
    {
        public MovementInformationZiZlPt3(string record) : base(record) { }
        public MovementInformationZiZlPt3(string record, int lineNumber) : base(record, lineNumber) { }
        public MovementInformationZiZlPt3(int length) : base(length) { }

        /// <summary>
        /// Divides 17–120 at 66/67, so Beneficiary and ReasonOfPayment together cover the span that
        /// Pt2 reads as one address field.
        /// </summary>
        public string Beneficiary
        {
            get
            {
                return GetField(17, 66);
            }
        }

        public string ReasonOfPayment
        {
            get
            {
                return GetField(67, 120);
            }
        }
    }


    public class MovimentInformationRi1 : MovementInformationBase
    {
        public MovimentInformationRi1(string record) : base(record) { }
        public MovimentInformationRi1(string record, int lineNumber) : base(record, lineNumber) { }
        public MovimentInformationRi1(int length) : base(length) { }

        public string ReconciliationInformation
        {
            get
            {
                // Like Pt2, returns positions 17 to 120 as a single string.
                return GetField(17, 120);
            }
        }
    }
}
