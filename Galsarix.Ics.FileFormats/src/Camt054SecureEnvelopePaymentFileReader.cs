/*
 * Lets the CAMT.054 payment reader handle XML files wrapped in a secure envelope, through the
 * envelope reader base.
 */
namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class Camt054SecureEnvelopePaymentFileReader : SecureEnvelopeFileReader<Camt054PaymentFileReader>
    {
        public Camt054SecureEnvelopePaymentFileReader(Camt054PaymentFileReader inner)
            : base(inner)
        {
        }
    }
}
